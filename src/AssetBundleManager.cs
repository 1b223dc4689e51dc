/*
 * Loads asset bundles by URL into a cache keyed by the URL's file name, and hands out assets from
 * them by bundle key and asset name. Load(self, package) builds a local file URL next to the given
 * path and passes it to Load(url). Load(url) blocks in Request until the download ends. Get reads
 * only from the cache, so it returns null until a matching Load has succeeded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

class AssetBundleManager
{
    private Dictionary<string, AssetBundle> _Assets = new Dictionary<string, AssetBundle>();
    private AssetBundleManager() { }
    private static AssetBundleManager _Instance = null;
    public static AssetBundleManager Singleton()
    {
        if (_Instance == null)
        {
            _Instance = new AssetBundleManager();
        }
        return _Instance;
    }
    public void Load(string self, string package)
    {
        string self_dir = Path.GetDirectoryName(self);
        Melvemex.Log.Singleton().Info = "AssetBundleManager.Load(): Self=" + self_dir;
        string local_path = Path.Combine(self_dir, package);
        Load("file:///" + local_path);
    }
    public string Load(string url)
    {
        string package = Path.GetFileName(url);
        Request(new RequestItem
        {
            Package = package,
            Url = url,
        });
        return package;
    }
    public UnityEngine.Object Get(string package, string name)
    {
        if (!_Assets.ContainsKey(package)) { return null; }
        AssetBundle bundle = _Assets[package];
        return bundle.Load(name);
    }
    private void Request(object parameters)
    {
        try
        {
            RequestItem item = parameters as RequestItem;
            if (item == null) { return; }

            WWW www = new WWW(Uri.EscapeUriString(item.Url));
            // Busy-waits on the calling thread until the download ends, so Load returns only once
            // the bundle is cached or has failed.
            while (!www.isDone) { System.Threading.Thread.Sleep(1); }
            if (www.assetBundle == null) { return; }

            // A second load under the same key keeps the first bundle.
            if (!_Assets.ContainsKey(item.Package))
            {
                _Assets.Add(item.Package, www.assetBundle);
            }
            Melvemex.Log.Singleton().Info = "AssetBundleManger.Request(): package=" + item.Package;
        }
        catch (Exception e)
        {
            Melvemex.Log.Singleton().Error = "AssetBundleManger.Request(): " + e.Message;
        }
    }
    private class RequestItem
    {
        public string Package;
        public string Url;
    }
}
