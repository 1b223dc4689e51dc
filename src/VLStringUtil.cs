/**
 * 
 * 文字列ユーティリティ
 * 
 */
public class VLStringUtil
{
    //"1"か"true"ならtrue
    public static bool ToBool(string str)
    {
        if (string.IsNullOrEmpty(str)) {
            return false;
        }
        // Among digits only "1" counts; "TRUE" and "True" also pass, but "yes" and "0" give false.
        return str == "1" || str.ToLower() == "true";
    }
}
