/*
 * Tests for the story scene's image and blind effects and its option dialog. They build game
 * objects from the game assembly's internal types by name, set private fields by reflection while
 * the object is still inactive, and then advance frames through EngineHost. They check the
 * resulting GUITexture rects, alpha and enabled flags, and where the option changes end up. The
 * constructor resets the engine and points PersistentDataPath at a fresh temp folder, so
 * PlayerPrefs start at their defaults; Dispose deletes that folder and restores the earlier path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cyvanor;
using UnityEngine;
using Xunit;

/// <summary>
/// The story scene's effects and option dialog. ImageEffect, BlindEffect, the dialogs and
/// TextureManager are internal to the game's assembly, so they are reached by name.
/// </summary>
public class EffectTests : IDisposable
{
	/// <summary>
	/// Every internal type and its members are looked up in this assembly, by name.
	/// </summary>
	private static readonly Assembly Scripts = typeof(StoryHandler).Assembly;
	/// <summary>
	/// Non-public and static flags are included so that private fields, private methods and the
	/// static Singleton accessor can all be reached.
	/// </summary>
	private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>
	/// Field initializers run before the constructor body, so this captures the path from before
	/// the test swaps it out.
	/// </summary>
	private readonly string _SavedPath = EngineHost.PersistentDataPath;

	public EffectTests()
	{
		// The reset comes first so that no scene objects or frame state carry over from an earlier
		// test into this one.
		EngineHost.Reset();
		// PlayerPrefs of this test only, in a fresh folder: the option starts at its defaults.
		EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "effect-tests-" + Guid.NewGuid().ToString("N"));
	}

	public void Dispose()
	{
		// The folder exists only if something wrote to it, such as the option dialog saving its
		// prefs, so it is checked before the recursive delete.
		if (Directory.Exists(EngineHost.PersistentDataPath)) Directory.Delete(EngineHost.PersistentDataPath, true);
		EngineHost.PersistentDataPath = _SavedPath;
	}

	/// <summary>
	/// The method is found by name alone and invoked by reflection; the result comes back boxed, or
	/// null for a void method.
	/// </summary>
	private static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, Any).Invoke(target, args);
	}

	private static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, Any).SetValue(target, value);
	}

	/// <summary>An object with the named game scripts, fields set before it wakes.</summary>
	private static Component Build(string name, string type, params object[] fields)
	{
		// The object stays inactive until its fields are set, so its wake-up code sees those
		// values rather than the defaults.
		GameObject o = new GameObject(name);
		o.SetActive(false);
		Component c = o.AddComponent(Scripts.GetType(type));
		// The fields come as name, value pairs, and i steps by two through them.
		for (int i = 0; i < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
		o.SetActive(true);
		return c;
	}

	private static UISprite Sprite() { return new GameObject("sprite").AddComponent<UISprite>(); }

	/// <summary>
	/// A layer with the GuiConfig of a 640x960 screen fitted by width to a 4:3 splash (background
	/// 0,240 640x480), and textures "chara" (100x200) and "chara_b" registered.
	/// </summary>
	private static Component Layer()
	{
		new GameObject("camera_ngui").AddComponent<Camera>();
		// The splash texture is 640x480 and the screen is 640x960, so fitting by width gives a
		// 640x480 background at y 240.
		GuiConfig config = (GuiConfig)Build("GuiConfig", "GuiConfig", "SplashImage", new Texture2D(640, 480));
		config.FitDisplay(new Melvemex.GameConfig(true));
		// The names "chara" and "chara_b" are registered here so that ImageEffect and ActSwap can
		// find the textures by name.
		object textures = Scripts.GetType("TextureManager").GetMethod("Singleton").Invoke(null, null);
		Call(textures, "StaticRegister", new Texture2D(100, 200), "chara.png");
		Call(textures, "StaticRegister", new Texture2D(100, 200), "chara_b.png");
		GameObject layer = new GameObject("layer");
		// The GUITexture is added before the layer wakes, so ImageEffect starts with its view
		// already in place.
		layer.SetActive(false);
		layer.AddComponent<GUITexture>();
		Component effect = layer.AddComponent(Scripts.GetType("ImageEffect"));
		layer.SetActive(true);
		return effect;
	}

	private static ArticleImage Image(ActFix act)
	{
		ArticleImage image = new ArticleImage { Name = "chara.png" };
		image.UnitsAdd(act);
		return image;
	}

	/// <summary>A scale of 0 follows the texture's aspect; MORE_* sits on the edge, the others a quarter in.</summary>
	[Theory]
	[InlineData(AnchorType.CENTER, 0.5f, 0.5f, 160, 360, 320, 240)]
	[InlineData(AnchorType.MORE_LEFT, 0f, 0.5f, 0, 360, 120, 240)]
	[InlineData(AnchorType.LEFT, 0f, 0.5f, 100, 360, 120, 240)]
	[InlineData(AnchorType.RIGHT, 0f, 0.5f, 420, 360, 120, 240)]
	[InlineData(AnchorType.MORE_RIGHT, 0f, 0.5f, 520, 360, 120, 240)]
	[InlineData(AnchorType.MORE_TOP, 1f, 0f, 0, -560, 640, 1280)]
	[InlineData(AnchorType.TOP, 0.5f, 0.5f, 160, 480, 320, 240)]
	[InlineData(AnchorType.BOTTOM, 0.5f, 0.25f, 160, 300, 320, 120)]
	[InlineData(AnchorType.MORE_BOTTOM, 0.5f, 0.25f, 160, 240, 320, 120)]
	public void ImageEffect_places_the_image_by_its_anchor_and_scale(AnchorType origin, float widthScale, float heightScale, float x, float y, float w, float h)
	{
		// Worked through for CENTER at 0.5, 0.5, the image is 320x240, which is half the
		// background. It is placed at x (640-320)/2 = 160 and y 240+(480-240)/2 = 360. With
		// MORE_LEFT at width 0, the 240 height and the 100x200 texture give a width of 120.
		Component effect = Layer();

		Call(effect, "Setup", Image(new ActFix { Origin = origin, WidthScale = widthScale, HeightScale = heightScale }));

		GUITexture view = effect.guiTexture;
		Assert.True(view.enabled);
		Assert.Equal("chara", view.texture.name);
		Assert.Equal(new Rect(x, y, w, h), view.pixelInset);
		Assert.False((bool)Call(effect, "IsActive"));
	}

	/// <summary>A move (2 s = 60 frames) ends on its destination, a shake (0.8 s = 24 frames) back on its origin; then the layer no longer holds the story.</summary>
	[Theory]
	[InlineData("move", 60, 320f)]
	[InlineData("shake", 24, 160f)]
	public void A_motion_runs_for_its_time_then_rests_and_lets_the_story_go_on(string kind, int frames, float endX)
	{
		Component effect = Layer();
		// Both acts are 320 wide and 640 tall, from a 0.5 width and the texture's aspect. That
		// puts them at y 240+(480-640)/2 = 160. The move ends at MORE_RIGHT, 640-320 = 320, and
		// the shake returns to CENTER, 160.
		ActFix act = kind == "move"
			? new ActMove { Origin = AnchorType.MORE_LEFT, Destination = AnchorType.MORE_RIGHT, WidthScale = 0.5f }
			: new ActShake { Origin = AnchorType.CENTER, WidthScale = 0.5f, Direction = DirectionType.HORIZONTAL };
		GUITexture view = effect.guiTexture;

		Call(effect, "Setup", Image(act));
		// Two frames short of the motion's length it is still running and has not yet reached its
		// end x. The four further frames carry it past the end.
		EngineHost.Frames(frames - 2);

		Assert.True((bool)Call(effect, "IsActive"));
		Assert.NotEqual(endX, view.pixelInset.x);
		Assert.Equal(160f, view.pixelInset.y);
		EngineHost.Frames(4);
		Assert.False((bool)Call(effect, "IsActive"));
		Assert.Equal(new Rect(endX, 160, 320, 640), view.pixelInset);

		// A null image disables the view instead of keeping the last picture on screen.
		Call(effect, "Setup", (ArticleImage)null);
		Assert.False(view.enabled);
	}

	[Fact]
	public void A_swap_alternates_its_main_and_sub_frames_without_holding_the_story()
	{
		Component effect = Layer();
		List<string> shown = new List<string>();

		// MainFrame 2 and SubFrame 1 give a three-frame cycle: main, main, sub.
		Call(effect, "Setup", Image(new ActSwap { SubName = "chara_b", MainFrame = 2, SubFrame = 1, WidthScale = 0.5f, HeightScale = 0.5f }));
		for (int i = 0; i < 6; i++)
		{
			shown.Add(effect.guiTexture.texture.name);
			// The swap never reports itself as active, so the story does not wait for it.
			Assert.False((bool)Call(effect, "IsActive"));
			EngineHost.Step();
		}

		Assert.Equal(new[] { "chara", "chara", "chara_b", "chara", "chara", "chara_b" }, shown);
	}

	/// <summary>0.8 s (24 frames): at mid-way a shutter covers half its height, a fade half its alpha; IN ends open (off), OUT stays black.</summary>
	[Theory]
	[InlineData("SHUTTER_IN", 240f, 1f, false)]
	[InlineData("SHUTTER_OUT", 240f, 1f, true)]
	[InlineData("FADE_IN", 480f, 0.5f, false)]
	[InlineData("FADE_OUT", 480f, 0.5f, true)]
	public void BlindEffect_covers_the_screen_while_its_transition_runs(string type, float midHeight, float midAlpha, bool blackAfter)
	{
		GUITexture upper = new GameObject("upper").AddComponent<GUITexture>();
		GUITexture lower = new GameObject("lower").AddComponent<GUITexture>();
		Component blind = Build("BlindEffect", "BlindEffect", "Upper", upper, "Lower", lower);
		// One step lets the effect start, and both covers are off before any transition begins.
		EngineHost.Step();
		Assert.False(upper.enabled);

		// A nested type is named with a '+' in reflection.
		Call(blind, "On", Enum.Parse(Scripts.GetType("BlindEffect+TypeCode"), type));
		// Twelve frames is half of the 24-frame transition. The shutters then cover 240 each, half
		// of the 480 half-screen. A fade's covers fill 480 each, with alpha at 0.5.
		EngineHost.Frames(12);

		Assert.True((bool)Call(blind, "IsActive"));
		Assert.Equal(new Rect(0, 960 - midHeight, 640, midHeight), upper.pixelInset);
		Assert.Equal(new Rect(0, 0, 640, midHeight), lower.pixelInset);
		Assert.Equal(midAlpha, upper.color.a, 3);
		// After 26 frames in all, the transition is over.
		EngineHost.Frames(14);
		Assert.False((bool)Call(blind, "IsActive"));
		Assert.Equal(blackAfter, upper.enabled && lower.enabled);
		if (blackAfter)
		{
			Assert.Equal(new Rect(0, 480, 640, 480), upper.pixelInset);
			Assert.Equal(1f, upper.color.a);
			// Off disables both covers, including after an OUT transition has left them black.
			Call(blind, "Off");
			Assert.False(upper.enabled || lower.enabled);
		}
	}

	/// <summary>
	/// The dialog edits a copy; closing (or auto/skip, which close at once) saves it and hands it to
	/// StoryHandler, which streams text at its speed and shows the skip/auto banners and board colour.
	/// </summary>
	[Theory]
	[InlineData("OnAuto", GuiCommunicator.Speed.AutoLow, 200f, true, 0f)]
	[InlineData("OnSkip", GuiCommunicator.Speed.Skip, 10f, true, 0f)]
	[InlineData("OnVibrate,OnClose", GuiCommunicator.Speed.ManualLow, 1f, false, 0f)]
	[InlineData("OnBoardColor,OnBoardColor,OnClose", GuiCommunicator.Speed.ManualLow, 1f, true, 0.5f)]
	public void The_option_dialog_hands_its_changes_to_StoryHandler(string presses, GuiCommunicator.Speed speed, float wait, bool vibrate, float boardAlpha)
	{
		UISprite textBoard = Sprite();
		Component text = Build("TextDialog", "NTextDialog", "TextBackground", textBoard);
		Component skip = Build("SkipDialog", "NSkipDialog", "NguiObject", new GameObject("skip"), "NguiBackground", Sprite());
		Component auto = Build("AutoDialog", "NAutoPlayDialog", "NguiObject", new GameObject("auto"), "SpeedSprite", Sprite());
		// The skip and auto banners are hidden first, so that their active flags afterwards come
		// only from the option handed over.
		Call(skip, "Hide");
		Call(auto, "Hide");
		StoryHandler handler = (StoryHandler)Build("StoryHandler", "StoryHandler", "_TextDialog", text, "_SkipDialog", skip, "_AutoDialog", auto);
		GuiCommunicator.OptionMessage before = handler.Option = new GuiCommunicator.OptionMessage();
		GameObject vibrateCheck = new GameObject("check");
		UISprite boardSample = Sprite();
		Component dialog = Build("OptionDialog", "NOptionDialog", "NguiObject", new GameObject("option"), "VibrateCheck", vibrateCheck, "BoardSample", boardSample);
		Call(dialog, "Show", handler.Option);
		string[] buttons = presses.Split(',');

		// Each press except the last works on the dialog's copy. The handler's object stays the
		// same and keeps its defaults, with vibrate on and board alpha 0.
		for (int i = 0; i < buttons.Length - 1; i++) Call(dialog, buttons[i]);
		Assert.Same(before, handler.Option);
		Assert.True(before.EnableVibrate && before.BackBoardColor.a == 0f);
		Assert.Equal(vibrate, vibrateCheck.activeSelf);
		Assert.Equal(boardAlpha, boardSample.color.a);
		// The last press closes the dialog. StoryHandler then holds a new OptionMessage, and its
		// speed sets the text's stream wait and the banners.
		Call(dialog, buttons[buttons.Length - 1]);

		Assert.False((bool)Call(dialog, "IsShown"));
		Assert.NotSame(before, handler.Option);
		Assert.Equal(speed, handler.Option.CurrentSpeed);
		Assert.Equal(wait, (float)text.GetType().GetField("StreamWait").GetValue(text));
		Assert.Equal(speed == GuiCommunicator.Speed.Skip, ((GameObject)skip.GetType().GetField("NguiObject").GetValue(skip)).activeSelf);
		Assert.Equal(speed == GuiCommunicator.Speed.AutoLow, ((GameObject)auto.GetType().GetField("NguiObject").GetValue(auto)).activeSelf);
		Assert.Equal(boardAlpha, textBoard.color.a);
		// A freshly made OptionMessage shows the values that were saved to prefs.
		GuiCommunicator.OptionMessage saved = new GuiCommunicator.OptionMessage();
		Assert.Equal(vibrate, saved.EnableVibrate);
		Assert.Equal(boardAlpha, saved.BackBoardColor.a);
	}
}
