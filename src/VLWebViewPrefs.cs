/*
 * Passes the URL for the full-screen web view between screens through PlayerPrefs.
 */
using UnityEngine;

/**
 * 
 * WebView情報(PlayerPrefs)
 * 
 */
public class VLWebViewPrefs
{
	//全画面WebViewで開くURL(未設定は空文字)
	public static string FullWebViewUrl
	{
		get { return PlayerPrefs.GetString("full_view_url", string.Empty); }
		set { PlayerPrefs.SetString("full_view_url", value); }
	}
}
