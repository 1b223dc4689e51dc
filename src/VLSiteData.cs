/*
 * Loads the site settings once from the SiteData text resource and shares them through Site; VLCgi
 * and VLDirectory build their URLs from its Domain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * 
 * サイト設定(Resources/SiteData)
 * 
 */
public class VLSiteData
{
	private static VLSiteData _Site;

	private string _Domain;
	private string _AssetExtension;
	private int _ReviewCount;
	private string _StoreURL;

	//初回に読み込む
	public static VLSiteData Site
	{
		get {
			// The first access loads and parses the JSON and later ones reuse it; a missing
			// resource leaves asset null, which throws here.
			if (_Site == null) {
				TextAsset asset = Resources.Load("SiteData") as TextAsset;
				_Site = new VLSiteData(Util.MiniJson.Deserialize(asset.text) as Dictionary<string, object>);
			}
			return _Site;
		}
	}

	private VLSiteData(Dictionary<string, object> dic)
	{
		// Each key must exist or the constructor throws KeyNotFoundException; Convert.ToInt32
		// accepts review_count as a number or as numeric text.
		_Domain = (string)dic["domain"];
		_AssetExtension = (string)dic["asset_extension"];
		_ReviewCount = Convert.ToInt32(dic["review_count"]);
		_StoreURL = (string)dic["store_url"];
	}

	//サーバのURL("/"で終わる)
	public string Domain { get { return _Domain; } }
	//アセットバンドルの拡張子
	public string AssetExtension { get { return _AssetExtension; } }
	//レビューを促す回数
	public int ReviewCount { get { return _ReviewCount; } }
	//ストアのURL
	public string StoreURL { get { return _StoreURL; } }
}
