/*
 * Names each server CGI together with the preference keys it sends, and builds its address from
 * the site domain in VLSiteData. Params reads each key's value from PlayerPrefs every time it is
 * called, so values saved after construction are still sent. UrlWithParams appends those values as
 * an escaped query string.
 */
using System;
using System.Collections.Generic;
using System.Text;

/**
 * 
 * CGI
 * 
 */
public class VLCgi : IVLCgi
{
	//アルバム(WebView)
	public static readonly VLCgi ViewAlbum = new VLCgi("appli_view_album", VLCgiParams.dlap_uid, VLCgiParams.gstory_type_id);
	//チャプター(WebView)
	public static readonly VLCgi ViewChapter = new VLCgi("appli_view_chapter", VLCgiParams.dlap_uid, VLCgiParams.gstory_type_id);
	//エクストラストーリー取得
	public static readonly VLCgi GetExtraStory = new VLCgi("appli_get_extra_story", VLCgiParams.dlap_uid);

	private string _Name;
	private VLCgiParams[] _Keys;

	private VLCgi(string name, params VLCgiParams[] keys)
	{
		_Name = name;
		_Keys = keys;
	}

	public string Name
	{
		get { return _Name; }
	}

	public string Url
	{
		// With a Domain ending in "/", GetExtraStory gives Domain +
		// "cgi-bin/appli/appli_get_extra_story.cgi".
		get { return VLSiteData.Site.Domain + "cgi-bin/appli/" + _Name + ".cgi"; }
	}

	//パラメータをクエリ文字列で付けたURL
	public string UrlWithParams
	{
		get {
			StringBuilder sb = new StringBuilder(Url);
			string separator = "?";
			foreach (KeyValuePair<VLCgiParams, Object> param in Params) {
				// Values are turned into text and percent-escaped in _Keys order, so ViewAlbum
				// gives Url?dlap_uid=X&gstory_type_id=Y.
				sb.Append(separator).Append(param.Key.ToString()).Append("=").Append(Uri.EscapeDataString(Convert.ToString(param.Value)));
				separator = "&";
			}
			return sb.ToString();
		}
	}

	//その時点のPrefsの値
	public Dictionary<VLCgiParams, Object> Params
	{
		get {
			Dictionary<VLCgiParams, Object> dic = new Dictionary<VLCgiParams, Object>();
			foreach (VLCgiParams key in _Keys) {
				// Add throws if a key repeats in _Keys.
				dic.Add(key, GetPrefsValue(key));
			}
			return dic;
		}
	}

	private static Object GetPrefsValue(VLCgiParams key)
	{
		switch (key) {
		case VLCgiParams.dlap_uid:
			return VLUserPrefs.DlapUid;
		case VLCgiParams.gstory_type_id:
			return VLScriptPrefs.GStoryTypeId;
		default:
			// A key with no PlayerPrefs source gives null, which Convert.ToString turns into an
			// empty query value.
			return null;
		}
	}
}
