/*
 * Sends one request to a server CGI and returns the JSON reply as a dictionary. Callers get a
 * fresh instance from Factory, add fields with Set, then call RequestByPost or RequestByGet. Both
 * encode the fields with BuildQuery, as the body of a form POST or as the query string of a GET.
 * Any exception is logged and gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Util;

namespace Cyvanor
{
    /// <summary>
    /// サーバのCGIを呼び出すクラス。
    /// パラメータはフォームの項目として送り(辞書の値はJSON文字列にする、GETはクエリ文字列)、
    /// JSONの応答を辞書にして返す。失敗したらnullを返す。
    /// </summary>
    public class ApiClient
    {
        /// <summary>タイムアウト設定</summary>
        private const int TIMEOUT_MSEC = 15000;

        /// <summary>ログ</summary>
        private Melvemex.Log _Log = Melvemex.Log.Singleton();

        /// <summary>送信するパラメータ</summary>
        private Dictionary<string, object> _Params = new Dictionary<string, object>();

        private ApiClient() { }

        /// <summary>
        /// ファクトリメソッド。リクエストごとに新しいインスタンスを返す。
        /// </summary>
        public static ApiClient Factory()
        {
            return new ApiClient();
        }

        /// <summary>
        /// パラメータを設定する。
        /// </summary>
        public void Set(string key, object value)
        {
            _Params[key] = value;
        }

        /// <summary>
        /// POSTでリクエストする。
        /// </summary>
        public Dictionary<string, object> RequestByPost(string url)
        {
            return Request(url, "POST");
        }

        /// <summary>
        /// GETでリクエストする。
        /// </summary>
        public Dictionary<string, object> RequestByGet(string url)
        {
            // The query follows a ?: url a with field k set to 1 gives a?k=1, and with no fields
            // the url ends in a bare ?.
            return Request(url + "?" + BuildQuery(), "GET");
        }

        private string BuildQuery()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in _Params)
            {
                object v = item.Value;
                // Strings go as they are, null as an empty value and anything else as its JSON
                // text, so a dictionary arrives as one JSON-encoded field.
                string s = (v is string || v == null) ? (string)v : MiniJson.Serialize(v);
                if (sb.Length > 0) sb.Append('&');
                // Keys and values are percent-escaped, and fields are joined by &.
                sb.Append(Uri.EscapeDataString(item.Key)).Append('=').Append(Uri.EscapeDataString(s ?? ""));
            }
            return sb.ToString();
        }

        private Dictionary<string, object> Request(string url, string method)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                // Milliseconds, applied to getting both the request stream and the response.
                req.Timeout = TIMEOUT_MSEC;
                req.Method = method;
                if (method == "POST")
                {
                    byte[] body = Encoding.UTF8.GetBytes(BuildQuery());
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = body.Length;
                    using (Stream s = req.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }
                using (WebResponse res = req.GetResponse())
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    // A reply that is not a JSON object becomes null through the as cast.
                    return MiniJson.Deserialize(reader.ReadToEnd()) as Dictionary<string, object>;
                }
            }
            catch (Exception e)
            {
                // Network errors, HTTP error statuses and parse failures all end here.
                _Log.Error = "ApiClient.Request()[error]: url=" + url + " err=" + e.Message;
                return null;
            }
        }
    }
}
