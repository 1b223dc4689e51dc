/*
 * Joins values of any type into one Unity log line for debugging.
 */
using UnityEngine;

/**
 * 
 * ログ出力
 * 
 */
public class VLLogUtil
{
    //引数を空白区切りでつないで出力する
    public static void Log(params object[] args)
    {
        Debug.Log(string.Join(" ", args));
    }
}
