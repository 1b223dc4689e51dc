/*
 * Keeps the current scenario's state in PlayerPrefs as static properties, so values survive scene
 * loads and restarts and any screen can read them. Text values default to an empty string, except
 * GStoryTypeId, which defaults to "0". Flags are stored as the ints 1 or 0 and read back as bools,
 * so only a stored 1 reads true.
 */
using UnityEngine;

/**
 * 
 * シナリオ情報(PlayerPrefs)
 * 
 */
public class VLScriptPrefs
{
	//自由プレイ区分(数値の文字列)
	public static string GStoryTypeId
	{
		// VLCgi sends this value as gstory_type_id, so a CGI call made before any type is set
		// receives "0".
		get { return PlayerPrefs.GetString("gstory_type_id", "0"); }
		set { PlayerPrefs.SetString("gstory_type_id", value); }
	}

	//シナリオId
	public static string ScenarioId
	{
		get { return PlayerPrefs.GetString("scenario_id", string.Empty); }
		set { PlayerPrefs.SetString("scenario_id", value); }
	}

	//点数
	public static string Score
	{
		// Scores are kept as strings, so callers must parse them; an unset score reads as ""
		// rather than "0".
		get { return PlayerPrefs.GetString("score", string.Empty); }
		set { PlayerPrefs.SetString("score", value); }
	}

	//分岐点数
	public static string BranchScore
	{
		get { return PlayerPrefs.GetString("branch_score", string.Empty); }
		set { PlayerPrefs.SetString("branch_score", value); }
	}

	//他画面から戻る先
	public static string ReturnViewName
	{
		get { return PlayerPrefs.GetString("return_view_name", string.Empty); }
		set { PlayerPrefs.SetString("return_view_name", value); }
	}

	//OPムービーファイル名
	public static string MovieFileName
	{
		get { return PlayerPrefs.GetString("movie_file_name", string.Empty); }
		set { PlayerPrefs.SetString("movie_file_name", value); }
	}

	//シークレットアラートを出す自由プレイ区分
	public static string SecretAlertGStoryTypeId
	{
		get { return PlayerPrefs.GetString("secret_alert_gstory_type_id", string.Empty); }
		set { PlayerPrefs.SetString("secret_alert_gstory_type_id", value); }
	}

	//エンディングTipsを出す自由プレイ区分
	public static string EndTipsGStoryTypeId
	{
		get { return PlayerPrefs.GetString("end_tips_gstory_type_id", string.Empty); }
		set { PlayerPrefs.SetString("end_tips_gstory_type_id", value); }
	}

	//バナー公開状態
	public static bool IsBannerRelease
	{
		get { return PlayerPrefs.GetInt("banner_release_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("banner_release_flag", value ? 1 : 0); }
	}

	//エンディング到達
	public static bool IsOneEndClear
	{
		get { return PlayerPrefs.GetInt("one_end_clear_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("one_end_clear_flag", value ? 1 : 0); }
	}

	//エンディングTips表示
	public static bool IsEndTipsDisplay
	{
		get { return PlayerPrefs.GetInt("end_tips_display_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("end_tips_display_flag", value ? 1 : 0); }
	}

	//クリア
	public static bool IsClear
	{
		get { return PlayerPrefs.GetInt("clear_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("clear_flag", value ? 1 : 0); }
	}

	//次のシナリオが自由プレイ
	public static bool IsNextFreePlay
	{
		get { return PlayerPrefs.GetInt("next_free_play_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("next_free_play_flag", value ? 1 : 0); }
	}

	//自由プレイ終了
	public static bool IsFreePlayEnd
	{
		get { return PlayerPrefs.GetInt("free_play_end_flag", 0) == 1; }
		set { PlayerPrefs.SetInt("free_play_end_flag", value ? 1 : 0); }
	}
}
