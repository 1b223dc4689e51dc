/*
 * Calls the static Java purchase method through AndroidJavaClass; the four VLPurchasePrefs values
 * are read at call time, so they must be saved before Purchase.
 */
using UnityEngine;

/**
 * 
 * ネイティブプラグイン(課金)
 * 
 */
public class VLPlugin
{
	private const string BILLING_CLASS = "com.example.plugin.Billing";

	//VLPurchasePrefsの品番を購入、結果はReturnObjectName/ReturnMethodNameへ返る
	public static void Purchase()
	{
		using (AndroidJavaClass billing = new AndroidJavaClass(BILLING_CLASS)) {
			billing.CallStatic("purchase", VLPurchasePrefs.ProductNumber, VLPurchasePrefs.ItemId,
				VLPurchasePrefs.ReturnObjectName, VLPurchasePrefs.ReturnMethodName);
		}
	}
}
