/*
 * Sends fixed event tags to a native Android remarketing class, with one static Java call per
 * report.
 */
using UnityEngine;

/**
 * 
 * ネイティブプラグイン(リマーケティングタグ)
 * 
 */
public class VLRemarketingPlugin
{
	private const string REMARKETING_CLASS = "com.example.plugin.Remarketing";

	//プロローグを読み終えた
	public static void ReportReadPrologue()
	{
		SendTag("read_prologue");
	}

	//自由プレイを読み終えた
	public static void ReportReadFree()
	{
		SendTag("read_free");
	}

	private static void SendTag(string tag)
	{
		// Each tag gets a new Java class handle, which using releases after the call.
		using (AndroidJavaClass remarketing = new AndroidJavaClass(REMARKETING_CLASS)) {
			remarketing.CallStatic("sendTag", tag);
		}
	}
}
