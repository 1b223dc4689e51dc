using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The bonus-story select screen, the full web view and the UniWebView demo, through the host example's scenes
/// against the in-process server stand-in. Each test has its own persistentDataPath, so its prefs
/// and placeholder bundles start blank.
/// </summary>
public class ExtraScreenTests : IDisposable
{
	private readonly string _SavedPath = EngineHost.PersistentDataPath;

	public ExtraScreenTests()
	{
		TestServer.Start();
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "extra-screen-tests", Guid.NewGuid().ToString("N"));
		// As a fresh start of the app: no scene DTO kept from another test.
		((Dictionary<string, object>)typeof(AbstractVLSceneController).GetField("_DtoTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
	}

	public void Dispose()
	{
		EngineHost.PersistentDataPath = _SavedPath;
	}

	/// <summary>A tap as NGUI delivers it, then one frame.</summary>
	private static void Tap(string name)
	{
		GameObject.Find(name).SendMessage("OnClick");
		EngineHost.Step();
	}

	private static string Sprite(string name)
	{
		UISprite s = GameObject.Find(name).GetComponent<UISprite>();
		return s.spriteName + "@" + (s.atlas == null ? "none" : s.atlas.name);
	}

	private static bool Shown(string name)
	{
		GameObject o = GameObject.Find(name);
		return o != null && o.activeInHierarchy;
	}

	/// <summary>The story sprite of each panel on screen, in panel order.</summary>
	private static string[] Panels()
	{
		return Enumerable.Range(0, 3).Where(i => Shown("CharaPanel" + i))
			.Select(i => Sprite("ButtonChara" + i).Split('@')[0]).ToArray();
	}

	private static string WebViewUrl(string name)
	{
		UniWebView view = GameObject.Find(name).GetComponent<UniWebView>();
		Assert.True(view.IsShown);
		return view.LoadedUrl;
	}

	[Fact]
	public void Tabs_show_their_genre_s_panels_a_detail_view_the_tutorial_after_a_free_read_and_home()
	{
		VLExtraSelectPrefs.FreeReadFlag = "1";
		VLExtraSelectPrefs.SelectStory = 1;
		ExtraSelectScene.Build();
		EngineHost.Frames(2);

		// Back from a free read: the tutorial over the last story's detail view, shown once.
		Assert.True(Shown("ImageTuto"));
		Assert.Equal("story_001_bg", Sprite("ImageDetailBg").Split('@')[0]);
		Assert.Equal("0", VLExtraSelectPrefs.FreeReadFlag);
		Tap("ImageTuto");
		Tap("ButtonReturn");
		Assert.False(Shown("ImageTuto") || Shown("PanelCharaDetail"));
		Assert.False(Shown("LoadingBg"));

		// Tab 0 (Popular, by ranking, under the ranking sprite), with each story's own atlas and the
		// genre atlas for the order mark.
		Assert.Equal("button_selects4_sort_rank_on@Atlas", Sprite("ButtonMenu0"));
		Assert.Equal(new[] { "story_002", "story_001" }, Panels());
		Assert.Equal("story_001@ExtraStory001", Sprite("ButtonChara1"));
		Assert.Equal("rank_1@DlExtraStory", Sprite("CharaPanel0/ImageOrder"));
		Assert.Equal("button_selects4_sort_special@DlExtraStory", Sprite("ButtonMenu2"));

		// Tab 1 (All, by sort number); the empty tab 5 cannot be selected.
		Tap("ButtonMenu1");
		Assert.Equal("button_selects4_sort_all_on@Atlas", Sprite("ButtonMenu1"));
		Assert.Equal(new[] { "story_001", "story_002", "story_003" }, Panels());
		// A tab change loads the new tab's atlases.
		EngineHost.Frames(2);
		Assert.Equal("story_001@ExtraStory001", Sprite("ButtonChara0"));
		Tap("ButtonMenu5");
		Assert.Equal("button_selects4_sort_event_cs@DlExtraStory", Sprite("ButtonMenu5"));
		Assert.Equal(new[] { "story_001", "story_002", "story_003" }, Panels());

		// The last story's detail, closed, then a tab with fewer stories: nothing fails.
		Tap("ButtonChara2");
		Tap("ButtonReturn");
		Tap("ButtonMenu0");
		EngineHost.Frames(2);
		Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Error:"));
		Tap("ButtonChara1");
		Assert.True(Shown("PanelCharaDetail"));
		Assert.Equal(1, VLExtraSelectPrefs.SelectStory);
		Assert.Equal("story_001_bg@ExtraStory001", Sprite("ImageDetailBg"));

		Tap("ButtonHome");
		Assert.Equal("Home", EngineHost.RequestedLevel);
		Assert.False(Shown("ExtraStoryController"));
	}

	/// <summary>Back from a read, the detail view reopens the picked story under the tab it was picked in, here All
	/// at an index past Popular's length.</summary>
	[Fact]
	public void Back_from_a_read_the_story_reopens_under_the_tab_it_was_picked_in()
	{
		ExtraSelectScene.Build();
		EngineHost.Frames(2);
		Tap("ButtonMenu1");
		Tap("ButtonChara2");
		Tap("ButtonCharaPrice0");
		EngineHost.Reset();
		ExtraSelectScene.Build();
		EngineHost.Frames(3);

		Assert.Equal("button_selects4_sort_all_on@Atlas", Sprite("ButtonMenu1"));
		Assert.Equal("story_003_bg@ExtraStory003", Sprite("ImageDetailBg"));
		Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Error:"));
	}

	/// <summary>The detail view reads the panel's atlas slot, selectStory % 4, and a scroll to a leftmost panel that is
	/// no multiple of 4 loads each story n into that slot.</summary>
	[Fact]
	public void Panels_and_the_detail_view_take_their_images_from_the_story_s_own_atlas()
	{
		ExtraSelectScene.Build();
		EngineHost.Frames(2);
		Tap("ButtonMenu1");
		GameObject.Find("ScrollView").transform.localPosition = new Vector3(-180f, 0f, 0f);
		EngineHost.Frames(3);

		Assert.Equal("story_002@ExtraStory002", Sprite("ButtonChara1"));
		Tap("ButtonChara2");

		Assert.Equal("story_003_bg@ExtraStory003", Sprite("ImageDetailBg"));
		Assert.Equal("story_003_free@ExtraStory003", Sprite("ButtonCharaPrice0"));
	}

	[Fact]
	public void The_free_read_paid_read_and_album_open_their_CGI_in_the_default_web_view()
	{
		// The sample stories are all unpaid: the paid read needs this test's own data, story 2 paid.
		const string path = "cgi-bin/appli/appli_get_extra_story.cgi";
		Func<Dictionary<string, string>, object> extraStory = TestServer.Server.Cgis[path];
		TestServer.Server.Cgis[path] = args => { JsonObject reply = (JsonObject)extraStory(args); reply["story"][1]["payment_flag"] = "1"; return reply; };
		try {
			VLUserPrefs.DlapUid = "7";
			ExtraSelectScene.Build();
			EngineHost.Frames(2);
			string cgi = TestServer.Url + "cgi-bin/appli/";

			Tap("ButtonMenu1");
			Tap("ButtonChara0");
			Tap("ButtonCharaPrice0");
			Assert.Equal(cgi + "appli_view_chapter.cgi?dlap_uid=7&gstory_type_id=1", WebViewUrl("WebViewTypeDefault"));
			Assert.Equal("1", VLUserPrefs.MailRegSkipFlag);

			Tap("ButtonPrice1");
			Assert.Equal(cgi + "appli_view_chapter.cgi?dlap_uid=7&gstory_type_id=2", WebViewUrl("WebViewTypeDefault"));
			Assert.Equal("0", VLUserPrefs.MailRegSkipFlag);

			Tap("ButtonAlbum1");
			Assert.Equal(cgi + "appli_view_album.cgi?dlap_uid=7&gstory_type_id=2", WebViewUrl("WebViewTypeDefault"));

			// After an unbuyable story's detail, the paid story's read button works again.
			Tap("ButtonReturn");
			Tap("ButtonChara2");
			Tap("ButtonReturn");
			Tap("ButtonChara1");
			Tap("ButtonCharaPrice1");
			Assert.Equal(cgi + "appli_view_chapter.cgi?dlap_uid=7&gstory_type_id=2", WebViewUrl("WebViewTypeDefault"));
		} finally {
			TestServer.Server.Cgis[path] = extraStory;
		}
	}

	[Fact]
	public void A_purchase_answered_or_cancelled_reloads_the_list_and_hides_the_loading_overlay()
	{
		BillingService.Register();
		const string path = "cgi-bin/appli/appli_get_extra_story.cgi";
		Func<Dictionary<string, string>, object> cgi = TestServer.Server.Cgis[path];
		int calls = 0;
		TestServer.Server.Cgis[path] = args => { calls++; return cgi(args); };
		try {
			ExtraSelectScene.Build();
			EngineHost.Frames(2);
			GameObject controller = GameObject.Find("ExtraStoryController");

			Tap("ButtonPrice0");
			Assert.True(Shown("LoadingBg"));
			Assert.Equal("PurchaseDialog", EngineHost.RequestedLevel);
			Assert.Equal("extra_002", VLPurchasePrefs.ProductNumber);
			int before = calls;
			controller.SendMessage("CallBackPurchaseDialog", "OK");
			Assert.Equal(before + 1, calls);
			Assert.False(Shown("LoadingBg"));

			Tap("ButtonPrice0");
			controller.SendMessage("CallBackPurchaseDialog", "NG");
			Assert.Equal(before + 2, calls);
			Assert.False(Shown("LoadingBg"));
			EngineHost.Step();
			Assert.Equal(new[] { "story_002", "story_001" }, Panels());
		} finally {
			TestServer.Server.Cgis[path] = cgi;
		}
	}

	[Fact]
	public void A_yes_to_the_review_dialog_opens_the_store_and_quits()
	{
		ExtraSelectScene.Build();
		EngineHost.Step();
		GameObject controller = GameObject.Find("ExtraStoryController");

		controller.SendMessage("ReviewDialogResult", "NG");
		Assert.Empty(EngineHost.OpenedUrls);
		controller.SendMessage("ReviewDialogResult", "OK");

		Assert.Equal(new[] { VLSiteData.Site.StoreURL }, EngineHost.OpenedUrls);
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void The_full_web_view_opens_the_prefs_URL_once_then_goes_to_Attention()
	{
		string url = TestServer.Url + "info/news.html";
		VLWebViewPrefs.FullWebViewUrl = url;
		FullWebViewScene.Build();
		EngineHost.Step();

		Assert.Equal(url, WebViewUrl("WebViewTypeFull"));
		Assert.Equal("FullWebViewPanel", GameObject.Find("LoadingTypeFull").transform.parent.name);
		Assert.Equal("", VLWebViewPrefs.FullWebViewUrl);

		Application.LoadLevel("FullWebView");
		EngineHost.Step();
		FullWebViewScene.Build();
		EngineHost.Step();
		Assert.Equal("Attention", EngineHost.RequestedLevel);
		Assert.Null(GameObject.Find("WebViewTypeFull"));
	}

	[Fact]
	public void The_cube_hitting_Target_shows_the_alert_first_hit_true_then_false()
	{
		UniWebViewDemoScene.Build();
		EngineHost.Frames(3);
		GameObject cube = GameObject.Find("Cube");
		UniWebDemo demo = GameObject.Find("UniWebDemo").GetComponent<UniWebDemo>();

		cube.SendMessage("Collide", "Wall");
		Assert.Empty(demo.Alerts);
		cube.SendMessage("Collide", "Target");
		EngineHost.Frames(30);
		cube.SendMessage("Collide", "Target");

		Assert.Equal(new[] { true, false }, demo.Alerts.Select(a => a.Value));
		Assert.True(demo.Alerts[0].Key > 0f && demo.Alerts[1].Key - demo.Alerts[0].Key > 0.9f);
	}
}
