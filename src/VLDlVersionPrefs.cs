/*
 * Stores each download's version in PlayerPrefs under a key built from its file name.
 */
using UnityEngine;

/**
 * 
 * ダウンロードファイルのバージョン(PlayerPrefs)
 * 
 */
public class VLDlVersionPrefs
{
	//ファイルごとのバージョンを保存(0で再ダウンロード)
	public static void SetVersion(string fileName, int version)
	{
		PlayerPrefs.SetInt("dl_version_" + fileName, version);
	}
}
