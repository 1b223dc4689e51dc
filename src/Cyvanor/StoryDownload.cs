/*
 * Fetches story script files into a local cache and asks the server for follow-up scenarios and
 * play checks, each job on its own background thread with retries. CheckWritableStorage must run
 * first, because it assigns _CachingApi, which every cache method uses; SetConfig supplies the
 * URLs and user id for requests. Threads report through the shared Status field, where a newer
 * request overwrites an older one's state, and through events raised on the worker thread. A
 * failed download or play check raises a GameError item whose retry handler restarts the same
 * request with the saved arguments.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Calbezo4a;
using Melvemex; 

namespace Cyvanor {
	public class StoryDownload {
	/// <summary>
	/// Loops run while the counter is at least 0, so 3 allows four attempts (counter values 3, 2,
	/// 1, 0).
	/// </summary>
	const int		RETRY_LIMIT = 3;
	const int		SLEEP_MSEC = 1000;

		public delegate void	DownloadedHandler(GameConfig config);
		public event DownloadedHandler	OnDownloadedCurrentStory;
		public event DownloadedHandler	OnCheckedNextStory;
		public event GameError.ReceiveErrorHandler	OnError;

		public enum DownloadStatus {
			None = 0,
			DoingCurrent,
			DoingPreload,
			DoingNext,
			Error
		};
	public DownloadStatus	Status;
	 
		private CachingApiClient		_CachingApi;
		private GameConfig				_Config = new GameConfig(false);
		private Log						_Log = Log.Singleton();

		public StoryDownload() {
		}

		public void SetConfig(GameConfig config) {
			_Config.Merge(config);
		}

		public void ClearWork() {
			Status = DownloadStatus.None;
		}

		public bool IsWorking() {
			return
				Status == DownloadStatus.DoingCurrent ||
				Status == DownloadStatus.DoingNext;
		}

		public bool IsError() {
			return Status == DownloadStatus.Error;
		}

		/// <summary>
		/// The file name without its extension becomes the id: "dir/abc.bytes" is stored as cache
		/// file "abc.bytes" and "abc" is returned. A failed save or any exception returns null.
		/// </summary>
		public string CopyStory(string path) {
			try {
				FileInfo fi = new FileInfo(path);
				string id = Path.GetFileNameWithoutExtension(path);
				BinaryReader br = new BinaryReader(File.Open(path, FileMode.Open));
				byte[] bytes = br.ReadBytes((int) fi.Length);
				br.Close();
				if (_CachingApi.Save(GetCurrentCacheName(id), bytes)) {
					return id;
				}
			} catch(Exception ex) { _Log.Error = ex.Message; }
			return null;
		}

		public VStory4 LoadCurrentStory(byte[] bytes) {
			Loader loader = new Loader();
			return loader.TryLoad(bytes);
		}

		public VStory4 LoadCurrentStory(string type, string id) {
			string filename = GetCurrentCacheName(id);
			if (_CachingApi.GetStatus(filename) != CachingApiClient.CacheStatus.Ready) {
				return null;
			}
			byte[] bytes = _CachingApi.LoadBytes(filename);
			if (bytes == null || bytes.Length == 0) {
				return null;
			}
			return LoadCurrentStory(bytes);
		}

		public void DownloadCurrentStory(string type, string id) {
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			// Returns early if the file is already cached or being fetched, so repeated calls
			// don't start a second download thread.
			if (IsCurrentReady(id) || IsCurrentRequesting(id)) {
				return;
			}
			Status = DownloadStatus.DoingCurrent;
			new Thread(delegate() {
				_Log.Info = "DownloadCurrentStory()[start]: " + GetStoryUrl(type, id);
				int retry = RETRY_LIMIT;
				// Each of the four attempts requests the URL and then checks the cache. A failed
				// attempt waits SLEEP_MSEC, including the last one.
				while(retry >= 0) {
					retry--;
					_CachingApi.RequestSync(GetStoryUrl(type, id));
					if (IsCurrentReady(id)) break;
					Thread.Sleep(SLEEP_MSEC);
				}
				GameConfig config = new GameConfig();
				config.GstoryTypeId = type;
				config.ScenarioId = id;
				if (IsCurrentReady(id)) {
					Status = DownloadStatus.None;
					_Log.Info = "DownloadCurrentStory()[ready]: " + GetStoryUrl(type, id);
					// Handlers run on this worker thread, not on the caller's thread.
					if (OnDownloadedCurrentStory != null) OnDownloadedCurrentStory(config);
				} else {
					Status = DownloadStatus.Error;
					if (OnError != null) {
						GameError.Item e = GameError.Get(GameError.DOWNLOAD_STORY);
						e.Argument = new RetryDownloadInfo() {
							TypeId = type,
							ScenarioId = id
						};
						e.OnRetry += RetryDownloadCurrentStory;
						OnError(this, e);
					}
				}
			}).Start();
		}

		private void RetryDownloadCurrentStory(GameError.Item e) {
			RetryDownloadInfo info = e.Argument as RetryDownloadInfo;
			if (info == null) return;
			DownloadCurrentStory(info.TypeId, info.ScenarioId);
		}

		public void PreDownloadStories(string type, string id) {
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			Status = DownloadStatus.DoingPreload;
			new Thread(delegate() {
				// Works on a copy, so parsing the server reply leaves _Config unchanged. The URLs
				// below use the copy's GstoryTypeId after Parse.
				GameConfig config = _Config.Clone();
				int retry = RETRY_LIMIT;
				Dictionary<string, object> hash = null;
				// retry is shared with the download loop below. For example, if the reply arrives
				// on the third try, retry is 1, and all the downloads together have two failed
				// attempts left.
				while(retry >= 0) {
					hash = GetFollowScenario(type, id);
					if (hash != null) {
						config.Parse(hash);
						break;
					}
					Thread.Sleep(SLEEP_MSEC);
					retry--;
				}
				if (hash == null) {
					_Log.Error = "PreDownloadStories(): No follow scenarios";
					if (Status == DownloadStatus.DoingPreload) Status = DownloadStatus.Error;
					return;
				}
				Queue<string> nexts = new Queue<string>();
				if (hash.ContainsKey("following_next_scenario_id")) {
					// Every non-empty string value in this map is a scenario id to fetch; the keys
					// are not used.
					Dictionary<string, object> followings = hash["following_next_scenario_id"] as Dictionary<string, object>;
					foreach(object v in followings.Values) {
						string s = v as string;
						if (string.IsNullOrEmpty(s)) continue;
						nexts.Enqueue(GetStoryUrl(config.GstoryTypeId, s));
					}
				}
				// Stops as soon as another request changes Status, leaving the rest of the queue
				// undone.
				while(retry >= 0) {
					if (Status != DownloadStatus.DoingPreload) break;
					if (nexts.Count == 0) break;
					string url = nexts.Dequeue();
					_Log.Info = "PreDownloadStories()[start]: " + url;
					string path = _CachingApi.RequestSync(url);
					if (_CachingApi.GetStatus(path) != CachingApiClient.CacheStatus.Ready) {
						// A failed URL goes to the back of the queue, so the other URLs are tried
						// before it again. Each failure uses up one retry for the whole batch.
						nexts.Enqueue(url);
						Thread.Sleep(SLEEP_MSEC);
						retry--;
						continue;
					}
				}
				// A Status set meanwhile by another request is kept. Leftover URLs, from running out
				// of retries, end as Error.
				if (Status != DownloadStatus.DoingPreload) return;
				if (nexts.Count == 0) {
					Status = DownloadStatus.None;
				} else {
					Status = DownloadStatus.Error;
				}
			}).Start();
		}

		public void CheckNextStory(string type, string id, Dictionary<string, object> choices) {
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			Status = DownloadStatus.DoingNext;
			new Thread(delegate() {
				int retry = RETRY_LIMIT;
				while(retry >= 0) {
					retry--;
					// A null reply waits SLEEP_MSEC before the next try; a reply with invalid next
					// parameters is retried at once.
					Dictionary<string, object> hash = RequestPlayCheck(type, id, choices);
					if (hash == null) {
						Thread.Sleep(SLEEP_MSEC);
						continue;
					}
					GameConfig config = GameConfig.Factory(hash);
					if (!config.IsNextParametersValid()) continue;
					Status = DownloadStatus.None;
					OnCheckedNextStory(config);
					return;
				}
				// If another request has taken over Status, no error is raised.
				if (Status != DownloadStatus.DoingNext) return;
				Status = DownloadStatus.Error;
				if (OnError != null) {
					GameError.Item e = GameError.Get(GameError.USER_PLAY_CHECK);
					e.OnRetry += RetryCheckNextStory;
					e.Argument = new RetryFollowInfo() {
							TypeId = type,
							ScenarioId = id,
							Choices = choices
						};
					OnError(this, e);
				}
			}).Start();
		}

		private void RetryCheckNextStory(GameError.Item error) {
			RetryFollowInfo info = error.Argument as RetryFollowInfo;
			if (info == null) return;
			CheckNextStory(info.TypeId, info.ScenarioId, info.Choices);
		}

		public bool IsCurrentRequesting(string id) {
			return _CachingApi.GetStatus(GetCurrentCacheName(id)) == CachingApiClient.CacheStatus.Requesting;
		}

		public bool IsCurrentReady(string id) {
			return _CachingApi.GetStatus(GetCurrentCacheName(id)) == CachingApiClient.CacheStatus.Ready;
		}

		/// <summary>
		/// Each listed file name is stripped of its directory and extension, and Delete adds
		/// ".bytes" back.
		/// </summary>
		public void DeleteCaches() {
			string[] delfiles = _CachingApi.ListupFiles("bytes");
			if (delfiles != null && delfiles.Length > 0) {
				foreach(string s in delfiles) {
					Delete(Path.GetFileNameWithoutExtension(s));
				}
			}
		}

		public void Delete(string id) {
			_CachingApi.Delete(GetCurrentCacheName(id));
		}

		private string GetCurrentCacheName(string id) {
			return string.Format("{0}.bytes", id);
		}

		/// <summary>
		/// SrcBaseUrl is joined as is, so it must carry its trailing separator. Type "t1" and id
		/// "s9" give SrcBaseUrl + "dl/gstory/t1/script/s9.bytes?dlap_uid=" + DlapUid.
		/// </summary>
		private string GetStoryUrl(string type, string id) {
			return _Config.SrcBaseUrl 
				 + string.Format("dl/gstory/{0}/script/{1}.bytes", type, id)
				 + "?dlap_uid=" + _Config.DlapUid;
 		}

		public Dictionary<string, object> RequestPlayCheck(string type, string id, Dictionary<string, object> choices) {
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) return null;
			ApiClient api = ApiClient.Factory();
			api.Set("dlap_uid", _Config.DlapUid);
			api.Set("gstory_type_id", type);
			api.Set("scenario_id", id);
			// choice_answer is sent only when there is at least one choice.
			if (choices != null && choices.Count > 0) {
				api.Set("choice_answer", choices);
			}
			return api.RequestByPost(_Config.BaseUrl + "cgi-bin/appli/appli_user_play_check.cgi?dlap_uid=" + _Config.DlapUid);
		}

		public Dictionary<string, object> GetFollowScenario(string type, string id) {
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) return null;
			ApiClient api = ApiClient.Factory();
			api.Set("dlap_uid", _Config.DlapUid);
			api.Set("gstory_type_id", type);
			api.Set("scenario_id", id);
			return api.RequestByPost(_Config.BaseUrl + "cgi-bin/appli/appli_get_follow_scenario.cgi?dlap_uid=" + _Config.DlapUid);
		}

		public class RetryDownloadInfo {
			public string		TypeId;
			public string		ScenarioId;
		}

		public class RetryFollowInfo {
			public string		TypeId;
			public string		ScenarioId;
			public Dictionary<string, object> Choices;
		}

		/// <summary>
		/// Tries each directory in order by saving a 512 KiB test file, and returns
		/// GameConfig(true) for the first one that accepts it, with _CachingApi left bound there.
		/// If none accepts, _CachingApi stays bound to the last directory tried and
		/// GameConfig(false) is returned. Null or empty input leaves _CachingApi unchanged.
		/// </summary>
		public GameConfig CheckWritableStorage(string[] dirs) {
			if (dirs == null || dirs.Length == 0) {
				return new GameConfig(false);
			}
			byte[] bytes = new byte[1024 * 512];
			for(int i = 0; i < dirs.Length; i++) {
				GameConfig config = new GameConfig(true);
				config.TempDir = dirs[i];
				_CachingApi = CachingApiClient.Factory(config.TempDir);
				_Log.Info = config.TempDir;
				if (_CachingApi.Save("tmp.dat", bytes)) {
					// writable
					_CachingApi.Delete("tmp.dat");
					return config;
				}
			}
			return new GameConfig(false);
		}
	}
}
