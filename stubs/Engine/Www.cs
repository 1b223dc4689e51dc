// Stand-in for Unity's downloads (UnityEngine): WWW (file:// read at once, http(s):// GET on a background task), AssetBundle.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        volatile bool _done;
        byte[] _bytes;
        string _error;
        AssetBundle _bundle;
        AudioClip _clip;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url);
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                Task.Run(() => Request(url));
            else Finish(null, "Malformed URL: " + url);
        }

        void ReadFile(string url)
        {
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            while (path.StartsWith("//")) path = path.Substring(1);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1); // file:///C:/...
            try { Finish(File.ReadAllBytes(path), null); }
            catch (Exception) { Finish(null, "Couldn't open file " + path); }
        }

        async Task Request(string url)
        {
            try
            {
                HttpResponseMessage response = await http.GetAsync(url);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
            }
            catch (Exception e) { Finish(null, e.InnerException?.Message ?? e.Message); }
        }

        void Finish(byte[] bytes, string error)
        {
            _bytes = bytes;
            _error = error;
            _done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        /// <summary>Null while running and on success; the failure's message otherwise.</summary>
        public string error { get { return _done ? _error : null; } }

        /// <summary>The downloaded file as a bundle of one blank UIAtlas object named after the file; null until done or on failure.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!_done || _bytes == null) return null;
                return _bundle ?? (_bundle = new AssetBundle(Path.GetFileNameWithoutExtension(FileName())));
            }
        }

        /// <summary>A clip named after the URL's file, ready to play once the download is done.</summary>
        public AudioClip audioClip { get { return GetAudioClip(false); } }
        public AudioClip GetAudioClip(bool threeD)
        {
            return _clip ?? (_clip = new AudioClip { name = Path.GetFileNameWithoutExtension(FileName()), source = this });
        }

        string FileName()
        {
            string path = url.Split('?')[0];
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        public void Dispose() { }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
    }

    /// <summary>Stands for one blank UIAtlas object (a GameObject asset with a UIAtlas) named after the bundle file.</summary>
    public class AssetBundle : Object
    {
        readonly GameObject _atlas;

        internal AssetBundle(string name)
        {
            this.name = name;
            _atlas = new GameObject(name) { isAsset = true };
            _atlas.AddComponent<UIAtlas>();
        }

        public Object Load(string name) { return name == _atlas.name ? _atlas : null; }
        public Object[] LoadAll() { return new Object[] { _atlas }; }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) Object.DestroyImmediate(_atlas);
            destroyed = true;
        }
    }
}
