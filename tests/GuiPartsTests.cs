/*
 * Checks three GUI helpers. Tiny PNGs are built in memory so that TextureManager has real images
 * to decode, join by name, cache and clear. UniWebViewMessage is checked for how it splits a
 * message into scheme, path and unescaped arguments. VGuiLabel keeps a static AreOneByteCharacters
 * mode, which CheckOneByteCharacters sets and which picks word wrapping or drawing one character
 * at a time; each test resets it to false in a finally so that others start from the same mode.
 * Drawn labels are read back from EngineHost.GuiRecord.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Cyvanor;
using UnityEngine;
using Xunit;

/// <summary>TextureManager joins, UniWebViewMessage parsing and VGuiLabel wrapping. TextureManager and
/// VGuiLabel are internal to the scripts' assembly, so they are reached by reflection.</summary>
public class GuiPartsTests
{
	/// <summary>
	/// Player lives in the scripts' assembly, so its Assembly is where the internal types are
	/// looked up.
	/// </summary>
	private static readonly Assembly Scripts = typeof(Player).Assembly;

	private static object Call(object target, string method, params object[] args)
	{
		// A Type as target means a static call, which is invoked with a null instance.
		Type type = target as Type ?? target.GetType();
		return type.GetMethod(method).Invoke(target is Type ? null : target, args);
	}

	/// <summary>A 1x1 RGBA PNG of one colour.</summary>
	private static byte[] Png(byte r, byte g, byte b)
	{
		var z = new MemoryStream();
		// leaveOpen true keeps z usable after the using block flushes and closes the compressor.
		using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(new byte[] { 0, r, g, b, 255 });
		var png = new MemoryStream();
		// The standard PNG file signature, written before any chunk.
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
		Chunk(png, "IDAT", z.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	private static void Chunk(Stream s, string type, byte[] data)
	{
		// As PNG requires, the CRC-32 covers the chunk type and data but not the length; it uses
		// the reflected polynomial and a final bit inversion.
		byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte x in body) {
			crc ^= x;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		s.Write(BigEndian((uint)data.Length));
		s.Write(body);
		s.Write(BigEndian(~crc));
	}

	/// <summary>
	/// PNG stores its integers with the most significant byte first.
	/// </summary>
	private static byte[] BigEndian(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

	private static object NewTextureManager()
	{
		object tm = Activator.CreateInstance(Scripts.GetType("TextureManager"));
		var story = new VStory4();
		story.Resources.Add("bga.png", new Cyvanor.Resource { Name = "bga.png", Data = Png(255, 0, 0) });
		// Only the name ends in .jpg; the data is PNG, so the lookup goes by name and not by
		// format.
		story.Resources.Add("bgb.jpg", new Cyvanor.Resource { Name = "bgb.jpg", Data = Png(0, 0, 255) });
		Call(tm, "Build", story);
		return tm;
	}

	private static string Colours(Texture2D t)
	{
		var sb = new StringBuilder();
		for (int y = 0; y < t.height; y++)
			for (int x = 0; x < t.width; x++) {
				Color c = t.GetPixels()[y * t.width + x];
				sb.Append(c.r > 0.5f ? 'R' : c.b > 0.5f ? 'B' : '?');
			}
		return sb.ToString();
	}

	// TextureManager
	[Theory]
	[InlineData("bg-b-a.png", 2, 1, "BR")]
	[InlineData("bg+a+b.png", 1, 2, "BR")]
	public void TextureManager_joins_the_halves_the_image_name_lists(string name, int width, int height, string colours)
	{
		// "-" joins the named halves side by side in the listed order (b then a gives B then R),
		// and "+" stacks them with the first one on top; each half is found as "bg" plus its
		// letter.
		var t = (Texture2D)Call(NewTextureManager(), "Get", name);

		Assert.NotNull(t);
		Assert.Equal((width, height), (t.width, t.height));
		// Rows count from the bottom: "bg+a+b" has a, the upper part, above b in row 0.
		Assert.Equal(colours, Colours(t));
		Assert.Equal(Path.GetFileNameWithoutExtension(name), t.name);
	}

	[Fact]
	public void TextureManager_keeps_textures_by_name_and_Clear_drops_only_the_dynamic_ones()
	{
		object tm = NewTextureManager();
		var splash = new Texture2D(1, 1);
		Call(tm, "StaticRegister", splash, "splash.png");

		var bg = (Texture2D)Call(tm, "Get", "bga.png");
		// Lookups ignore the extension: the bare name returns the cached object, and .jpg finds a
		// texture registered as .png.
		Assert.Same(bg, Call(tm, "Get", "bga"));
		Assert.Same(splash, Call(tm, "Get", "splash.jpg"));
		Assert.Null(Call(tm, "Get", "missing.png"));

		Call(tm, "Clear");
		// Unity's overloaded == is true for a destroyed object, so Clear destroys the dynamic
		// textures and does not merely forget them.
		Assert.True(bg == null);
		var again = (Texture2D)Call(tm, "Get", "bga.png");
		Assert.NotSame(bg, again);
		// A Get after Clear decodes the resource again, giving a new texture with the same pixel.
		Assert.Equal("R", Colours(again));
		// Static registrations survive Clear.
		Assert.Same(splash, Call(tm, "Get", "splash"));
	}

	// UniWebViewMessage
	[Fact]
	public void UniWebViewMessage_parses_scheme_path_and_unescaped_arguments()
	{
		// Parsing turns "+" into a space and unescapes %XX, drops "flag" because it has no value,
		// and keeps the last value of a repeated key (id=2).
		var m = new UniWebViewMessage("uniwebview://close/now?url=http%3A%2F%2Fx.example%2Fa%3Fb%3D1&name=A+B&flag&id=1&id=2");

		Assert.Equal(("uniwebview", "close/now"), (m.scheme, m.path));
		Assert.Equal(new[] { "id=2", "name=A B", "url=http://x.example/a?b=1" },
			m.args.Select(a => a.Key + "=" + a.Value).OrderBy(s => s, StringComparer.Ordinal));
	}

	[Theory]
	[InlineData("uniwebview://open?url=http://x.example/a", "uniwebview", "open", "url=http://x.example/a")]
	[InlineData("uniwebview://back", "uniwebview", "back", "")]
	[InlineData("no scheme here", null, null, null)]
	public void UniWebViewMessage_keeps_a_raw_url_argument_and_rejects_a_message_without_scheme(
		string raw, string scheme, string path, string args)
	{
		// An unescaped URL argument is kept whole, a message with no query gives empty args, and
		// text without a scheme leaves every field null.
		var m = new UniWebViewMessage(raw);

		Assert.Equal((scheme, path), (m.scheme, m.path));
		Assert.Equal(args, m.args == null ? null : string.Join("&", m.args.Select(a => a.Key + "=" + a.Value)));
	}

	// VGuiLabel
	[Fact]
	public void VGuiLabel_wraps_ascii_text_by_words_and_draws_by_character_otherwise()
	{
		Type label = Scripts.GetType("VGuiLabel");
		var style = new GUIStyle { fontSize = 10 };
		var rect = new Rect(0, 0, 100, 40);
		// As NTextDialog writes it: speaker, newline, message (a message from "[0] Hi" starts with a space).
		string text = "Ann" + Environment.NewLine + " Hello there my good friend, how are you today?";
		try {
			// The text is at least 90% ASCII, so this call switches the label to word mode.
			Assert.True((bool)Call(label, "CheckOneByteCharacters", text));
			var wrapped = (string)Call(label, "AddNewLine", rect, text, style);
			// The speaker line stays, the message's leading space is dropped, and each word that
			// would pass the rect width starts a new line.
			Assert.Equal(new[] { "Ann", "Hello there my good", "friend, how are you", "today?" }, wrapped.Split(Environment.NewLine));
			// In word mode a non-ASCII character is dropped from the result.
			Assert.Equal("caf ok", Call(label, "AddNewLine", rect, "caf\u00e9 ok", style));

			EngineHost.GuiRecord.Clear();
			Call(label, "Show", rect, wrapped, style);
			// Word mode draws the whole text with one Label call.
			Assert.Equal(new[] { "Label: " + wrapped }, EngineHost.GuiRecord);

			Assert.False((bool)Call(label, "CheckOneByteCharacters", "日本語の文章です"));
			EngineHost.GuiRecord.Clear();
			Call(label, "Show", rect, "あい" + Environment.NewLine + "う", style);
			// Character mode draws each character as its own Label, and a newline produces no
			// label.
			Assert.Equal(new[] { "Label: あ", "Label: い", "Label: う" }, EngineHost.GuiRecord);
		}
		finally { label.GetField("AreOneByteCharacters").SetValue(null, false); }
	}

	[Theory]
	[InlineData("Hello world", false, true)]
	[InlineData("Hi, 日本", true, false)]
	[InlineData("ab", true, true)]
	[InlineData("ab", false, false)]
	[InlineData(null, true, true)]
	public void CheckOneByteCharacters_needs_ninety_percent_ascii_and_keeps_the_mode_for_short_text(string input, bool before, bool after)
	{
		// Both the return value and the static field must equal the expected mode. For "ab" and
		// null, the text is too short to judge, so the mode set beforehand stays.
		FieldInfo mode = Scripts.GetType("VGuiLabel").GetField("AreOneByteCharacters");
		mode.SetValue(null, before);
		try {
			Assert.Equal(after, Call(Scripts.GetType("VGuiLabel"), "CheckOneByteCharacters", input));
			Assert.Equal(after, mode.GetValue(null));
		}
		finally { mode.SetValue(null, false); }
	}
}
