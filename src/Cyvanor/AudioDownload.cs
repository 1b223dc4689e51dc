using System;
using System.IO;
using UnityEngine;

namespace Cyvanor
{
    /// <summary>
    /// WebAPI に依存した、音声ファイルの取得ユーティリティークラスです。
    /// </summary>
    public class AudioDownload
    {
        const int INIT_BGM_SIZE = 0;

        private Melvemex.GameConfig _Config;
        private CachingApiClient _Client;
        private Melvemex.Log _Log = Melvemex.Log.Singleton();
        /// <summary>
        /// Kept so that the next Load can release the clip and the request made by the previous
        /// one.
        /// </summary>
        private WWW _Www;

        public AudioDownload() { }

        public void SetConfig(Melvemex.GameConfig config)
        {
            _Config = config;
            _Client = CachingApiClient.Factory(config.TempDir);
        }

        public void Initialize()
        {
            for (int i = 1; i <= INIT_BGM_SIZE; i++)
            {
                // D2 pads the number to two digits, so i = 3 gives init/bgm03.mp3; URLs the client
                // already has are skipped.
                string path = string.Format("init/bgm{0:D2}.mp3", i);
                string url = Path.Combine(_Config.BaseUrl, path);
                if (_Client.Exists(url))
                {
                    continue;
                }
                _Client.RequestAsync(url);
            }
        }

        public void Save(string name, byte[] bytes)
        {
            try
            {
                _Client.Save(name, bytes);
            }
            catch (Exception ex)
            {
                _Log.Error = "AudioDownload.Save(): err=" + ex.Message + " stack=" + ex.StackTrace;
            }
        }

        public AudioClip Load(string name)
        {
            try
            {
                // Destroys the clip returned by the previous Load before loading another, so a
                // caller must not keep using a clip from an earlier call.
                if (_Www != null && _Www.audioClip != null)
                {
                    UnityEngine.Object.DestroyImmediate(_Www.audioClip, true);
                    _Www.Dispose();
                    _Www = null;
                }

                string path = _Client.GetPath(name);
                if (!File.Exists(path))
                {
                    return null;
                }
                string scheme = "file://";
                string url = Uri.EscapeUriString(scheme + path);
                _Log.Info = "AudioDownload.Load(): path=" + url;
                _Www = new WWW(url);
                return _Www.GetAudioClip(false);
            }
            catch (Exception ex)
            {
                _Log.Error = "AudioDownload.Load(): name=" + name + " err=" + ex.Message + " stack=" + ex.StackTrace;
                return null;
            }
        }
    }
}
