// The Story scene (story reader) as the Unity scene holds it for StoryHandler: every object, component
// and inspector value the scripts need. Most of the scene's scripts are internal to Assembly-CSharp,
// so they are added and filled by type and field name, as a scene file does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static ExtraSelectScene;

public static class StoryScene
{
	/// <summary>
	/// Every script type looked up by name (Add, Script and the ImageEffect lookups in Describe) is
	/// resolved in this assembly, the one that holds StoryHandler.
	/// </summary>
	static readonly Assembly Scripts = typeof(StoryHandler).Assembly;

	/// <summary>
	/// The project's sound assets that the scripts load from Resources (the menu's go, back and
	/// select sounds and the sample stories' music): blank clips.
	/// </summary>
	static readonly string[] Sounds = { "se_01", "se_02", "se_03", "bgm_forest", "bgm_hill", "se_splash" };

	/// <summary>
	/// Build sets this before it builds any dialog, because Sprite gives it to every NGUI sprite it
	/// creates; a sprite made before that would get a null atlas, and Describe would then print it
	/// as "none".
	/// </summary>
	static UIAtlas _Atlas;

	/// <summary>
	/// Roots are built inactive and woken in scene order at the end, so every Awake sees its
	/// inspector values; the StoryHandler comes last, so the dialogs' Start hides them before its
	/// OnStart shows the loading dialog.
	/// </summary>
	public static void Build()
	{
		// Each name is registered as a resource holding an empty AudioClip of the same name. A
		// script that loads that name gets a clip whose name the sound line of Describe can show.
		foreach (string name in Sounds) {
			EngineHost.RegisterResource(name, new AudioClip { name = name });
		}
		GameObject atlas = new GameObject("StoryAtlas");
		_Atlas = atlas.AddComponent<UIAtlas>();
		// The GameObject, not its UIAtlas, is registered under this path, while the UIAtlas
		// component itself is kept in _Atlas for the sprites built below.
		EngineHost.RegisterResource("Atlas/StoryAtlas", atlas);
		List<GameObject> roots = new List<GameObject>();

		// Cameras: the images' camera carries the image-effect scripts; NGUI has its own.
		GameObject cameraBack = Root(roots, "camera_back");
		cameraBack.AddComponent<Camera>();
		GameObject cameraMain = Root(roots, "camera_main");
		Camera main = cameraMain.AddComponent<Camera>();
		// These four components are later handed to the matching *EffectInstance scripts as their
		// Effect field. Describe reports each effect by whether this component is enabled.
		TwirlEffect twirl = cameraMain.AddComponent<TwirlEffect>();
		NoiseEffect noise = cameraMain.AddComponent<NoiseEffect>();
		SepiaToneEffect sepia = cameraMain.AddComponent<SepiaToneEffect>();
		GrayscaleEffect gray = cameraMain.AddComponent<GrayscaleEffect>();

		GameObject config = Root(roots, "GuiConfig");
		config.AddComponent<GuiConfig>();
		GuiConfig gui = config.GetComponent<GuiConfig>();
		// The array lists camera_back first and camera_main second.
		gui.Cameras = new[] { cameraBack.GetComponent<Camera>(), main };
		gui.SplashImage = new Texture2D(640, 960) { name = "splash" };
		gui.DefaultFont = new Font();

		// The story texts are one-byte; ASCII mode also gives the error dialog English labels.
		Add(Root(roots, "Debuggable"), "Debuggable", "IsAsciiCodeOnly", true);

		// Image layers, one per FarType in its order, drawn in screen pixels (position and scale 0).
		GameObject layers = Root(roots, "Images");
		// Layers are added in Enum.GetNames order, which is the enum's value order. Describe pairs
		// ImageObjectTable[i] with the i-th FarType name, so the two orders must stay the same.
		List<GameObject> table = new List<GameObject>();
		foreach (string far in Enum.GetNames(typeof(Cyvanor.FarType))) {
			GameObject layer = Child(layers, "Image_" + far);
			layer.transform.localScale = Vector3.zero;
			layer.AddComponent<GUITexture>();
			Add(layer, "ImageEffect");
			table.Add(layer);
		}

		GameObject audio = Root(roots, "Audio");
		// Audio puts an AudioSource on each of these objects. Sound reads that AudioSource from
		// the same object as the AudioPlayer.
		AudioPlayer audioMain = Audio(audio, "AudioPlayerMain").AddComponent<AudioPlayer>();
		AudioPlayer audioSub = Audio(audio, "AudioPlayerSub").AddComponent<AudioPlayer>();
		Audio(audio, "AudioEffectPlayer").AddComponent<AudioEffectPlayer>();

		// Screen effects.
		GameObject effects = Root(roots, "Effects");
		GameObject blind = Child(effects, "BlindEffect");
		// Upper and Lower are GUITextures on two child objects. Describe counts the blind as on
		// screen whenever Upper is enabled.
		Add(blind, "BlindEffect", "Upper", Child(blind, "BlindUpper").AddComponent<GUITexture>(),
			"Lower", Child(blind, "BlindLower").AddComponent<GUITexture>());
		GameObject flash = Child(effects, "FlashEffect");
		flash.AddComponent<GUITexture>();
		Add(flash, "FlashEffect");
		Add(Child(effects, "TwirlEffectInstance"), "TwirlEffectInstance", "Effect", twirl);
		Add(Child(effects, "NoiseEffectInstance"), "NoiseEffectInstance", "Effect", noise);
		Add(Child(effects, "SepiaEffectInstance"), "SepiaEffectInstance", "Effect", sepia);
		Add(Child(effects, "GrayEffectInstance"), "GrayEffectInstance", "Effect", gray);
		// Each particle effect gets a Front and a Back child, each with a ParticleSystem, set as
		// FrontObject and BackObject. Describe lists a side as running when that child's
		// GameObject is active itself.
		foreach (string particles in new[] { "SparkEffect", "DropEffect", "SmokeEffect", "RainEffect", "FireEffect" }) {
			GameObject go = Child(effects, particles);
			Add(go, particles, "FrontObject", Child(go, particles + "Front").AddComponent<ParticleSystem>(),
				"BackObject", Child(go, particles + "Back").AddComponent<ParticleSystem>());
		}

		Add(Root(roots, "ErrorDialog"), "ErrorDialog", "ErrorSkin", new GUISkin());
		GameObject notice = Root(roots, "Notice");
		notice.AddComponent<GUIText>();

		// NGUI: UI Root scales NGUI pixels to world units for the NGUI camera (960 pixels high).
		GameObject uiRoot = Root(roots, "UI Root");
		// One NGUI pixel becomes 2/960 world units. For example, a sprite 480 pixels tall spans
		// 480 × 2/960 = 1 unit, and the full 960-pixel height spans 2 units.
		uiRoot.transform.localScale = Vector3.one * (2f / 960f);
		GameObject cameraNgui = Child(uiRoot, "camera_ngui");
		cameraNgui.AddComponent<Camera>();
		GameObject panel = Child(cameraNgui, "Panel");
		panel.AddComponent<UIPanel>();
		// This runs after _Atlas is set, so every dialog sprite shares the StoryAtlas.
		BuildDialogs(panel);

		GameObject handler = Root(roots, "StoryHandler");
		handler.AddComponent<StoryHandler>();
		// StoryHandler is a type visible here, so its fields are set directly rather than through
		// Set. Describe later reads ImageObjectTable, both audio players and NoticeObj back from
		// it.
		StoryHandler story = handler.GetComponent<StoryHandler>();
		story.AudioPlayerMain = audioMain;
		story.AudioPlayerSub = audioSub;
		story.NoticeObj = notice;
		story.ImageObjectTable = table.ToArray();

		// Roots wake in the order Root was called, so GuiConfig and the cameras come first and
		// StoryHandler comes last.
		foreach (GameObject root in roots) {
			root.SetActive(true);
		}
	}

	/// <summary>The game screen's tap area, the menu button and every dialog with its NGUI objects.</summary>
	static void BuildDialogs(GameObject panel)
	{
		GameObject game = Child(panel, "GameDialog");
		game.AddComponent<BoxCollider>();
		// The BoxCollider gives the game screen a surface that can be tapped.
		Add(game, "NGameDialog");

		GameObject text = Child(panel, "TextDialog");
		Add(text, "NTextDialog", "TextBackground", Sprite(text, "TextBackground"));

		GameObject selector = Child(panel, "SelectorDialog");
		Component selectorDialog = Add(selector, "NSelectorDialog");
		GameObject choices = Child(selector, "Selector");
		// There are seven rows, matching the handlers OnPress0 to OnPress6 that Button binds by
		// name.
		GameObject[] buttons = new GameObject[7];
		for (int i = 0; i < buttons.Length; i++) {
			GameObject row = Child(choices, "ChoiceRow" + i);
			// Each button's label, ChoiceButton0 to ChoiceButton6, is the label Describe prints
			// beside the choice text of the same index. A user clicks that label to pick the
			// choice.
			buttons[i] = Button(row, "ChoiceButton" + i, selectorDialog, "OnPress" + i);
			buttons[i].transform.localPosition = new Vector3(-250, 0, 0);
		}
		Set(selectorDialog, "NguiObject", choices);
		Set(selectorDialog, "ButtonObjects", buttons);

		GameObject skip = Child(panel, "SkipDialog");
		// The single Skip sprite serves as both the dialog's NguiObject and, through its UISprite,
		// its NguiBackground. The rewind dialog below does the same with its Backward sprite.
		GameObject skipSprite = Sprite(skip, "Skip").gameObject;
		Add(skip, "NSkipDialog", "NguiObject", skipSprite, "NguiBackground", skipSprite.GetComponent<UISprite>());

		GameObject backward = Child(panel, "BackwardDialog");
		GameObject backwardSprite = Sprite(backward, "Backward").gameObject;
		Add(backward, "NBackwardDialog", "NguiObject", backwardSprite, "NguiBackground", backwardSprite.GetComponent<UISprite>());

		GameObject auto = Child(panel, "AutoPlayDialog");
		Component autoDialog = Add(auto, "NAutoPlayDialog");
		GameObject autoPlay = Child(auto, "AutoPlay");
		// The AutoSpeed button's sprite is also the dialog's SpeedSprite. Its spriteName is what
		// Describe reports as the current speed.
		GameObject speed = Button(autoPlay, "AutoSpeed", autoDialog, "OnPress");
		Set(autoDialog, "NguiObject", autoPlay);
		Set(autoDialog, "SpeedSprite", speed.GetComponent<UISprite>());

		GameObject loading = Child(panel, "LoadingDialog");
		GameObject loadingObject = Child(loading, "Loading");
		Add(loading, "NLoadingDialog", "NguiObject", loadingObject, "Image", Sprite(loadingObject, "LoadingImage"));

		GameObject mask = Child(panel, "MaskDialog");
		Add(mask, "NMaskDialog", "NguiObject", Sprite(mask, "Mask").gameObject);

		GameObject history = Child(panel, "HistoryDialog");
		history.AddComponent<BoxCollider>();
		Component historyDialog = Add(history, "NHistoryDialog");
		GameObject historyObject = Child(history, "History");
		GameObject label = Child(historyObject, "HistoryLabel");
		label.transform.localPosition = new Vector3(-300, 300, 0);
		// Previous and next sit below the label on either side. Describe shows each one's label
		// only while its GameObject is active itself.
		GameObject previous = Button(historyObject, "HistoryPrevious", historyDialog, "OnPrevious");
		previous.transform.localPosition = new Vector3(-300, -100, 0);
		GameObject next = Button(historyObject, "HistoryNext", historyDialog, "OnNext");
		next.transform.localPosition = new Vector3(300, -100, 0);
		Button(historyObject, "HistoryClose", historyDialog, "OnClose");
		Set(historyDialog, "NguiObject", historyObject);
		Set(historyDialog, "NguiPrevious", previous);
		Set(historyDialog, "NguiNext", next);
		// The UILabel is added here, after the label object is placed, and handed to the dialog as
		// LabelComponent.
		Set(historyDialog, "LabelComponent", label.AddComponent<UILabel>());

		// The finish dialog's own object is the dialog (its Start takes it).
		GameObject finish = Child(panel, "FinishDialog");
		finish.AddComponent<BoxCollider>();
		Component finishDialog = Add(finish, "NFinishDialog");
		Button(finish, "FinishStory", finishDialog, "OnStory");
		Button(finish, "FinishHome", finishDialog, "OnHome");
		Button(finish, "FinishCancel", finishDialog, "OnCancel");

		GameObject menu = Child(panel, "MenuDialog");
		Component menuDialog = Add(menu, "NMenuDialog");
		GameObject menuObject = Child(menu, "Menu");
		Button(menuObject, "MenuHistory", menuDialog, "OnHistory");
		Button(menuObject, "MenuOption", menuDialog, "OnOption");
		Button(menuObject, "MenuFinish", menuDialog, "OnFinish");
		Button(menuObject, "MenuClose", menuDialog, "OnClose");
		Set(menuDialog, "NguiObject", menuObject);
		// The game screen's menu button opens the menu.
		Button(panel, "MenuButton", menuDialog, "Show");

		GameObject option = Child(panel, "OptionDialog");
		Component optionDialog = Add(option, "NOptionDialog");
		GameObject optionObject = Child(option, "Option");
		Button(optionObject, "OptionAuto", optionDialog, "OnAuto");
		Button(optionObject, "OptionSkip", optionDialog, "OnSkip");
		Button(optionObject, "OptionBack", optionDialog, "OnBack");
		// Vibrate and board-color buttons are kept in variables because their child sprites become
		// the dialog's VibrateCheck and BoardSample.
		GameObject vibrate = Button(optionObject, "OptionVibrate", optionDialog, "OnVibrate");
		GameObject board = Button(optionObject, "OptionBoardColor", optionDialog, "OnBoardColor");
		Button(optionObject, "OptionClose", optionDialog, "OnClose");
		Set(optionDialog, "NguiObject", optionObject);
		// Describe reads vibration as on while this check sprite is active, and reads the board
		// color from BoardSample's alpha.
		Set(optionDialog, "VibrateCheck", Sprite(vibrate, "VibrateCheck").gameObject);
		Set(optionDialog, "BoardSample", Sprite(board, "BoardSample"));

		GameObject secret = Child(panel, "SecretDialog");
		secret.AddComponent<BoxCollider>();
		GameObject secretObject = Child(secret, "Secret");
		Add(secret, "NSecretDialog", "NguiObject", secretObject, "Image", Sprite(secretObject, "SecretImage"));

		GameObject love = Child(panel, "LoveDialog");
		love.AddComponent<BoxCollider>();
		GameObject loveObject = Child(love, "Love");
		Sprite(loveObject, "LoveBoard");
		// The score is a UILabel on its own child. Describe prints its text when the dialog is
		// shown.
		Add(love, "NLoveDialog", "NguiObject", loveObject, "ScoreLabel", Child(loveObject, "LoveScore").AddComponent<UILabel>());

		GameObject masking = Child(panel, "MaskingTransition");
		GameObject maskingObject = Child(masking, "Masking");
		Add(masking, "MaskingTransitionPlayer", "NguiObject", maskingObject, "Mask", Sprite(maskingObject, "MaskingSprite"));
	}

	//------------------------------------------------------------------------------
	// What is on screen.
	//------------------------------------------------------------------------------
	/// <summary>The text box, image layers, choices, sound, effects, NGUI dialogs, notice and device calls.</summary>
	public static IEnumerable<string> Describe()
	{
		List<string> lines = new List<string>();
		// Find searches EngineHost.Objects by name. Without a StoryHandler, an empty list is
		// returned, so nothing of this scene is printed.
		StoryHandler handler = Find("StoryHandler") == null ? null : Find("StoryHandler").GetComponent<StoryHandler>();
		if (handler == null) {
			return lines;
		}

		Component text = Script("NTextDialog");
		// The text box counts only while the NTextDialog's own object is active. Its _Text field
		// is read even if it is private.
		lines.Add("text    : " + (text != null && text.gameObject.activeSelf ? Quote(Field(text, "_Text").ToString()) : "-"));

		List<string> layers = new List<string>();
		string[] fars = Enum.GetNames(typeof(Cyvanor.FarType));
		for (int i = 0; i < handler.ImageObjectTable.Length; i++) {
			GUITexture view = handler.ImageObjectTable[i].GetComponent<GUITexture>();
			if (view.enabled && view.texture != null) {
				// A swap alternates its main and sub texture every few frames: both are named.
				Component effect = handler.ImageObjectTable[i].GetComponent(Scripts.GetType("ImageEffect"));
				Texture sub = (Texture)Field(effect, "_SubTexture");
				// With a swap running, the entry names both textures: a layer whose _MainTexture
				// is bg1 and _SubTexture is bg2 prints "<far>=bg1~bg2". Otherwise the entry prints
				// the name of the GUITexture's current texture.
				layers.Add(fars[i] + "=" + (sub == null ? view.texture.name : ((Texture)Field(effect, "_MainTexture")).name + "~" + sub.name));
			}
		}
		lines.Add("layers  : " + Join(layers));

		Component selector = Script("NSelectorDialog");
		List<string> choices = new List<string>();
		// Choices are listed only while the selector's NguiObject is active. Index i of _Texts
		// belongs to ChoiceButton i.
		if (Shown(selector)) {
			List<string> texts = (List<string>)Field(selector, "_Texts");
			for (int i = 0; i < texts.Count; i++) {
				choices.Add("[ChoiceButton" + i + "] " + texts[i]);
			}
		}
		lines.Add("choices : " + Join(choices));

		lines.Add("sound   : main " + Sound(handler.AudioPlayerMain) + ", sub " + Sound(handler.AudioPlayerSub));

		List<string> effects = new List<string>();
		Component blind = Script("BlindEffect");
		if (((GUITexture)Field(blind, "Upper")).enabled) {
			// "(running)" is added only while the blind's IsActive returns true, so a finished
			// blind that stays enabled shows without it.
			effects.Add("blind " + Field(blind, "_Type") + ((bool)Call(blind, "IsActive") ? " (running)" : ""));
		}
		if (Script("FlashEffect").GetComponent<GUITexture>().enabled) {
			effects.Add("flash");
		}
		foreach (string name in new[] { "Twirl", "Noise", "Sepia", "Gray" }) {
			// The Effect field holds the camera component set in Build. It is cast to Behaviour to
			// read enabled.
			if (((Behaviour)Field(Script(name + "EffectInstance"), "Effect")).enabled) {
				effects.Add(name.ToLower());
			}
		}
		foreach (string name in new[] { "Drop", "Smoke", "Rain", "Fire", "Spark" }) {
			Component particles = Script(name + "Effect");
			foreach (string side in new[] { "Front", "Back" }) {
				if (((Component)Field(particles, side + "Object")).gameObject.activeSelf) {
					effects.Add(name.ToLower() + " particles (" + side.ToLower() + ")");
				}
			}
		}
		// A layer counts as moving while its ImageEffect's IsActive returns true, independently of
		// whether it is listed in the layers line.
		foreach (GameObject layer in handler.ImageObjectTable) {
			if ((bool)Call(layer.GetComponent(Scripts.GetType("ImageEffect")), "IsActive")) {
				effects.Add(layer.name + " moving");
			}
		}
		lines.Add("effects : " + Join(effects));

		List<string> dialogs = new List<string>();
		// Dialogs are checked in a fixed order. The names in brackets are the button labels that
		// can be clicked while that dialog shows.
		if (Shown(Script("NLoadingDialog"))) dialogs.Add("loading");
		if (Shown(Script("MaskingTransitionPlayer"))) dialogs.Add("masking");
		if (Shown(Script("NMaskDialog"))) dialogs.Add("mask");
		if (Shown(Script("NSkipDialog"))) dialogs.Add("skip");
		if (Shown(Script("NBackwardDialog"))) dialogs.Add("rewind");
		Component auto = Script("NAutoPlayDialog");
		if (Shown(auto)) dialogs.Add("auto " + ((UISprite)Field(auto, "SpeedSprite")).spriteName + " [AutoSpeed]");
		if (Shown(Script("NMenuDialog"))) dialogs.Add("menu [MenuHistory MenuOption MenuFinish MenuClose]");
		Component option = Script("NOptionDialog");
		if (Shown(option)) {
			dialogs.Add("option vibrate " + (((GameObject)Field(option, "VibrateCheck")).activeSelf ? "on" : "off")
				+ ", board alpha " + ((UISprite)Field(option, "BoardSample")).color.a
				+ " [OptionAuto OptionSkip OptionBack OptionVibrate OptionBoardColor OptionClose]");
		}
		Component history = Script("NHistoryDialog");
		if (Shown(history)) {
			dialogs.Add("history " + Quote((string)Field(history, "_Current"))
				+ (((GameObject)Field(history, "NguiPrevious")).activeSelf ? " [HistoryPrevious]" : "")
				+ (((GameObject)Field(history, "NguiNext")).activeSelf ? " [HistoryNext]" : "") + " [HistoryClose]");
		}
		if (Shown(Script("NFinishDialog"))) dialogs.Add("finish [FinishStory FinishHome FinishCancel]");
		Component secret = Script("NSecretDialog");
		if (Shown(secret)) dialogs.Add("secret " + ((UISprite)Field(secret, "Image")).spriteName);
		Component love = Script("NLoveDialog");
		if (Shown(love)) dialogs.Add("love " + ((UILabel)Field(love, "ScoreLabel")).text);
		lines.Add("ngui    : " + Join(dialogs));

		// NoticeObj is the Notice object built with a GUIText. Empty or null text adds no notice
		// line.
		GUIText notice = handler.NoticeObj.guiText;
		if (!string.IsNullOrEmpty(notice.text)) {
			lines.Add("notice  : " + Quote(notice.text.Trim()));
		}
		// The device line appears only once a movie has played or a vibration has been recorded.
		if (EngineHost.PlayedMovies.Count > 0 || EngineHost.Vibrations > 0) {
			lines.Add("device  : movies " + Join(EngineHost.PlayedMovies) + ", vibrations " + EngineHost.Vibrations);
		}
		return lines;
	}

	static string Sound(AudioPlayer player)
	{
		AudioSource source = player.GetComponent<AudioSource>();
		// Returns "-" when there is no clip or it is not playing. Otherwise it gives, for example,
		// "bgm_forest (volume 0.50)".
		if (source.clip == null || !source.isPlaying) {
			return "-";
		}
		return source.clip.name + " (volume " + source.volume.ToString("0.00") + ")";
	}

	static bool Shown(Component dialog)
	{
		if (dialog == null) {
			return false;
		}
		// A dialog counts as shown only when its NguiObject is set and active itself, not merely
		// active in the hierarchy. Every script passed here needs an NguiObject field, or Field
		// throws.
		GameObject ngui = (GameObject)Field(dialog, "NguiObject");
		return ngui != null && ngui.activeSelf;
	}

	static string Join(IEnumerable<string> items)
	{
		string s = string.Join(", ", items);
		// Returns "-" for no items, so every list line keeps a value.
		return s.Length == 0 ? "-" : s;
	}

	static string Quote(string s)
	{
		// Null becomes an empty string, CR is dropped, and LF becomes " / ". For example, "a\r\nb"
		// gives "a / b" in quotes.
		return "\"" + (s ?? "").Replace("\r", "").Replace("\n", " / ") + "\"";
	}

	//------------------------------------------------------------------------------
	// Building.
	//------------------------------------------------------------------------------
	static GameObject Root(List<GameObject> roots, string name)
	{
		GameObject go = new GameObject(name);
		// Each root starts inactive so that no Awake on it runs before Build has filled its fields
		// and the final loop wakes it.
		go.SetActive(false);
		roots.Add(go);
		return go;
	}

	static GameObject Audio(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<AudioSource>();
		return go;
	}

	static UISprite Sprite(GameObject parent, string name)
	{
		// This depends on _Atlas having been set earlier in Build.
		UISprite sprite = Child(parent, name).AddComponent<UISprite>();
		sprite.atlas = _Atlas;
		return sprite;
	}

	/// <summary>A sprite with a collider whose UIButton's inspector onClick calls target.method.</summary>
	static GameObject Button(GameObject parent, string name, Component target, string method)
	{
		GameObject go = Sprite(parent, name).gameObject;
		go.AddComponent<BoxCollider>();
		UIButton button = go.AddComponent<UIButton>();
		// The handler is bound by method name on the target instance. CreateDelegate throws if the
		// target has no matching parameterless void method.
		EventDelegate.Add(button.onClick, (EventDelegate.Callback)Delegate.CreateDelegate(typeof(EventDelegate.Callback), target, method));
		return go;
	}

	/// <summary>Adds the script of that name and sets its inspector fields (name, value pairs).</summary>
	static Component Add(GameObject go, string type, params object[] fields)
	{
		// GetType with throwOnError set fails at once on an unknown script name. After that,
		// fields are read as name/value pairs, so an odd count runs past the array's end.
		Component c = go.AddComponent(Scripts.GetType(type, true));
		for (int i = 0; i < fields.Length; i += 2) {
			Set(c, (string)fields[i], fields[i + 1]);
		}
		return c;
	}

	static void Set(object target, string field, object value)
	{
		// Only public instance fields are found here. Field, by contrast, also reads non-public
		// ones.
		target.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
	}

	static object Field(object target, string field)
	{
		// The lookup walks up the base types because GetField does not return private fields
		// declared on a base class. It throws MissingFieldException when no type in the chain has
		// the field.
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (f != null) {
				return f.GetValue(target);
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	static object Call(object target, string method)
	{
		// Only a parameterless method, public or not, is looked up. The boxed result is cast by
		// the caller, for example to bool for IsActive.
		return target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(target, null);
	}

	static Component Script(string type)
	{
		// Returns the first active object of that script type that Unity finds, or null when none
		// exists.
		return (Component)UnityEngine.Object.FindObjectOfType(Scripts.GetType(type, true));
	}
}
