/*
 * Opens a dialog by loading its scene additively over the current one, after saving in PlayerPrefs
 * where the answer must be sent back. The keys carry the scene name as a prefix, so each dialog
 * keeps its own return target. IsOK and IsNG test the answer string that comes back.
 */
using UnityEngine;

/**
 * 
 * ダイアログ(シーンを追加で読み込む)
 * 
 */
public class VLDialog : IVLDialog
{
	//レビューのお願い
	public static readonly VLDialog StoreReview = new VLDialog("StoreReviewDialog");
	//課金の確認
	public static readonly VLDialog Purchase = new VLDialog("PurchaseDialog");

	//ダイアログの答え
	private const string ANSWER_OK = "OK";
	private const string ANSWER_NG = "NG";

	private string _Name;

	private VLDialog(string name)
	{
		_Name = name;
	}

	public static bool IsOK(string answer)
	{
		return answer == ANSWER_OK;
	}

	public static bool IsNG(string answer)
	{
		return answer == ANSWER_NG;
	}

	public void Show()
	{
		// Saves empty names, which also clears any target left by an earlier Show of the same
		// dialog.
		Show(string.Empty, string.Empty);
	}

	// 閉じたらダイアログのシーンがobjectNameへSendMessage(methodName, "OK"か"NG")する
	public void Show(string objectName, string methodName)
	{
		PlayerPrefs.SetString(_Name + "_return_object_name", objectName);
		PlayerPrefs.SetString(_Name + "_return_method_name", methodName);
		Application.LoadLevelAdditive(_Name);
	}
}
