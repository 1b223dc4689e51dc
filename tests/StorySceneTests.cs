using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvanor;
using UnityEngine;
using Xunit;

/// <summary>
/// The Story scene as the host example builds it (StoryScene.Build), played
/// through StoryHandler against the in-process server stand-in (stories.json: type 1 plays 101
/// (a choice; answer 2 jumps to 103), 102 (score 80/1 in its play check), 103 (clear dialog 1,
/// back to story_select); type 2 plays 201 (effects, movie; secret dialog 2 and an ending movie)).
/// What is on screen is read from StoryScene.Describe, the host's print.
/// </summary>
public class StorySceneTests : IDisposable
{
	private readonly string _SavedPath = EngineHost.PersistentDataPath;

	public StorySceneTests()
	{
		EngineHost.Reset();
		TestServer.Start();
		EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "story-scene-tests-" + Guid.NewGuid().ToString("N"));
		// The cache keeps its status table across tests (a singleton): start each one uncached.
		CachingApiClient cache = CachingApiClient.Factory(Application.persistentDataPath);
		foreach (string id in new[] { "101", "102", "103", "201", "999" }) cache.Delete(id + ".bytes");
		StoryScene.Build();
		EngineHost.Step();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		if (Directory.Exists(EngineHost.PersistentDataPath)) Directory.Delete(EngineHost.PersistentDataPath, true);
		EngineHost.PersistentDataPath = _SavedPath;
	}

	//------------------------------------------------------------------------------
	// The host's part: the native app's Load, taps, frames, what is on screen.
	//------------------------------------------------------------------------------
	private static void Load(string type, string id)
	{
		Send("StoryHandler", "Load", "{\"domain\":\"" + TestServer.Url + "\",\"dlap_uid\":\"1\",\"gstory_type_id\":\"" + type + "\",\"scenario_id\":\"" + id + "\"}");
	}

	private static void Send(string name, string method, object arg = null)
	{
		GameObject go = GameObject.Find(name);
		Assert.True(go != null, name + " is not on screen:\n" + Screen);
		go.SendMessage(method, arg);
	}

	/// <summary>What is on screen, and the last errors logged (for a failing test's message).</summary>
	private static string Screen
	{
		get {
			string errors = Melvemex.Log.Singleton().Error;
			return string.Join("\n", StoryScene.Describe()) + "\nlast errors: " + errors.Substring(Math.Max(0, errors.Length - 1500));
		}
	}

	/// <summary>The content of the printed line (text, layers, choices, sound, effects, ngui, notice, device).
	/// The error dialog's mask is left out of ngui: its flag is static, and the download that a
	/// Finish leaves running can set it after its test (the error test looks at the dialog itself).</summary>
	private static string Line(string key)
	{
		string line = StoryScene.Describe().FirstOrDefault(l => l.StartsWith(key.PadRight(8) + ":"));
		if (line == null) return null;
		if (key != "ngui") return line.Substring(10);
		string dialogs = string.Join(", ", line.Substring(10).Split(", ").Where(d => d != "mask"));
		return dialogs.Length == 0 ? "-" : dialogs;
	}

	private static void Until(Func<bool> done, int frames = 900)
	{
		for (int i = 0; i < frames && !done(); i++) EngineHost.Step();
		Assert.True(done(), "not reached; on screen:\n" + Screen);
	}

	/// <summary>Taps the game screen (NGUI's OnPress on its collider) until done: the first tap of a
	/// streaming text shows it whole, a later one goes on.</summary>
	private static void TapUntil(Func<bool> done, int taps = 30)
	{
		for (int i = 0; i < taps && !done(); i++) {
			Send("GameDialog", "OnPress", true);
			for (int f = 0; f < 15 && !done(); f++) EngineHost.Step();
		}
		Assert.True(done(), "not reached; on screen:\n" + Screen);
	}

	/// <summary>The text box shows it (the box's line breaks read as spaces).</summary>
	private static Func<bool> Text(string part) { return () => (Line("text") ?? "").Replace(" / ", " ").Contains(part); }
	private static Func<bool> Shows(string key, string part) { return () => (Line(key) ?? "").Contains(part); }

	//------------------------------------------------------------------------------
	// The scene's work.
	//------------------------------------------------------------------------------
	[Fact]
	public void Load_downloads_the_story_from_the_server_and_shows_its_first_text()
	{
		Assert.Equal("loading, masking", Line("ngui"));
		Assert.Equal("BACKGROUND=bg_loading", Line("layers"));

		Load("1", "101");
		Until(() => Line("ngui") == "-");

		Assert.Equal("BACKGROUND=bg_forest, BASE_C=chara_guide", Line("layers"));
		Until(() => Line("sound") == "main bgm_forest (volume 1.00), sub -");
		TapUntil(Text("The forest is quiet this morning."));
	}

	[Fact]
	public void Taps_go_through_text_images_sound_movie_effects_and_particles()
	{
		Load("2", "201");
		Until(Shows("effects", "blind SHUTTER_IN (running), Image_BACKGROUND moving"));

		TapUntil(Text("The town gate opens."));
		TapUntil(Text("Rain starts to fall."));
		Assert.Equal("BACKGROUND=bg_town, BASE_C=chara_guide", Line("layers"));
		Assert.Equal("twirl, drop particles (front), Image_BASE_C moving", Line("effects"));
		Assert.Equal(1, EngineHost.Vibrations);
		TapUntil(Text("Lightning!"));
		Assert.Equal("BACKGROUND=bg_town~bg_town_night", Line("layers"));
		Assert.Equal("noise, spark particles (back)", Line("effects"));
		Assert.Equal("main bgm_hill (volume 1.00), sub -", Line("sound"));
		TapUntil(Text("An old memory plays."));
		Assert.Equal("gray", Line("effects"));
		Assert.Equal("file:///" + Path.Combine(Application.persistentDataPath, "memory.mp4"), EngineHost.PlayedMovies.Single());
		TapUntil(Shows("effects", "blind SHUTTER_OUT"));
	}

	[Fact]
	public void A_choice_plays_its_branch_and_the_play_check_sends_it()
	{
		Load("1", "101");
		TapUntil(Shows("choices", "Take the left path"));
		Assert.Equal("[ChoiceButton0] Take the left path, [ChoiceButton1] Take the right path", Line("choices"));

		Send("ChoiceButton1", "OnClick");
		Until(Text("You take the right path, up the hill!"));
		Assert.Equal("-", Line("choices"));

		// The server branches on answer 2 of sheet 1: 103 instead of 102.
		TapUntil(Text("From the hilltop you see the whole valley."));
	}

	[Fact]
	public void Auto_plays_on_at_its_speed_skip_runs_to_the_choice_rewind_goes_back()
	{
		Load("1", "101");
		TapUntil(Text("The forest is quiet this morning."));

		Send("MenuButton", "OnClick");
		Send("MenuOption", "OnClick");
		Send("OptionAuto", "OnClick");
		Assert.Equal("auto autoplay_1 [AutoSpeed]", Line("ngui"));
		Until(Text("A guide waits where the path splits."));
		Send("AutoSpeed", "OnClick");
		Assert.Equal("auto autoplay_2 [AutoSpeed]", Line("ngui"));
		// Normal speed waits half as long as low speed after the whole text: within 200 frames.
		Until(Text("Which way do you go?"), 200);
		Send("GameDialog", "OnPress", true);
		Assert.Equal("-", Line("ngui"));

		Send("MenuButton", "OnClick");
		Send("MenuOption", "OnClick");
		Send("OptionBack", "OnClick");
		Assert.Equal("rewind", Line("ngui"));
		// Entering rewind steps back one piece: the piece before the question shows first.
		Until(Text("A guide waits where the path splits."));
		Until(Text("The forest is quiet this morning."));
		// Rewind stops at the story's first piece (the fade in) and goes back to manual.
		Until(() => Line("ngui") == "-" && Line("text") == "-");

		Send("MenuButton", "OnClick");
		Send("MenuOption", "OnClick");
		Send("OptionSkip", "OnClick");
		Assert.Equal("skip", Line("ngui"));
		Until(Shows("choices", "Take the left path"), 200);
		Assert.Equal("-", Line("ngui"));
	}

	[Fact]
	public void The_menu_shows_the_history_and_the_finish_dialog_goes_to_the_select_screen()
	{
		Load("1", "101");
		TapUntil(Text("A guide waits where the path splits."));

		Send("MenuButton", "OnClick");
		Send("MenuHistory", "OnClick");
		Assert.Equal("history \" / A guide waits where the path splits.\" [HistoryPrevious] [HistoryClose]", Line("ngui"));
		// A drag to the right turns back one page, one page a drag.
		Send("HistoryDialog", "OnDrag", new Vector2(20f, 0f));
		Send("HistoryDialog", "OnDrag", new Vector2(20f, 0f));
		Assert.Equal("history \" / The forest is quiet this morning.\" [HistoryNext] [HistoryClose]", Line("ngui"));
		Send("HistoryDialog", "OnPress", false);
		Send("HistoryDialog", "OnDrag", new Vector2(-20f, 0f));
		Send("HistoryPrevious", "OnClick");
		Assert.Equal("history \" / The forest is quiet this morning.\" [HistoryNext] [HistoryClose]", Line("ngui"));
		Send("HistoryDialog", "OnPress", true);
		Assert.Equal("-", Line("ngui"));

		Send("MenuButton", "OnClick");
		Send("MenuFinish", "OnClick");
		Assert.Equal("finish [FinishStory FinishHome FinishCancel]", Line("ngui"));
		Send("FinishStory", "OnClick");
		Until(() => EngineHost.RequestedLevel != null);
		Assert.Equal("StorySelect", EngineHost.RequestedLevel);
	}

	[Fact]
	public void The_last_story_finishes_to_its_return_scene_with_a_review_prompt_or_to_the_movie_scene()
	{
		List<string> levels = new List<string>();
		Action<string, bool> record = (name, additive) => levels.Add(name + (additive ? " (additive)" : ""));
		EngineHost.LevelRequested += record;
		try {
			Load("1", "103");
			TapUntil(Shows("ngui", "secret clear_dialog_1"));
			Send("SecretDialog", "OnPress", true);
			Until(() => levels.Count == 2);
			Assert.Equal(new[] { "StoreReviewDialog (additive)", "StorySelect" }, levels);
			Assert.Equal(1, VLUserPrefs.ReviewCount);
			Assert.True(VLScriptPrefs.IsClear);

			EngineHost.Reset();
			StoryScene.Build();
			EngineHost.Step();
			levels.Clear();
			Load("2", "201");
			TapUntil(Shows("ngui", "secret secret_dialog_2"));
			Send("SecretDialog", "OnPress", true);
			Until(() => levels.Count == 1);
			Assert.Equal("Movie", levels.Single());
			Assert.Equal("ending.mp4", VLScriptPrefs.MovieFileName);
		}
		finally {
			EngineHost.LevelRequested -= record;
		}
	}

	[Fact]
	public void The_error_dialog_retries_and_finishes_and_the_report_reaches_the_server()
	{
		TestServer.Stop();
		Load("1", "101");
		Until(() => EngineHost.GuiRecord.Contains("Button: Retry"));
		Assert.Contains("Label: Failed to read data. Trying to reconnect.", EngineHost.GuiRecord);
		TestServer.Start();
		EngineHost.Click("Retry");
		Until(Shows("layers", "bg_forest"));
		Assert.DoesNotContain("Button: Retry", EngineHost.GuiRecord);

		Send("StoryHandler", "Load", "{\"domain\":\"" + TestServer.Url + "\",\"dlap_uid\":\"2020\",\"gstory_type_id\":\"1\",\"scenario_id\":\"999\"}");
		Until(() => EngineHost.GuiRecord.Contains("Button: Finish"));
		GameServerStub.GameServer.Report report;
		lock (TestServer.Server.Reports) report = TestServer.Server.Reports.First(r => r.DlapUid == "2020");
		Dictionary<string, object> traces = (Dictionary<string, object>)Util.MiniJson.Deserialize(report.StackTraces);
		Assert.Contains("OnError():CanNotDownloadStory", (string)traces["message"]);
		Assert.Equal("1.0.0", traces["version"]);

		EngineHost.Click("Finish");
		Until(() => EngineHost.RequestedLevel != null);
		Assert.Equal("Home", EngineHost.RequestedLevel);
	}

	[Fact]
	public void A_debug_domain_opens_the_debug_window()
	{
		EngineHost.Step();
		Assert.DoesNotContain("Button: load", EngineHost.GuiRecord);

		// No dlap_uid: the scene's Debuggable gives its default.
		Send("StoryHandler", "Load", "{\"domain\":\"" + TestServer.Url + "debug-host.example/\",\"gstory_type_id\":\"1\",\"scenario_id\":\"101\"}");
		Until(Shows("layers", "bg_forest"));
		Assert.Equal(new[] { "TextField: 1", "TextField: 101", "Button: load", "Button: info", "Button: error", "Button: debug" },
			EngineHost.GuiRecord.Where(r => !r.StartsWith("Label:")));

		EngineHost.Click("info");
		EngineHost.Step();
		Assert.Contains("dlap=1, type=1, scenario=101", Line("notice"));
		TapUntil(Text("The forest is quiet this morning."));
		EngineHost.Click("load");
		Until(() => Line("text") == "-");
		TapUntil(Text("The forest is quiet this morning."));

		EngineHost.Click("debug");
		Until(() => EngineHost.RequestedLevel != null);
		Assert.Equal("Debug", EngineHost.RequestedLevel);
	}

	[Fact]
	public void The_play_check_shows_the_love_dialog_then_the_clear_dialog()
	{
		Load("1", "102");
		TapUntil(Shows("ngui", "love 80 / 1"));
		Until(Text("From the hilltop you see the whole valley."));
		// A tap on the game screen does not go on while the dialog is shown; a tap on it closes it.
		Send("GameDialog", "OnPress", true);
		EngineHost.Frames(30);
		Send("GameDialog", "OnPress", true);
		EngineHost.Frames(30);
		Assert.Equal("love 80 / 1", Line("ngui"));
		Assert.Contains("From the hilltop you see the whole valley.", Line("text"));
		Send("LoveDialog", "OnPress", true);
		Assert.Equal("-", Line("ngui"));
		TapUntil(Text("The journey ends here."));

		// The clear dialog at the end holds the scene until it is tapped.
		TapUntil(Shows("ngui", "secret clear_dialog_1"));
		EngineHost.Frames(30);
		Assert.Null(EngineHost.RequestedLevel);
	}
}
