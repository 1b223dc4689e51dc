/*
 * Keeps the pending purchase in PlayerPrefs so VLPlugin.Purchase can read it; each value reads as
 * an empty string until it is set.
 */
using UnityEngine;

/**
 * 
 * 課金情報(PlayerPrefs)
 * 
 */
public class VLPurchasePrefs
{
	//品番
	public static string ProductNumber
	{
		get { return PlayerPrefs.GetString("product_number", string.Empty); }
		set { PlayerPrefs.SetString("product_number", value); }
	}

	//アイテムId
	public static string ItemId
	{
		get { return PlayerPrefs.GetString("item_id", string.Empty); }
		set { PlayerPrefs.SetString("item_id", value); }
	}

	//課金結果を返すオブジェクト名
	public static string ReturnObjectName
	{
		get { return PlayerPrefs.GetString("purchase_return_object_name", string.Empty); }
		set { PlayerPrefs.SetString("purchase_return_object_name", value); }
	}

	//課金結果を返すメソッド名
	public static string ReturnMethodName
	{
		get { return PlayerPrefs.GetString("purchase_return_method_name", string.Empty); }
		set { PlayerPrefs.SetString("purchase_return_method_name", value); }
	}
}
