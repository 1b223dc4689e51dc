/*
 * Shows a full-screen web view for the URL held in VLWebViewPrefs.FullWebViewUrl. OnAwake leaves
 * for the Attention scene when the URL is empty; otherwise it parents a loading animation under
 * the panel and finds the web view object. OnStart then sends the create, URL and visibility
 * messages to that object and clears the stored URL, so each URL is used once.
 */
using UnityEngine;

public class FullWebViewController : AbstractVLSceneController
{
    private const string WebViewTypeFullName = "WebViewTypeFull";
    private const string FullWebViewPanelName = "FullWebViewPanel";
    private const string LoadingPrefabPath = "Prefabs/LoadingAnimation";
    private const string LoadingTypeFullName = "LoadingTypeFull";
    private GameObject webViewTypeFull;
    private GameObject fullWebViewPanel;
    private GameObject LoadingFullWebView;
    protected override void OnAwake ()
    {
        if (VLWebViewPrefs.FullWebViewUrl.Equals(string.Empty)) {
            VLLogUtil.Log("NotInsertFullWebViewUrlError: Please Insert FullWebView URL for " +
                "VLWebViewPref.FullWebViewUrl before Trans this Scene.");
            // No web view is set up for the scene that is left.
            this.MoveScene(VLScene.Attention);
            return;
        }
        fullWebViewPanel = GameObject.Find(FullWebViewPanelName);
        LoadingFullWebView = (GameObject)GameObject.Instantiate(
            Resources.Load(LoadingPrefabPath));
        LoadingFullWebView.name = LoadingTypeFullName;
		LoadingFullWebView.transform.parent = fullWebViewPanel.transform;
		LoadingFullWebView.transform.localPosition = new Vector3(320, -180, 0);
		LoadingFullWebView.transform.localScale = Vector3.one;
		webViewTypeFull = GameObject.Find(WebViewTypeFullName);
    }
    protected override void OnStart ()
    {
        // This stays null when OnAwake leaves early for an empty URL.
        if (webViewTypeFull == null) {
            return;
        }
        webViewTypeFull.SendMessage ("SendCreateWebView");
        webViewTypeFull.SendMessage ("SendSetWebViewUrl", VLWebViewPrefs.FullWebViewUrl);
        webViewTypeFull.SendMessage ("SendSetWebViewVisible", true);
        // After this is cleared, entering the scene again without a new URL sends the user to
        // Attention.
        VLWebViewPrefs.FullWebViewUrl = string.Empty;
    }
    protected override void OnUpdate ()
    {
        
    }
}
