/*
 * Reads JSON values by CGI parameter name, and turns a missing key, a null value or a null
 * dictionary into a null result.
 */
using System.Collections.Generic;

/**
 * 
 * JSONの辞書をCgiパラメータ名で引く
 * 
 */
public class VLJsonDictionary
{
    private Dictionary<string, object> _Dic;

    public VLJsonDictionary(Dictionary<string, object> dic)
    {
        _Dic = dic ?? new Dictionary<string, object>();
    }

    //値を文字列で取得、無ければnull
    public string getString(VLCgiParams key)
    {
        object value;
        if (!_Dic.TryGetValue(key.ToString(), out value) || value == null) {
            return null;
        }
        // Non-strings come back as their ToString text, so a numeric 5 reads as "5".
        return value.ToString();
    }
}
