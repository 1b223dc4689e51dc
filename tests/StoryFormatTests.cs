/*
 * Tests the story library: Adapter turns scenario XML into a VStory4 tree of sheets, blocks,
 * pieces and acts. Loader reads and writes VS4J, VS4X and VS4C packages, and the tree round-trips
 * through its hash form. LibData holds the shared helpers. Convert fails the test itself if the
 * XML does not load. Json serializes a story's hash, so two stories compare as strings. Pack
 * assembles a package with PackageWriter, and TempDir gives each test its own folder. Most checks
 * go through Json, so a match means the trees agree as far as ToHash reaches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyvanor;
using Util;
using Xunit;

/// <summary>Story data the library tests share: scenario XML, packages, temp folders.</summary>
public static class LibData
{
	/// <summary>Sheet 1: two texts, a choice at t2 ("Go on" to t3, "Skip" to t4 then sheet 3), both ends; sheets 2 and 3: one text each.</summary>
	public const string PlayXml = @"<GAME><GAME_NAME>Tale</GAME_NAME><APP_NAME>app1</APP_NAME><VIEW_NAME>Ann</VIEW_NAME><VIEW_NAME>Bob</VIEW_NAME>
<SCENARIO><SCENARIO_NO>1</SCENARIO_NO><NEXT_NO>2</NEXT_NO><SELECT_BEGIN_NO>2</SELECT_BEGIN_NO>
 <SELECT_A>Go on</SELECT_A><SELECT_A_NO>3</SELECT_A_NO><SELECT_A_POINT>5</SELECT_A_POINT>
 <SELECT_B>Skip</SELECT_B><SELECT_B_NO>4</SELECT_B_NO><SELECT_B_NEXT_ID>3</SELECT_B_NEXT_ID>
 <TEXTS>
  <TEXT><TEXT_NO>1</TEXT_NO><TEXT_BACKIMG>bg1.png</TEXT_BACKIMG><TEXT_CHARIMGL>ann.png</TEXT_CHARIMGL><TEXT_VOICE>v1.mp3</TEXT_VOICE><TEXT_TEXT>[0]Hello[NEXT]Second line</TEXT_TEXT></TEXT>
  <TEXT><TEXT_NO>2</TEXT_NO><TEXT_SE>se.mp3</TEXT_SE><TEXT_TEXT>[1]Choose, [USER_FIRST_NAME]</TEXT_TEXT></TEXT>
  <TEXT><TEXT_NO>3</TEXT_NO><TEXT_TEXT>Path A</TEXT_TEXT><TEXT_END>YES</TEXT_END></TEXT>
  <TEXT><TEXT_NO>4</TEXT_NO><TEXT_TEXT>Path B</TEXT_TEXT><TEXT_END>YES</TEXT_END></TEXT>
 </TEXTS></SCENARIO>
<SCENARIO><SCENARIO_NO>2</SCENARIO_NO><TEXTS><TEXT><TEXT_NO>1</TEXT_NO><TEXT_TEXT>Sheet two</TEXT_TEXT><TEXT_END>YES</TEXT_END></TEXT></TEXTS></SCENARIO>
<SCENARIO><SCENARIO_NO>3</SCENARIO_NO><TEXTS><TEXT><TEXT_NO>1</TEXT_NO><TEXT_TEXT>Sheet three</TEXT_TEXT><TEXT_END>YES</TEXT_END></TEXT></TEXTS></SCENARIO>
</GAME>";

	/// <summary>
	/// Asserting here means every caller gets a story only from XML that loaded.
	/// </summary>
	public static VStory4 Convert(string xml)
	{
		var adapter = new Adapter();
		Assert.True(adapter.LoadXml(xml));
		return adapter.Story;
	}

	public static string Json(VStory4 story) { return MiniJson.Serialize(story.ToHash()); }

	/// <summary>
	/// Writes the header, then the index entry, then the resources in argument order. ToArray runs
	/// after the using block has disposed the writer, so anything the writer completes on dispose
	/// is in the bytes.
	/// </summary>
	public static byte[] Pack(string header, string indexName, string index, params (string Name, byte[] Data)[] resources)
	{
		var mem = new MemoryStream();
		using (var w = new PackageWriter(mem)) {
			w.PushHeader(header);
			w.Push(indexName, index);
			foreach (var r in resources) w.Push(r.Name, r.Data);
		}
		return mem.ToArray();
	}

	public static string TempDir()
	{
		// The GUID in "N" form is 32 hex digits with no dashes, so every call makes a new folder,
		// and nothing in these tests deletes it.
		string dir = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}

/// <summary>Story packages (VS4J/VS4X/VS4C), scenario XML, the story tree hash.</summary>
public class StoryFormatTests
{
	/// <summary>
	/// Three bytes of resource data, compared byte for byte after each load.
	/// </summary>
	private static readonly byte[] Bg = { 1, 2, 3 };

	// Loading packages
	[Fact]
	public void TryLoad_reads_a_VS4X_package_through_the_adapter()
	{
		string path = Path.Combine(LibData.TempDir(), "story.bytes");
		File.WriteAllBytes(path, LibData.Pack("VS4X", "index.xml", LibData.PlayXml, ("bg1.png", Bg)));

		var loader = new Loader();
		VStory4 story = loader.TryLoad(path);

		Assert.NotNull(story);
		Assert.Equal(Loader.HeaderType.XML, loader.Header);
		// A VS4X index is XML that goes through the Adapter, so its story must serialize the same
		// as Convert on the same XML.
		Assert.Equal(LibData.Json(LibData.Convert(LibData.PlayXml)), LibData.Json(story));
		Resource res = Assert.Single(story.Resources.Values);
		// The loader takes the extension from the resource name, so "bg1.png" yields "png".
		Assert.Equal(("bg1.png", "png"), (res.Name, res.Ext));
		Assert.Equal(Bg, res.Data);
	}

	// Saving packages
	[Theory]
	[InlineData("VS4J")]
	[InlineData("VS4C")]
	public void A_saved_package_loads_back_the_same_story(string format)
	{
		VStory4 story = LibData.Convert(LibData.PlayXml);
		story.Resources.Add("bg1.png", new Resource { Name = "bg1.png", Ext = "png", Data = Bg });
		string path = Path.Combine(LibData.TempDir(), "story.bytes");
		if (format == "VS4J") new Loader(story).SaveVs4j(path);
		else new Loader(story).SaveVs4c(path);

		byte[] file = File.ReadAllBytes(path);
		// The first four bytes are the format name in ASCII.
		Assert.Equal(format, Encoding.ASCII.GetString(file, 0, 4));
		// VS4C carries the VS4J package ciphered: its index name is not readable in the file.
		Assert.Equal(format == "VS4J", Encoding.ASCII.GetString(file).Contains("index.json"));

		var loader = new Loader();
		VStory4 back = loader.TryLoad(path);
		Assert.NotNull(back);
		// Both formats report JSON, because VS4C holds a VS4J package inside.
		Assert.Equal(Loader.HeaderType.JSON, loader.Header);
		Assert.Equal(LibData.Json(story), LibData.Json(back));
		Assert.Equal(Bg, back.Resources["bg1.png"].Data);
	}

	[Fact]
	public void CipherLoader_Encode_leaves_the_callers_bytes_as_they_were()
	{
		byte[] plain = Encoding.ASCII.GetBytes("VS4J plain package");
		var file = new MemoryStream();

		// Encode must work on a copy, because the next lines check that plain is unchanged and
		// that Decode gives back exactly those bytes.
		Assert.True(new CipherLoader().Encode(file, plain));

		Assert.Equal("VS4J plain package", Encoding.ASCII.GetString(plain));
		Assert.Equal(plain, new CipherLoader().Decode(new MemoryStream(file.ToArray())));
	}

	[Theory]
	[InlineData("unknown header")]
	[InlineData("empty")]
	[InlineData("cut in the index")]
	[InlineData("index not an object")]
	[InlineData("story without title")]
	[InlineData("two sheets numbered 1")]
	[InlineData("two resources of one name")]
	[InlineData("VS4C of garbage")]
	public void TryLoad_gives_null_for_a_broken_package(string kind)
	{
		string good = LibData.Json(LibData.Convert(LibData.PlayXml));
		byte[] bytes;
		switch (kind) {
		case "unknown header": bytes = LibData.Pack("VS9J", "index.json", good); break;
		case "empty": bytes = new byte[0]; break;
		// The first 60 bytes end well inside the index, since the JSON of PlayXml is far longer.
		case "cut in the index": bytes = LibData.Pack("VS4J", "index.json", good).Take(60).ToArray(); break;
		case "index not an object": bytes = LibData.Pack("VS4J", "index.json", "[1,2]"); break;
		case "story without title": bytes = LibData.Pack("VS4J", "index.json", "{\"sheets\":[]}"); break;
		case "two sheets numbered 1":
			bytes = LibData.Pack("VS4J", "index.json",
				"{\"title\":\"T\",\"sheets\":[{\"number\":1,\"units\":[]},{\"number\":1,\"units\":[]}]}");
			break;
		case "two resources of one name": bytes = LibData.Pack("VS4J", "index.json", good, ("a.png", Bg), ("a.png", Bg)); break;
		// A VS4C header followed by a few bytes that are no real cipher output.
		default: bytes = Encoding.ASCII.GetBytes("VS4C12345678").Concat(BitConverter.GetBytes(4)).Concat(new byte[] { 9, 9, 9, 9 }).ToArray(); break;
		}

		// The intact package loads, so the null on the next line comes from the break alone.
		Assert.NotNull(new Loader().TryLoad(LibData.Pack("VS4J", "index.json", good)));
		Assert.Null(new Loader().TryLoad(bytes));
	}

	// Scenario XML
	[Fact]
	public void Adapter_converts_scenario_xml_into_sheets_blocks_and_pieces()
	{
		VStory4 story = LibData.Convert(LibData.PlayXml);

		// GAME_NAME becomes the title, and APP_NAME becomes the id.
		Assert.Equal(("Tale", "app1"), (story.Title, story.Id));
		Assert.Equal(new[] { "Ann", "Bob" }, story.SpeakerNames);
		Assert.Equal(new[] { 1, 2, 3 }, story.Sheets.Keys);
		Sheet sheet = story.Sheets[1];
		// NEXT_NO of scenario 1 becomes the sheet's NextNumber.
		Assert.Equal(2, sheet.NextNumber);
		var blocks = sheet.Units.Cast<ArticleBlock>().ToList();
		Assert.Equal(new[] { "t1", "t2", "t3", "t4" }, blocks.Select(b => b.Label));
		// "[NEXT]" splits text 1 into pieces l0 and l1. Text 2, named by SELECT_BEGIN_NO, gains a
		// selector piece. Each TEXT_END adds an end piece.
		Assert.Equal(new[] { "t1.l0", "t1.l1", "t2.l0", "t2.selector", "t3.l0", "t3.end", "t4.l0", "t4.end" },
			blocks.SelectMany(b => b.Units.OfType<ArticlePiece>()).Select(p => p.Label));

		// Block t1: background and the one character (centred) as images, the voice on the main channel.
		var images = blocks[0].Units.OfType<ArticleImage>().ToList();
		// Only the left character image is given, and it is placed centred (BASE_C).
		Assert.Equal(new[] { "bg1.png:BACKGROUND", "ann.png:BASE_C" },
			images.Select(i => i.Name + ":" + ((ActFix)i.Units.Single()).Far));
		var voice = blocks[0].Units.OfType<ArticleSound>().Single();
		// The voice of t1 goes to BACK, while the sound effect of t2 goes to FRONT.
		Assert.Equal(("v1.mp3", TinyFarType.BACK), (voice.Name, ((ActFar)voice.Units.Single()).Far));
		Assert.Equal(TinyFarType.FRONT, ((ActFar)blocks[1].Units.OfType<ArticleSound>().Single().Units.Single()).Far);
		var first = (ArticleText)blocks[0].Units.OfType<ArticlePiece>().First().Units.Single();
		// The leading speaker tag "[0]" is split off from the message.
		Assert.Equal(("[0]", "Hello"), (first.Speaker, first.Message));

		var selector = (ArticleSelector)blocks[1].Units.OfType<ArticlePiece>().Last().Units.Single();
		Assert.Equal("t2", selector.BeginLabel);
		// Each choice reads as Text:Point:ToLabel:ToNextSheet. "Skip" has no point, so it gets 0,
		// and its SELECT_B_NEXT_ID of 3 becomes the next sheet.
		Assert.Equal(new[] { "Go on:5:t3:0", "Skip:0:t4:3" },
			selector.Units.Cast<ArticleChoice>().Select(c => c.Text + ":" + c.Point + ":" + c.ToLabel + ":" + c.ToNextSheet));
		var end = (ActJump)blocks[2].Units.OfType<ArticlePiece>().Last().Units.Single();
		// TEXT_END of YES gives an END jump.
		Assert.Equal(SwitchType.END, end.Switch);

		// A text node with an image and no text gives its block the image and no text piece.
		VStory4 imageOnly = LibData.Convert("<GAME><SCENARIO><SCENARIO_NO>1</SCENARIO_NO><TEXTS><TEXT><TEXT_NO>1</TEXT_NO>"
			+ "<TEXT_BACKIMG>bg1.png</TEXT_BACKIMG></TEXT></TEXTS></SCENARIO></GAME>");
		Unit block = imageOnly.Sheets[1].Units.Single();
		Assert.Equal("bg1.png", block.Units.OfType<ArticleImage>().Single().Name);
		Assert.Empty(block.Units.OfType<ArticlePiece>());
	}

	[Theory]
	[InlineData("L-R", "bga.png", "bga.png", AnchorType.MORE_RIGHT, AnchorType.MORE_LEFT)]
	[InlineData("R-L", "bga.png", "bg-b-a.png", AnchorType.MORE_LEFT, AnchorType.MORE_RIGHT)]
	[InlineData("T-B", "bga.png", "bg+a+b.png", AnchorType.MORE_BOTTOM, AnchorType.MORE_TOP)]
	[InlineData("B-T", "bgb.png", "bg+a+b.png", AnchorType.MORE_TOP, AnchorType.MORE_BOTTOM)]
	public void A_scrolling_background_moves_and_is_renamed_to_the_joined_halves(
		string scroll, string image, string shown, AnchorType from, AnchorType to)
	{
		// For R-L, bga.png is shown as bg-b-a.png moving from MORE_LEFT to MORE_RIGHT. B-T
		// starting from bgb.png gives the same bg+a+b.png as T-B starting from bga.png, with the
		// anchors reversed.
		VStory4 story = LibData.Convert("<GAME><SCENARIO><SCENARIO_NO>1</SCENARIO_NO><TEXTS><TEXT><TEXT_NO>1</TEXT_NO><TEXT_BACKIMG>"
			+ image + "</TEXT_BACKIMG><TEXT_SCROLL>" + scroll + "</TEXT_SCROLL><TEXT_TEXT>x</TEXT_TEXT></TEXT></TEXTS></SCENARIO></GAME>");

		ArticleImage bg = story.Sheets[1].Units[0].Units.OfType<ArticleImage>().Single();
		var move = Assert.IsType<ActMove>(bg.Units.Single());
		Assert.Equal((shown, FarType.BACKGROUND, from, to), (bg.Name, move.Far, move.Origin, move.Destination));
	}

	// Story tree hash
	[Fact]
	public void Every_unit_kind_survives_the_hash_round_trip_and_unused_images_are_collected()
	{
		const string effects = @"<GAME><GAME_NAME>FX</GAME_NAME><SCENARIO><SCENARIO_NO>1</SCENARIO_NO><TEXTS>
  <TEXT><TEXT_NO>1</TEXT_NO><TEXT_BLIND>FADE_IN</TEXT_BLIND><TEXT_BACKIMG>bga.png</TEXT_BACKIMG><TEXT_SCROLL>R-L</TEXT_SCROLL>
   <TEXT_CHARIMGL>l.png</TEXT_CHARIMGL><TEXT_CHARIMGR>r.png</TEXT_CHARIMGR><TEXT_CHAR_VIVE>YES</TEXT_CHAR_VIVE>
   <TEXT_ACCESSORY_1>acc.png</TEXT_ACCESSORY_1><TEXT_CHANGE_CLASS>ACCESSORY1</TEXT_CHANGE_CLASS><TEXT_CHANGE_IMG>acc2.png</TEXT_CHANGE_IMG><TEXT_CHANGE_SPEED>FLASH_MIDDLE</TEXT_CHANGE_SPEED>
   <TEXT_VOICE>v.mp3</TEXT_VOICE><TEXT_VOICE_CHANGE_MODE>IN</TEXT_VOICE_CHANGE_MODE><TEXT_MOVIE>m.mp4</TEXT_MOVIE><TEXT_FLASH>YES</TEXT_FLASH>
   <TEXT_DEVICE_VIVE>YES</TEXT_DEVICE_VIVE><TEXT_EFFECT>SEPIA</TEXT_EFFECT><TEXT_DOWN_IMG>drop.png</TEXT_DOWN_IMG><TEXT_DOWN_LAYER>FRONT</TEXT_DOWN_LAYER>
   <TEXT_EFFECT_05>fire.png</TEXT_EFFECT_05><TEXT_SIZE>BIG</TEXT_SIZE><TEXT_STR_VIVE>YES</TEXT_STR_VIVE><TEXT_TEXT>[0] Hi[NEXT]There</TEXT_TEXT><TEXT_END>YES</TEXT_END></TEXT>
  <TEXT><TEXT_NO>2</TEXT_NO><TEXT_MODE>FULL</TEXT_MODE><TEXT_BLIND>OUT</TEXT_BLIND></TEXT>
 </TEXTS></SCENARIO></GAME>";
		foreach (string xml in new[] { effects, LibData.PlayXml }) {
			string json = LibData.Json(LibData.Convert(xml));
			// Parsing the hash back and serializing it again must reproduce the JSON exactly, for
			// both stories.
			VStory4 back = VStory4.Parse((Dictionary<string, object>)MiniJson.Deserialize(json));
			Assert.Equal(json, LibData.Json(back));
		}
		// Together the two stories must contain every article and act kind, so the round trip
		// above has covered each one.
		string all = LibData.Json(LibData.Convert(effects)) + LibData.Json(LibData.Convert(LibData.PlayXml));
		foreach (string kind in new[] { "block", "piece", "text", "image", "sound", "camera", "movie", "selector", "choice" })
			Assert.Contains("\"article\":\"" + kind + "\"", all);
		foreach (string kind in new[] { "fix", "move", "shake", "swap", "far", "effect", "particles", "jump" })
			Assert.Contains("\"act\":\"" + kind + "\"", all);

		// A fix without scale entries keeps scale 0.
		var fix = (ActFix)Unit.Parse(new Dictionary<string, object> { { "act", "fix" }, { "origin", "LEFT" }, { "far", "FRONT" } });
		// The origin and far strings are parsed into their enum values.
		Assert.Equal((AnchorType.LEFT, FarType.FRONT, 0f, 0f), (fix.Origin, fix.Far, fix.WidthScale, fix.HeightScale));

		// acc, acc2, drop and l are images the effects story uses, while extra.png appears nowhere
		// in it, so collection must drop only extra.png.
		VStory4 story = LibData.Convert(effects);
		foreach (string name in new[] { "acc.png", "acc2.png", "drop.png", "l.png", "extra.png" })
			story.Resources.Add(name, new Resource { Name = name, Data = Bg });
		story.GarbageCollectResources();
		// Sorting the keys ordinally makes the comparison independent of the dictionary's order.
		Assert.Equal(new[] { "acc.png", "acc2.png", "drop.png", "l.png" }, story.Resources.Keys.OrderBy(k => k, StringComparer.Ordinal));
	}
}
