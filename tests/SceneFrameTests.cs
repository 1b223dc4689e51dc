using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules of the scene frame (AbstractVLSceneController and the VL classes).</summary>
public class SceneFrameTests : IDisposable
{
	/// <summary>
	/// Records each scene hook into Calls in the order the engine invokes it, and wraps the frame's
	/// protected members as public methods.
	/// </summary>
	public class FrameProbe : AbstractVLSceneController
	{
		public readonly List<string> Calls = new List<string>();
		protected override void OnAwake() { Calls.Add("awake"); }
		protected override void OnStart() { Calls.Add("start"); }
		protected override void OnUpdate() { Calls.Add("update"); }
		public void Move(IVLScene scene) { MoveScene(scene); }
		public T Dto<T>(IVLScene scene) { return GetDto<T>(scene); }
		public void Dao<T>(AbstractVLCgiDao dao, Action<T> callback) { CallDao(dao, callback); }
	}
	/// <summary>
	/// Turns on both common-skip switches, so the frame-rate test expects the rate left at 60 and
	/// no BGM.
	/// </summary>
	public class SkippingProbe : FrameProbe
	{
		protected override bool IsCommonAwakeSkip { get { return true; } }
		protected override bool IsCommonStartSkip { get { return true; } }
	}
	/// <summary>
	/// Turns off only the BGM, so the common awake still runs and sets the rate to 30, but nothing
	/// plays.
	/// </summary>
	public class SilentProbe : FrameProbe
	{
		protected override bool EnableBgm { get { return false; } }
	}

	/// <summary>
	/// A field initializer runs before the constructor body, so this captures the path before the
	/// test replaces it.
	/// </summary>
	private readonly string _SavedPath = EngineHost.PersistentDataPath;

	public SceneFrameTests()
	{
		TestServer.Start();
		EngineHost.Reset();
		// PlayerPrefs of this test only, in a fresh folder.
		EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "scene-frame-tests-" + Guid.NewGuid().ToString("N"));
	}

	public void Dispose()
	{
		// The recursive delete removes any prefs the test wrote, and the check skips a test that
		// never created the folder.
		if (Directory.Exists(EngineHost.PersistentDataPath)) Directory.Delete(EngineHost.PersistentDataPath, true);
		EngineHost.PersistentDataPath = _SavedPath;
	}

	/// <summary>
	/// Adds the component while the object is inactive and then activates it, so the component is
	/// fully attached before the object goes live.
	/// </summary>
	private static T Build<T>(string name) where T : Component
	{
		GameObject o = new GameObject(name);
		o.SetActive(false);
		T c = o.AddComponent<T>();
		o.SetActive(true);
		return c;
	}

	/// <summary>
	/// Reads a VLExtraGenre static field by name so InlineData can pass genres as strings, and an
	/// unknown name fails on the null from GetField.
	/// </summary>
	private static VLExtraGenre Genre(string name)
	{
		return (VLExtraGenre)typeof(VLExtraGenre).GetField(name).GetValue(null);
	}

	/// <summary>The server's data with its stories reversed, so the order comes from the genre's rule.</summary>
	[Theory]
	[InlineData("All", "1,2,3")]
	[InlineData("Popular", "2,1")]
	[InlineData("Sub1", "1,3")]
	[InlineData("Payment", "2")]
	public void GetStoryList_gives_the_genre_s_stories_in_the_genre_s_order(string genre, string types)
	{
		// Reversal leaves the middle of three stories in place, so index 1 is story 2 both before
		// and after it.
		Dictionary<string, object> json = (Dictionary<string, object>)Util.MiniJson.Deserialize(File.ReadAllText(Path.Combine(TestServer.DataDir, "extra_story.json")));
		((List<object>)json["story"]).Reverse();
		// The sample stories are all unpaid: story 2 is paid in this test's own data.
		((Dictionary<string, object>)((List<object>)json["story"])[1])["payment_flag"] = "1";

		IList<VLExtraSelectStoryDto> list = new VLExtraSelectDto(json).GetStoryList(Genre(genre));

		// The joined GStoryTypeId values give the order, for example Popular must give "2,1" even
		// though the reversed data holds 3,2,1.
		Assert.Equal(types, string.Join(",", list.Select(s => s.GStoryTypeId)));
	}

	[Fact]
	public void The_extra_story_Dao_parses_the_server_reply_or_gives_null_without_one()
	{
		// The DAO's CGI reads dlap_uid from the prefs at call time, so it is set before the call.
		VLUserPrefs.DlapUid = "7";
		FrameProbe probe = Build<FrameProbe>("probe");
		VLExtraSelectDto dto = null;

		// The assertions read dto right after this line, so they need the callback to have run
		// before CallDao returns.
		probe.Dao<VLExtraSelectDto>(new VLAppliGetExtraStoryDao(), d => dto = d);

		Assert.Equal(3, dto.GetStoryList(VLExtraGenre.All).Count);
		Assert.Equal("button_selects4_sort_eye.png", dto.GetGenreDto(VLExtraGenre.Sub2).GenreImageFileName);
		// The All genre has no genre DTO of its own.
		Assert.Null(dto.GetGenreDto(VLExtraGenre.All));

		TestServer.Stop();
		// With the server down, Call yields null rather than throwing.
		try { Assert.Null(VLScene.ExtraSelect.Dao.Call()); }
		finally { TestServer.Start(); }
	}

	/// <summary>Each CGI's URL on the site's domain, its params read from the prefs at the time, escaped.</summary>
	[Theory]
	[InlineData("ViewAlbum", "appli_view_album.cgi?dlap_uid=u%201%26x&gstory_type_id=5")]
	[InlineData("GetExtraStory", "appli_get_extra_story.cgi?dlap_uid=u%201%26x")]
	public void A_CGI_URL_carries_the_prefs_values_of_the_moment(string cgiName, string tail)
	{
		// Fetches the VLCgi static field named by the test data through reflection.
		VLCgi cgi = (VLCgi)typeof(VLCgi).GetField(cgiName).GetValue(null);
		// The space and the ampersand must come out escaped, so "u 1&x" appears as u%201%26x in
		// the expected tail.
		VLUserPrefs.DlapUid = "u 1&x";
		VLScriptPrefs.GStoryTypeId = "5";

		Assert.Equal(TestServer.Url + "cgi-bin/appli/" + tail, cgi.UrlWithParams);
		// Changing the pref after one read shows that both Params and UrlWithParams read the prefs
		// again on each access.
		VLUserPrefs.DlapUid = "8";
		Assert.Equal("8", cgi.Params[VLCgiParams.dlap_uid]);
		Assert.Contains("dlap_uid=8", cgi.UrlWithParams);
	}

	/// <summary>Awake sets the frame rate and Start plays the menu BGM unless the scene skips them.</summary>
	[Theory]
	[InlineData(typeof(FrameProbe), 30, true)]
	[InlineData(typeof(SkippingProbe), 60, false)]
	[InlineData(typeof(SilentProbe), 30, false)]
	public void The_common_awake_and_start_follow_the_scene_s_switches(Type probeType, int frameRate, bool bgm)
	{
		// Starting at 60 makes the result show whether the common awake ran, because it has to
		// change the rate to 30.
		Application.targetFrameRate = 60;
		VLUserPrefs.IsBgmFlag = true;
		// Gives the common start a menu clip to play when BGM is on.
		EngineHost.RegisterResource("bgm_menu", new AudioClip());
		GameObject o = new GameObject("scene");
		o.SetActive(false);
		FrameProbe probe = (FrameProbe)o.AddComponent(probeType);

		o.SetActive(true);
		EngineHost.Step();

		Assert.Equal(frameRate, Application.targetFrameRate);
		Assert.Equal(bgm, TinySoundPlayer.Singleton().audio.isPlaying);
		// Even the skipping probe records all three hooks, because the switches drop only the
		// common work and not the scene's own OnAwake and OnStart.
		Assert.Equal(new[] { "awake", "start", "update" }, probe.Calls);
	}

	[Fact]
	public void MoveScene_fetches_the_scene_s_DTO_before_loading_the_level()
	{
		VLUserPrefs.DlapUid = "7";
		FrameProbe probe = Build<FrameProbe>("probe");
		// This DTO comes from the server before the move, for comparison with the one the next
		// scene receives.
		VLExtraSelectDto before = probe.Dto<VLExtraSelectDto>(VLScene.ExtraSelect);

		probe.Move(VLScene.ExtraSelect);
		// MoveScene only requests the level once a Step has run after it.
		Assert.Null(EngineHost.RequestedLevel);
		EngineHost.Step();

		Assert.Equal("ExtraSelect", EngineHost.RequestedLevel);
		// Unity's overloaded == reports a destroyed object as null, so this shows that loading the
		// level destroyed the old scene.
		Assert.True(probe == null);
		TestServer.Stop();
		try
		{
			// The new scene gets the DTO fetched by MoveScene: no server needed now.
			VLExtraSelectDto after = Build<FrameProbe>("next").Dto<VLExtraSelectDto>(VLScene.ExtraSelect);
			Assert.NotNull(after);
			// A different instance shows that the new scene got the DTO fetched during the move,
			// not the one read earlier.
			Assert.NotSame(before, after);
			Assert.Equal(3, after.GetStoryList(VLExtraGenre.All).Count);
		}
		finally { TestServer.Start(); }
	}

	[Fact]
	public void A_dialog_loads_over_the_scene()
	{
		// The GameObject bears the receiver name passed to Show, and the test checks it is still
		// alive after the dialog level loads.
		GameObject receiver = new GameObject("ExtraStoryController");

		VLDialog.Purchase.Show("ExtraStoryController", "CallBackPurchaseDialog");
		EngineHost.Step();

		Assert.Equal("PurchaseDialog", EngineHost.RequestedLevel);
		Assert.True(receiver != null);
	}
}
