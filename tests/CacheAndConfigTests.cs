/*
 * Exercises CachingApiClient's file cache and GameConfig's JSON handling. The cache tests go
 * through one folder given to Factory, then check both the client's status table and the files on
 * disk. One test points Factory at a file so that saves fail, and then restores a working folder
 * so later tests are not affected. The config tests parse the app's JSON into typed fields and
 * check which reply fields make a play-check reply valid. They also check that Merge copies only
 * what a ready reply sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyvanor;
using Melvemex;
using Util;
using Xunit;

/// <summary>The cache half of CachingApiClient, and GameConfig's JSON.</summary>
public class CacheAndConfigTests
{
	// The client is a singleton whose status table outlives a folder change: every name is new.
	private static string NewName(string ext) { return "c" + Guid.NewGuid().ToString("N") + "." + ext; }

	// CachingApiClient's cache
	[Fact]
	public void Cache_saves_loads_lists_and_deletes_by_name()
	{
		string dir = LibData.TempDir();
		CachingApiClient cache = CachingApiClient.Factory(dir);
		string name = NewName("bytes");
		byte[] data = { 5, 6, 7 };
		// A name that has never been saved reports Empty before anything touches the disk.
		Assert.Equal(CachingApiClient.CacheStatus.Empty, cache.GetStatus(name));

		Assert.True(cache.Save(name, data));
		Assert.Equal(CachingApiClient.CacheStatus.Ready, cache.GetStatus(name));
		Assert.Equal(data, cache.LoadBytes(name));
		Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, name)));
		// Exists is given a full download URL whose last path segment is the saved name, and it
		// still finds the cached file.
		Assert.True(cache.Exists("http://127.0.0.1/dl/gstory/1/script/" + name));
		// ListupFiles filters by extension and returns full paths; the fresh temp folder holds
		// only this one .bytes file.
		Assert.Equal(new[] { Path.Combine(dir, name) }, cache.ListupFiles("bytes"));

		// The sub folder does not exist yet in the fresh temp folder, so this Save succeeds only
		// by creating it.
		string nested = "sub/" + NewName("txt");
		Assert.True(cache.Save(nested, "story text"));
		Assert.Equal("story text", cache.LoadString(nested));

		// Delete clears both the status entry and the file, and LoadBytes then gives null instead
		// of throwing.
		cache.Delete(name);
		Assert.Equal(CachingApiClient.CacheStatus.Empty, cache.GetStatus(name));
		Assert.False(File.Exists(Path.Combine(dir, name)));
		Assert.Null(cache.LoadBytes(name));
	}

	[Fact]
	public void Cache_status_comes_from_disk_and_an_unwritable_folder_refuses_saves()
	{
		string dir = LibData.TempDir();
		string name = NewName("bytes");
		// The file is written before Factory is called, so Ready below can only come from reading
		// the disk.
		File.WriteAllBytes(Path.Combine(dir, name), new byte[] { 1 });
		CachingApiClient cache = CachingApiClient.Factory(dir);
		Assert.Equal(CachingApiClient.CacheStatus.Ready, cache.GetStatus(name));
		Assert.Equal(new byte[] { 1 }, cache.LoadBytes(name));

		// StoryDownload.CheckWritableStorage picks the first folder where Save succeeds.
		string other = NewName("dat");
		// The finally re-points the singleton at the working folder; without it, every later test
		// in the process would inherit a cache rooted at a file.
		try {
			// This path names the file written above, so the cache folder is a file and nothing
			// can be created under it.
			cache = CachingApiClient.Factory(Path.Combine(dir, name));
			Assert.False(cache.Save(other, new byte[16]));
			// A refused Save leaves the name Empty, not Error.
			Assert.Equal(CachingApiClient.CacheStatus.Empty, cache.GetStatus(other));
		}
		finally { CachingApiClient.Factory(dir); }
	}

	// GameConfig
	[Fact]
	public void GameConfig_parses_the_app_json_and_writes_the_reply_json()
	{
		GameConfig c = GameConfig.Factory("{\"temp_dir\":\"/tmp/x\",\"domain\":\"http://h/\",\"dlap_uid\":\"U1\","
			+ "\"display_fit\":\"height\",\"gstory_type_id\":\"stage1\",\"scenario_id\":\"0001\",\"next_scenario_id\":\"0002\","
			+ "\"next_gstory_type_id\":\"stage2\",\"clear_flag\":\"0\",\"scenario_play_end_flag\":1,\"return_view_name\":\"select\","
			+ "\"first_name\":\"Kim\",\"score\":\"12\",\"bgm_flag\":\"2\",\"clear_dialog_type\":\"x\"}");

		Assert.True(c.IsReady);
		// The JSON has no source URL key, so SrcBaseUrl falls back to the domain.
		Assert.Equal(("/tmp/x", "http://h/", "http://h/", "U1"), (c.TempDir, c.BaseUrl, c.SrcBaseUrl, c.DlapUid));
		Assert.Equal(GameConfig.DisplayFitCode.HEIGHT, c.DisplayFit);
		Assert.Equal(("stage1", "0001", "stage2", "0002"), (c.GstoryTypeId, c.ScenarioId, c.NextGstoryTypeId, c.NextScenarioId));
		// Flags accept strings or numbers: "0" gives FALSE, the number 1 gives TRUE, and bgm_flag
		// "2" fits neither and stays NONE.
		Assert.Equal(GameConfig.Tribool.FALSE, c.IsClear);
		Assert.Equal(GameConfig.Tribool.TRUE, c.IsPlayEnd);
		Assert.Equal(GameConfig.Tribool.NONE, c.EnableBgm);
		// The score string "12" parses to 12, while clear_dialog_type "x" is not a number and
		// falls back to 0.
		Assert.Equal(("select", "Kim", 12, 0), (c.ReturnViewId, c.UserFirstName, c.Score, c.ClearDialogNumber));
		Assert.True(c.IsParametersValid());

		// ToJson writes only the reply fields, each as a string: the numeric play-end flag comes
		// back as "1", and fields such as temp_dir, domain, first_name and score are left out.
		var reply = (Dictionary<string, object>)MiniJson.Deserialize(c.ToJson());
		Assert.Equal(new Dictionary<string, object> {
			{ "dlap_uid", "U1" }, { "gstory_type_id", "stage1" }, { "scenario_id", "0001" }, { "next_scenario_id", "0002" },
			{ "next_gstory_type_id", "stage2" }, { "clear_flag", "0" }, { "scenario_play_end_flag", "1" }, { "return_view_name", "select" },
		}, reply);
	}

	[Theory]
	[InlineData("{\"next_gstory_type_id\":\"s2\",\"next_scenario_id\":\"2\"}", true)]
	[InlineData("{\"clear_flag\":\"1\"}", true)]
	[InlineData("{\"scenario_play_end_flag\":\"1\"}", true)]
	[InlineData("{\"next_scenario_id\":\"2\"}", false)]
	[InlineData("{\"clear_flag\":\"0\",\"free_play_end_flag\":\"1\"}", false)]
	public void A_play_check_reply_is_valid_with_both_next_ids_or_a_finish_flag(string json, bool valid)
	{
		// This Factory overload takes an already parsed dictionary, not a JSON string.
		GameConfig reply = GameConfig.Factory((Dictionary<string, object>)MiniJson.Deserialize(json));
		Assert.Equal(valid, reply.IsNextParametersValid());
	}

	[Fact]
	public void Merge_takes_what_a_reply_sets_and_keeps_the_rest()
	{
		var config = new GameConfig(true);
		config.BaseUrl = "http://base/";
		config.GstoryTypeId = "s1";
		config.ScenarioId = "0001";
		config.UserFirstName = "Kim";
		config.IsClear = GameConfig.Tribool.FALSE;
		GameConfig reply = GameConfig.Factory((Dictionary<string, object>)MiniJson.Deserialize(
			"{\"next_scenario_id\":\"0002\",\"next_gstory_type_id\":\"s2\",\"clear_flag\":\"1\",\"return_view_name\":\"select\",\"first_name\":\"\","
			+ "\"secret_alert_flag\":\"1\",\"secret_alert_gstory_type_id\":\"s9\"}"));

		config.Merge(reply);

		// Fields the reply omits keep their values, and the reply's empty first_name does not
		// overwrite the existing name either.
		Assert.Equal(("http://base/", "s1", "0001", "Kim"), (config.BaseUrl, config.GstoryTypeId, config.ScenarioId, config.UserFirstName));
		Assert.Equal(("s2", "0002", "select"), (config.NextGstoryTypeId, config.NextScenarioId, config.ReturnViewId));
		Assert.Equal((GameConfig.Tribool.TRUE, "s9"), (config.IsSecretAlert, config.SecretAlertGstoryTypeId));
		Assert.Equal(GameConfig.Tribool.TRUE, config.IsClear);
		// Neither side sets display_fit, so the default WIDTH remains.
		Assert.Equal(GameConfig.DisplayFitCode.WIDTH, config.DisplayFit);

		// A config built with false is not ready, so Merge ignores all of it.
		var notReady = new GameConfig(false);
		notReady.ScenarioId = "9999";
		config.Merge(notReady);
		Assert.Equal("0001", config.ScenarioId);
	}
}
