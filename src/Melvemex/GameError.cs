/*
 * Keeps a fixed table of error templates, each with a code and Japanese, English and system
 * messages, built once in a lazily created singleton. Get looks up a code and returns a shallow
 * clone, so callers can attach OnRetry or OnFinish handlers and set Argument without touching the
 * shared template. Handlers fire once through InvokeRetry or InvokeFinish, which clear them
 * afterwards. SafeConvert rewrites a string so that spaces, '=' and delimiter characters reserved
 * by SF_Parser no longer appear in it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Melvemex
{
    /// <summary>
    /// ゲームのエラー情報クラスです。
    /// </summary>
    public class GameError
    {
        /// <summary>
        /// 継続不能な不明なエラーです。
        /// </summary>
        public const int UNKNOWN = 4000;
        /// <summary>
        /// ユーザ再生チェック失敗を通知します。通信リトライします。
        /// </summary>
        public const int USER_PLAY_CHECK = 4001;
        /// <summary>
        /// ストリー情報受け取りの失敗を通知します。通信リトライします。
        /// </summary>
        public const int DOWNLOAD_STORY = 4002;
        /// <summary>
        /// 設定情報が無くなっています。
        /// </summary>
        public const int CONFIG_CLEAR = 4003;
        /// <summary>
        /// デバイスに書き込めないのを通達します。
        /// </summary>
        public const int CAN_NOT_WRITE = 4004;
        /// <summary>
        /// レッスンドリルの次がありません。
        /// </summary>
        public const int NEXT_SCENARIO = 4100;

        /// <summary>
        /// Both handler types receive the Item they were registered on.
        /// </summary>
        public delegate void FinishHandler(Item error);
        public delegate void RetryHandler(Item error);
        /// <summary>
        /// エラーの発生を通知するハンドラです。
        /// </summary>
        /// <param name="sender">オブジェクトを指定してください。</param>
        /// <param name="error">エラーの情報</param>
        public delegate void ReceiveErrorHandler(object sender, Item error);

        /// <summary>
        /// エラーの詳細情報のクラスです。
        /// </summary>
        public class Item
        {
            /// <summary>
            /// 日本語のメッセージです。
            /// </summary>
            public string ForJapanese;
            /// <summary>
            /// 英語のメッセージです。
            /// </summary>
            public string ForEnglish;
            /// <summary>
            /// システムメッセージです。
            /// </summary>
            public string ForSystem;
            /// <summary>
            /// エラーコードです。
            /// </summary>
            public int Code = -1;
            /// <summary>
            /// エラーにおける引数です。
            /// </summary>
            public Object Argument;
            /// <summary>
            /// デフォルトコンストラクタです。
            /// </summary>
            public Item() { }
            /// <summary>
            /// コンストラクタです。
            /// </summary>
            /// <param name="code">エラーコード</param>
            /// <param name="forJapanese">日本語メッセージ</param>
            /// <param name="forEnglish">英語メッセージ</param>
            /// <param name="forSystem">システムメッセージ</param>
            public Item(int code, string forJapanese, string forEnglish, string forSystem)
            {
                this.Code = code;
                this.ForJapanese = forJapanese;
                this.ForEnglish = forEnglish;
                this.ForSystem = forSystem;
            }
            /// <summary>
            /// コンストラクタです。
            /// </summary>
            /// <param name="code">エラーコード</param>
            /// <param name="forUserAndSystem">ユーザとシステム用メッセージ</param>
            public Item(int code, string forUserAndSystem)
                : this(code, forUserAndSystem, forUserAndSystem, forUserAndSystem) { }

            /// <summary>
            /// リトライを受け付けるハンドラです。
            /// </summary>
            public event RetryHandler OnRetry;
            /// <summary>
            /// 中断を受け付けるハンドラです。
            /// </summary>
            public event FinishHandler OnFinish;

            /// <summary>
            /// クローンを作ります。
            /// </summary>
            /// <returns>クローン</returns>
            public Item Clone() { return (Item)this.MemberwiseClone(); }

            /// <summary>
            /// 中断操作が有効でしょうか？
            /// </summary>
            /// <returns>有効でしょうか？</returns>
            public bool IsEnableFinish() { return (OnFinish != null); }
            /// <summary>
            /// リトライ操作が有効でしょうか？
            /// </summary>
            /// <returns>有効でしょうか？</returns>
            public bool IsEnableRetry() { return (OnRetry != null); }
            /// <summary>
            /// リトライ操作を直接実行させます。
            /// </summary>
            public void InvokeRetry()
            {
                // The handler list is cleared after running, so each retry is offered once and
                // IsEnableRetry then returns false; handlers added during the call are cleared as
                // well.
                if (OnRetry != null) OnRetry(this);
                OnRetry = null;
            }
            /// <summary>
            /// 中断操作を直接実行させます。
            /// </summary>
            public void InvokeFinish()
            {
                // Cleared after running, like InvokeRetry, so IsEnableFinish returns false
                // afterwards.
                if (OnFinish != null) OnFinish(this);
                OnFinish = null;
            }
        }

        /// <summary>
        /// 内部に保持しているエラーのリストです。
        /// </summary>
        private List<Item> _Errors = new List<Item>();
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        private GameError()
        {
            // The UNKNOWN template uses one English text for all three messages.
            _Errors.Add(new Item(UNKNOWN, "Unknown error"));
            _Errors.Add(new Item(USER_PLAY_CHECK,
                "通信エラーです。再度接続します。",
                "Failed to read data. Trying to reconnect.",
                "CanNotCheckUserPlay"));
            _Errors.Add(new Item(DOWNLOAD_STORY,
                "通信エラーです。再度接続します。",
                "Failed to read data. Trying to reconnect.",
                "CanNotDownloadStory"));
            _Errors.Add(new Item(CONFIG_CLEAR,
                "タイトルへ戻ります",
                "Return to the main menu.",
                "InvalidConfig"));
            _Errors.Add(new Item(CAN_NOT_WRITE,
                "端末の空き容量が足りません。不要なデータを削除し、端末の空き領域を増やしてください。",
                "There isn’t enough free space on your device. Please delete unnecessary data.",
                "NotEnoughStorage"));
            _Errors.Add(new Item(NEXT_SCENARIO,
                "取得できないシナリオです",
                "This story is not currently available.",
                "InvalidScenario"));
        }
        /// <summary>
        /// デフォルトインスタンスの参照です。
        /// </summary>
        private static GameError _Instance;
        /// <summary>
        /// 指定されたコードからエラー情報を取得します。
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <returns>クローンされたエラー情報</returns>
        public static Item Get(int code)
        {
            // Built on first use; later calls reuse the same table.
            if (_Instance == null) _Instance = new GameError();
            foreach (Item item in _Instance._Errors) {
                // A linear search that returns a clone of the first match; the codes in the table
                // are all distinct.
                if (item.Code == code) return item.Clone();
            }
            // An unknown code returns a blank Item with Code -1 and null messages, not the UNKNOWN
            // template.
            return new Item();
        }
        /// <summary>
        /// SF_Parserの予約文字を置き換えます。
        /// </summary>
        /// <param name="str">対象文字列</param>
        /// <returns>置き換わった文字列</returns>
        public static string SafeConvert(string str)
        {
            // Example: "a = 1, b=2" loses its spaces to become "a=1,b=2", then '=' becomes ':' and
            // ',' becomes '&', giving "a:1&b:2". Only the space character is removed; tabs and
            // carriage returns stay.
            Regex regWhitespace = new Regex("[ ]+");
            Regex regEqual = new Regex("[=]");
            Regex regDelimitor = new Regex("[,;\n]");
            str = regWhitespace.Replace(str, string.Empty);
            str = regEqual.Replace(str, ":");
            // Newlines, commas and semicolons all map to the same '&'.
            str = regDelimitor.Replace(str, "&");
            return str;
        }
    }
}
