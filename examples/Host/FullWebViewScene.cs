// The FullWebView scene (full-screen web view) as the Unity scene holds it for FullWebViewController.
using System.Collections.Generic;
using UnityEngine;

public static class FullWebViewScene
{
	/// <summary>The controller, the panel its loading animation goes under and the web view object, woken together.</summary>
	public static void Build()
	{
		ExtraSelectScene.Prefab("LoadingAnimation").AddComponent<UISprite>();
		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		ExtraSelectScene.Child(root, "Camera").AddComponent<Camera>();
		ExtraSelectScene.Child(root, "FullWebViewPanel").AddComponent<UIPanel>();
		ExtraSelectScene.Child(root, "WebViewTypeFull").AddComponent<VLWebViewController>();
		ExtraSelectScene.Child(root, "FullWebViewController").AddComponent<FullWebViewController>();
		root.SetActive(true);
	}

	/// <summary>The loading animation and the URL left in the prefs (the web view is in the common part).</summary>
	public static IEnumerable<string> Describe()
	{
		yield return "loading: " + (ExtraSelectScene.Find("LoadingTypeFull") == null ? "none" : "under " + ExtraSelectScene.Find("LoadingTypeFull").transform.parent.name);
		yield return "prefs full_view_url: \"" + VLWebViewPrefs.FullWebViewUrl + "\"";
	}
}
