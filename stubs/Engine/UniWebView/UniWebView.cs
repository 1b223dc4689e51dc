// Stand-in for the UniWebView plug-in: a device web view that records what it is asked, and the plug-in demo's UniWebDemo.
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    /// <summary>The URL that Load() opens.</summary>
    public string url;
    /// <summary>The page the web view shows (set by Load).</summary>
    public string LoadedUrl;
    /// <summary>Whether the web view is on screen.</summary>
    public bool IsShown;

    public void Load()
    {
        LoadedUrl = url;
    }
    public void Show() { IsShown = true; }
    public void Hide() { IsShown = false; }
}

/// <summary>The demo scene's script: records each alert it is asked to show.</summary>
public class UniWebDemo : MonoBehaviour
{
    public readonly List<KeyValuePair<float, bool>> Alerts = new List<KeyValuePair<float, bool>>();

    public void ShowAlertInWebview(float time, bool first) { Alerts.Add(new KeyValuePair<float, bool>(time, first)); }
}
