/*
 * Drives one UniWebView on this object through messages; SendCreateWebView must arrive first,
 * because the URL and visibility messages use _WebView directly.
 */
using UnityEngine;

/**
 * 
 * WebView(WebViewTypeFull / WebViewTypeDefault のオブジェクトに付ける)
 * SendMessageで操作する
 * 
 */
public class VLWebViewController : MonoBehaviour
{
	private UniWebView _WebView;

	//WebViewを作る(既にあればそのまま)
	private void SendCreateWebView()
	{
		if (_WebView == null) {
			_WebView = gameObject.AddComponent<UniWebView>();
		}
	}

	//URLを読み込む
	private void SendSetWebViewUrl(string url)
	{
		_WebView.url = url;
		_WebView.Load();
	}

	//表示/非表示
	private void SendSetWebViewVisible(bool visible)
	{
		if (visible) {
			_WebView.Show();
		} else {
			_WebView.Hide();
		}
	}
}
