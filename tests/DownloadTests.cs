/*
 * Runs StoryDownload and the download side of CachingApiClient against TestServer in the same
 * process. Each test gets its own temp folder, which the constructor checks as writable storage
 * and gives to a config aimed at the server. The constructor then deletes the scenario ids so that
 * the shared cache starts empty, and Dispose removes the folder. Downloads and checks finish
 * asynchronously and report through events, so the tests block on a ManualResetEvent or poll
 * Status, with WAIT_MSEC as the upper bound. Cached files are compared against the server's own
 * package files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cyvanor;
using Melvemex;
using UnityEngine;
using Xunit;

/// <summary>
/// StoryDownload (story download, preload, play check, errors) and CachingApiClient's download half,
/// end to end against the in-process server stand-in (stories.json: type 1 plays 101, 102, 103;
/// answer "2" at sheet 1 of 101 jumps to 103; 103 clears to story_select).
/// </summary>
public class DownloadTests : IDisposable
{
	/// <summary>
	/// Upper bound for any wait, well above the roughly 4 s that a failing check spends retrying.
	/// </summary>
	private const int WAIT_MSEC = 20000;
	private readonly string _Dir = Path.Combine(Path.GetTempPath(), "download-tests-" + Guid.NewGuid().ToString("N"));
	private readonly StoryDownload _Download = new StoryDownload();

	public DownloadTests()
	{
		EngineHost.Reset();
		TestServer.Start();
		Directory.CreateDirectory(_Dir);
		Assert.True(_Download.CheckWritableStorage(new[] { _Dir }).IsReady);
		_Download.SetConfig(new GameConfig(true) { BaseUrl = TestServer.Url, SrcBaseUrl = TestServer.Url, DlapUid = "7" });
		// The cache keeps its status table across tests (a singleton): start each one uncached.
		foreach (string id in new[] { "101", "102", "103", "999" }) _Download.Delete(id);
	}

	public void Dispose()
	{
		Directory.Delete(_Dir, true);
	}

	private static byte[] ServerPackage(string id)
	{
		return File.ReadAllBytes(Path.Combine(TestServer.DataDir, "script", "1", id + ".bytes"));
	}

	[Fact]
	public void DownloadCurrentStory_caches_the_package_that_LoadCurrentStory_then_loads()
	{
		// Nothing is cached yet, so LoadCurrentStory gives null instead of starting a download.
		Assert.Null(_Download.LoadCurrentStory("1", "101"));
		ManualResetEvent done = new ManualResetEvent(false);
		GameConfig downloaded = default(GameConfig);
		// The handler stores the config and signals, so WaitOne below returns only once the result
		// is set.
		_Download.OnDownloadedCurrentStory += config => { downloaded = config; done.Set(); };

		_Download.DownloadCurrentStory("1", "101");

		Assert.True(done.WaitOne(WAIT_MSEC));
		Assert.Equal(StoryDownload.DownloadStatus.None, _Download.Status);
		Assert.Equal("1", downloaded.GstoryTypeId);
		Assert.Equal("101", downloaded.ScenarioId);
		// The package is cached under the scenario id plus ".bytes" in the storage folder,
		// byte-identical to the server's file.
		Assert.Equal(ServerPackage("101"), File.ReadAllBytes(Path.Combine(_Dir, "101.bytes")));
		VStory4 story = _Download.LoadCurrentStory("1", "101");
		Assert.NotNull(story);
		Assert.Equal(new[] { "bg_forest.png", "chara_guide.png" }, story.Resources.Keys.OrderBy(k => k).ToArray());
	}

	[Fact]
	public void PreDownloadStories_caches_the_following_scenarios_only()
	{
		// The preload raises no event, so the test polls Status until it leaves DoingPreload or
		// the limit passes.
		_Download.PreDownloadStories("1", "101");

		DateTime limit = DateTime.Now.AddMilliseconds(WAIT_MSEC);
		while (_Download.Status == StoryDownload.DownloadStatus.DoingPreload && DateTime.Now < limit) Thread.Sleep(10);
		Assert.Equal(StoryDownload.DownloadStatus.None, _Download.Status);
		// The preload caches the scenarios after 101 but never 101 itself.
		Assert.False(_Download.IsCurrentReady("101"));
		Assert.Equal(ServerPackage("102"), File.ReadAllBytes(Path.Combine(_Dir, "102.bytes")));
		Assert.Equal(ServerPackage("103"), File.ReadAllBytes(Path.Combine(_Dir, "103.bytes")));
		Assert.Contains("chara_friend.png", _Download.LoadCurrentStory("1", "103").Resources.Keys);
	}

	[Fact]
	public void A_preload_ending_after_a_play_check_keeps_the_play_check_s_status()
	{
		// The follow lookup answers, the downloads fail (404, 1 s apart), so the preload is still running.
		_Download.SetConfig(new GameConfig(true) { SrcBaseUrl = TestServer.Url + "missing?" });
		ManualResetEvent done = new ManualResetEvent(false);
		_Download.OnCheckedNextStory += config => done.Set();
		_Download.PreDownloadStories("1", "101");
		// Gives the preload time to start its first download before the check begins.
		Thread.Sleep(300);

		_Download.CheckNextStory("1", "101", null);
		Assert.True(done.WaitOne(WAIT_MSEC));
		// Outlasts the preload's remaining attempts, so the preload ends after the check does;
		// Status must still be None, meaning the preload's ending does not overwrite the check's
		// status.
		Thread.Sleep(2500);

		Assert.Equal(StoryDownload.DownloadStatus.None, _Download.Status);
	}

	/// <summary>No answer: the next in the list; an answer the data branches on: its branch; the last: clear.</summary>
	[Theory]
	[InlineData("101", null, "102", GameConfig.Tribool.FALSE, null)]
	[InlineData("101", "2", "103", GameConfig.Tribool.FALSE, null)]
	[InlineData("103", null, null, GameConfig.Tribool.TRUE, "story_select")]
	public void CheckNextStory_reports_the_next_story_the_server_gives(string id, string answerAtSheet1, string next, GameConfig.Tribool clear, string returnView)
	{
		// A null dictionary means no answers were given.
		Dictionary<string, object> choices = answerAtSheet1 == null ? null : new Dictionary<string, object> { { "1", answerAtSheet1 } };
		ManualResetEvent done = new ManualResetEvent(false);
		GameConfig result = default(GameConfig);
		_Download.OnCheckedNextStory += config => { result = config; done.Set(); };

		_Download.CheckNextStory("1", id, choices);

		Assert.True(done.WaitOne(WAIT_MSEC));
		Assert.Equal(StoryDownload.DownloadStatus.None, _Download.Status);
		Assert.Equal(next, result.NextScenarioId);
		// When there is no next scenario, the type id is null as well.
		Assert.Equal(next == null ? null : "1", result.NextGstoryTypeId);
		Assert.Equal(clear, result.IsClear);
		Assert.Equal(returnView, result.ReturnViewId);
	}

	[Fact]
	public void CheckNextStory_with_the_server_down_raises_an_error_whose_retry_succeeds_later()
	{
		ManualResetEvent failed = new ManualResetEvent(false), checkedNext = new ManualResetEvent(false);
		GameError.Item error = null;
		GameConfig result = default(GameConfig);
		_Download.OnError += (sender, e) => { error = e; failed.Set(); };
		_Download.OnCheckedNextStory += config => { result = config; checkedNext.Set(); };

		// The server is stopped before the call, so every attempt is refused. The finally restarts
		// it even if the wait fails, so later tests still have a server.
		TestServer.Stop();
		try
		{
			// RETRY_LIMIT 3, SLEEP_MSEC 1000: four refused attempts, about 4 s.
			_Download.CheckNextStory("1", "101", null);
			Assert.True(failed.WaitOne(WAIT_MSEC));
		}
		finally
		{
			TestServer.Start();
		}
		Assert.Equal(GameError.USER_PLAY_CHECK, error.Code);
		Assert.True(_Download.IsError());
		// WaitOne(0) only polls: the check's event must not have fired after the failure.
		Assert.False(checkedNext.WaitOne(0));
		Assert.True(error.IsEnableRetry());

		// The retry runs the same check again now that the server is back, and gets the normal
		// next scenario 102.
		error.InvokeRetry();

		Assert.True(checkedNext.WaitOne(WAIT_MSEC));
		Assert.Equal("102", result.NextScenarioId);
		Assert.False(_Download.IsError());
	}

	/// <summary>CachingApiClient's download: a found URL becomes a Ready file in the cache's folder, a 404 an Error and no file.</summary>
	[Theory]
	[InlineData("102", true)]
	[InlineData("999", false)]
	public void CachingApiClient_RequestSync_stores_the_reply_under_the_url_file_name(string id, bool found)
	{
		// Factory re-points the shared client at this test's folder.
		CachingApiClient cache = CachingApiClient.Factory(_Dir);

		// RequestSync blocks until the reply is stored and returns the file name from the URL's
		// last path segment, without the query.
		string name = cache.RequestSync(TestServer.Url + "dl/gstory/1/script/" + id + ".bytes?dlap_uid=7");

		Assert.Equal(id + ".bytes", name);
		string file = Path.Combine(_Dir, name);
		if (found)
		{
			Assert.Equal(CachingApiClient.CacheStatus.Ready, cache.GetStatus(name));
			Assert.Equal(ServerPackage(id), File.ReadAllBytes(file));
		}
		else
		{
			// A 404 marks the name Error and leaves no file behind.
			Assert.Equal(CachingApiClient.CacheStatus.Error, cache.GetStatus(name));
			Assert.False(File.Exists(file));
		}
	}
}
