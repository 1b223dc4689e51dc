/*
 * Keeps the extra selection screen's state in PlayerPrefs, so it survives leaving the screen and
 * restarting.
 */
using UnityEngine;

/**
 * 
 * エクストラ選択画面の状態(PlayerPrefs)
 * 
 */
public class VLExtraSelectPrefs
{
	//自由に読んで戻ってきたか("1"/"0")
	public static string FreeReadFlag
	{
		get { return PlayerPrefs.GetString("extra_free_read_flag", "0"); }
		set { PlayerPrefs.SetString("extra_free_read_flag", value); }
	}

	//選択していたストーリー番号
	public static int SelectStory
	{
		// Before anything is saved this reads 0, so a first visit starts at story 0 of tab 0.
		get { return PlayerPrefs.GetInt("extra_select_story", 0); }
		set { PlayerPrefs.SetInt("extra_select_story", value); }
	}

	//ストーリーを選択したタブ番号
	public static int SelectTab
	{
		get { return PlayerPrefs.GetInt("extra_select_tab", 0); }
		set { PlayerPrefs.SetInt("extra_select_tab", value); }
	}
}
