/*
 * Holds a loaded story in memory: sheets keyed by number, binary resources keyed by file name, and
 * the speaker names that Player substitutes into text. VStory4.ToHash and Parse turn the title and
 * sheets into the dictionary form that MiniJson reads and writes, and back. They delegate each
 * sheet to Sheet.ToHash and Sheet.Parse, which in turn delegate to Unit. Resource carries one
 * packaged file's bytes, name and extension. GarbageCollectResources keeps only the resources
 * whose names an ArticleImage in some sheet refers to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Util;
using Melvemex;

namespace Cyvanor
{
    /// <summary>
    /// VStory4のメインクラスです。
    /// </summary>
    public class VStory4
    {
        // 　パッケージ解析のためのキーワードを定義します。
        private const string TITLE_KEY = "title";
        private const string SHEETS_KEY = "sheets";

        /// <summary>
        /// ストーリーのタイトルです。
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 未使用保留のIDです。
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// リソースを全て格納するリストです。
        /// </summary>
        public Dictionary<string, Resource> Resources = new Dictionary<string, Resource>();
        /// <summary>
        /// シート配列です。
        /// </summary>
        public Dictionary<int, Sheet> Sheets = new Dictionary<int, Sheet>();
        /// <summary>
        /// スピーカー名マッピング用配列です。
        /// </summary>
        public List<string> SpeakerNames = new List<string>();

        /// <summary>
        /// 空のストーリーを作ります。
        /// </summary>
        public VStory4() { }

        /// <summary>
        /// シートを追加します。
        /// </summary>
        /// <param name="s">シート</param>
        public void AddSheet(Sheet s)
        {
            // Numbers sheets 1, 2, 3… in the order they are added. If the existing keys are not
            // exactly 1..Count, Count + 1 may already be taken and Add throws.
            s.Number = Sheets.Count + 1;
            Sheets.Add(s.Number, s);
        }

        /// <summary>
        /// このストーリーをハッシュに変換します。
        /// </summary>
        /// <returns>ハッシュ</returns>
        public Dictionary<string, object> ToHash()
        {
            try {
                Dictionary<string, object> d = new Dictionary<string, object>();

                // Only the title and sheets are written; Id, Resources and SpeakerNames are not
                // part of the hash.
                d.Add(TITLE_KEY, Title);
                List<Dictionary<string, object>> sheets = new List<Dictionary<string, object>>();
                foreach (Sheet s in Sheets.Values) {
                    Dictionary<string, object> unit = s.ToHash();
                    // A sheet whose ToHash returns null is left out rather than stored as null.
                    if (unit != null) sheets.Add(unit);
                }
                d.Add(SHEETS_KEY, sheets);

                return d;
            }
            catch (Exception ex) {
                Log.Singleton().Error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// ハッシュからストーリーを瓦解します。
        /// </summary>
        /// <param name="d">ハッシュ</param>
        /// <returns>ストーリー</returns>
        public static VStory4 Parse(Dictionary<string, object> d)
        {
            try {
                VStory4 s = new VStory4();
                // Both keys are required; a story with an empty sheets list still parses.
                if (!d.ContainsKey(TITLE_KEY) || !d.ContainsKey(SHEETS_KEY)) return null;
                // A null title value throws here, and the catch turns the whole parse into null.
                s.Title = d[TITLE_KEY].ToString();
                // A sheets value that is not a list leaves the story with no sheets rather than
                // failing.
                List<object> sheets = d[SHEETS_KEY] as List<object>;
                if (sheets != null) {
                    foreach (object o in sheets) {
                        Dictionary<string, object> h = o as Dictionary<string, object>;
                        if (h == null) continue;
                        Sheet sh = Sheet.Parse(h);
                        // Sheets are keyed by the number stored in each hash, not by list
                        // position; a repeated number throws and the whole parse fails.
                        if (sh != null) s.Sheets.Add(sh.Number, sh);
                    }
                }

                return s;
            }
            catch (Exception ex) {
                Log.Singleton().Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 使われていない画像リソースを回収します。
        /// </summary>
        public void GarbageCollectResources()
        {
            // 使われているリソースを検索します。
            List<string> usedRes = new List<string>();
            Dictionary<string, Resource> resultRes = new Dictionary<string, Resource>();
            foreach (Sheet s in Sheets.Values) {
                // Image names are gathered from every level of every sheet, each name once.
                AddImageName(s, usedRes);
            }
            // リソースを現在使われているものだけにします。
            foreach (string name in usedRes)
            {
                Resource resource;
                // Names with no matching resource are skipped, so the new dictionary never holds
                // null entries.
                if (name == null || !Resources.TryGetValue(name, out resource)) continue;
                if (resource == null) continue;
                resultRes.Add(name, resource);
            }
            // The dictionary is replaced as a whole; a resource that no ArticleImage names is
            // dropped, whatever its file type.
            Resources = resultRes;
        }

        /// <summary>
        /// ユニットを検索して、使われている画像名をリストに格納します。
        /// </summary>
        /// <param name="parent">検索するユニットです。</param>
        /// <param name="used">格納先のリストです。</param>
        private void AddImageName(Unit parent, List<string> used)
        {
            foreach (Unit child in parent.Units) {
                ArticleImage image = child as ArticleImage;
                if (image != null && !used.Contains(image.Name)) used.Add(image.Name);
                // The recursion also descends into each image's own children, so images nested at
                // any depth are found.
                AddImageName(child, used);
            }
        }

    }

    /// <summary>
    /// リソース（バイナリファイル）の取り扱い部分です。
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// ファイル名（拡張子を含む）です。
        /// </summary>
        public string Name;
        /// <summary>
        /// 拡張子です。
        /// </summary>
        public string Ext;
        /// <summary>
        /// ファイルのデータです。
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// 引数を無視して初期化します。
        /// </summary>
        public Resource() { }

        /// <summary>
        /// パスからロードしてリソースオブジェクトを返す
        /// </summary>
        /// <param name="path">ロードしたいファイルのパス。</param>
        /// <returns>リソースオブジェクト</returns>
        public static Resource Load(string path)
        {
            FileStream fs = null;
            try
            {
                Resource answer = new Resource();
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                answer.Data = new byte[fs.Length];
                fs.Read(answer.Data, 0, (int)fs.Length);
                // Example: "data/bg.png" gives Name "bg.png" and Ext "png"; the folder part is not
                // kept.
                answer.Name = System.IO.Path.GetFileName(path);
                answer.Ext = System.IO.Path.GetExtension(answer.Name);
                answer.Ext = answer.Ext.Replace(".", String.Empty);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Singleton().Error = "Resource.Load(): " + ex.Message;
                return null;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    }

    /// <summary>
    /// スプレッドシートのシートです。章ごとに区切られていて、ユニットを収容します。
    /// </summary>
    public class Sheet : Unit
    {
        private const string CLASS_NAME = "sheet";
        private const string NUMBER_KEY = "number";
        private const string NEXT_KEY = "next";

        /// <summary>
        /// 空のシートを作ります。
        /// </summary>
        public Sheet() { }

        /// <summary>
        /// シートの番号です。1... で続いてゆきます。
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 現在は使っていません。シートの終了時に非常口として使えます。
        /// </summary>
        public int NextNumber { get; set; }

        /// <summary>
        /// ツリーに表示するタイトルを作ります。
        /// </summary>
        /// <returns>タイトル</returns>
        public override string ToTitle()
        {
            return "[" + CLASS_NAME + "]";
        }

        /// <summary>
        /// ハッシュに変換します。
        /// </summary>
        /// <returns>ハッシュ</returns>
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> r = new Dictionary<string, object>();
            // NextNumber is always written.
            r.Add(NUMBER_KEY, Number);
            r.Add(NEXT_KEY, NextNumber);
            List<Dictionary<string, object>> kids = new List<Dictionary<string, object>>();
            foreach (Unit u in Units) {
                kids.Add(u.ToHash());
            }
            r.Add(UNITS_KEY, kids);
            return r;
        }

        /// <summary>
        /// ハッシュからシートを作ります。
        /// </summary>
        /// <param name="d">ハッシュ</param>
        /// <returns>シート</returns>
        public static Sheet Parse(Dictionary<string, object> d)
        {
            // Only number and units are required; a missing next key is left to Unit.IntParse.
            if (!d.ContainsKey(NUMBER_KEY) || !d.ContainsKey(UNITS_KEY)) return null;
            Sheet sheet = new Sheet();
            sheet.Number = Unit.IntParse(d, NUMBER_KEY);
            sheet.NextNumber = Unit.IntParse(d, NEXT_KEY);
            List<object> units = d[UNITS_KEY] as List<object>;

            // If units is not a list, the cast gives null and this foreach throws; VStory4.Parse
            // catches that and returns null for the whole story.
            foreach (object kid in units) {
                Dictionary<string, object> c = kid as Dictionary<string, object>;
                if (c == null) continue;
                // Children that Unit.Parse returns as null are dropped.
                Unit unit = Unit.Parse(c);
                if (unit != null) sheet.UnitsAdd(unit);
            }
            return sheet;
        }

    }
}
