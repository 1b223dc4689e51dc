/*
 * Wraps a CachingApiClient, created from the config's TempDir, to request movie files
 * asynchronously and return local file URLs for them. SetConfig must run before Initialize,
 * Download or GetPath, because they all use the client it creates.
 */
using UnityEngine;
using Melvemex;
using Util;

namespace Cyvanor
{
    /// <summary>
    /// ムービーのダウンロードアドオン
    /// </summary>
    internal class MovieDownload
    {
        private CachingApiClient _Client;

        public MovieDownload() { }

        public void SetConfig(GameConfig config)
        {
            _Client = CachingApiClient.Factory(config.TempDir);
        }

        public void Initialize()
        {
            Download("http://media.example/demo/sp2/movie/sp2.mp4");
        }

        public void Download(string url)
        {
            _Client.RequestAsync(url);
        }

        public string GetPath(string name)
        {
            if (name == null) return null;
            return "file:///" + _Client.GetPath(name);
        }
    }

}
