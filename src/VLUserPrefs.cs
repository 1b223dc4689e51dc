/*
 * Keeps the user's identity and settings in PlayerPrefs, and most values default to empty or 0.
 * VLCgi sends DlapUid as dlap_uid with every call that needs it.
 */
using UnityEngine;

/**
 * 
 * ユーザ情報(PlayerPrefs)
 * 
 */
public class VLUserPrefs
{
	//DLAP_UID
	public static string DlapUid
	{
		get { return PlayerPrefs.GetString("dlap_uid", string.Empty); }
		set { PlayerPrefs.SetString("dlap_uid", value); }
	}

	//名
	public static string FirstName
	{
		get { return PlayerPrefs.GetString("first_name", string.Empty); }
		set { PlayerPrefs.SetString("first_name", value); }
	}

	//姓
	public static string LastName
	{
		get { return PlayerPrefs.GetString("last_name", string.Empty); }
		set { PlayerPrefs.SetString("last_name", value); }
	}

	//BGM ON/OFF(初期値ON)
	public static bool IsBgmFlag
	{
		// Unlike the other flags this defaults to on, so a fresh install plays BGM until it is
		// turned off; only a stored 1 reads true.
		get { return PlayerPrefs.GetInt("bgm_flag", 1) == 1; }
		set { PlayerPrefs.SetInt("bgm_flag", value ? 1 : 0); }
	}

	//ホームでTipsを出すか
	public static int HomeTipsFlag
	{
		get { return PlayerPrefs.GetInt("home_tips_flag", 0); }
		set { PlayerPrefs.SetInt("home_tips_flag", value); }
	}

	//初期化エラー(ダウンロードし直し)
	public static int InitErrorFlag
	{
		get { return PlayerPrefs.GetInt("init_error_flag", 0); }
		set { PlayerPrefs.SetInt("init_error_flag", value); }
	}

	//メール登録をスキップするか("1"/"0")
	public static string MailRegSkipFlag
	{
		get { return PlayerPrefs.GetString("mail_reg_skip_flag", "0"); }
		set { PlayerPrefs.SetString("mail_reg_skip_flag", value); }
	}

	//レビューを促した回数
	public static int ReviewCount
	{
		// Separate from VLSiteData.ReviewCount, which gives the count configured for the site.
		get { return PlayerPrefs.GetInt("review_count", 0); }
		set { PlayerPrefs.SetInt("review_count", value); }
	}
}
