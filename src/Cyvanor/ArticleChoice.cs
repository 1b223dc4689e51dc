/*
 * Selectable choice article. Parse turns a dictionary tagged "choice" that has a text entry into
 * an ArticleChoice with a score and jump targets, and ToHash writes the same six keys back, so the
 * two round-trip. Unlike the container articles it has no child units: Parse ignores them and
 * ToHash writes none.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ArticleChoice : Article
    {
        const string CLASS_NAME = "choice";
        const string TEXT_KEY = "text";
        const string POINT_KEY = "point";
        const string SHEET_KEY = "to_sheet";
        const string NEXT_SHEET_KEY = "to_next_sheet";
        const string LABEL_KEY = "to_label";

        public string Text { get; set; }                // 選択肢のテキスト
        public int Point { get; set; }                  // 得点
        public int ToSheet { get; set; }                // 指定シートに移動
        public int ToNextSheet { get; set; }            // 次のシートに移動
        public string ToLabel { get; set; }             // 指定ラベルに移動

        public ArticleChoice()
        {
        }

        public static ArticleChoice Parse(Dictionary<string,object> d)
        {
            if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
            {
                return null;
            }
            // A matching tag is not enough: Parse returns null when the dictionary has no text
            // key.
            if (!d.ContainsKey(TEXT_KEY))
            {
                return null;
            }
            return new ArticleChoice
            {
                Text = Unit.StringParse(d, TEXT_KEY),
                Point = Unit.IntParse(d, POINT_KEY),
                ToSheet = Unit.IntParse(d, SHEET_KEY),
                ToLabel = Unit.StringParse(d, LABEL_KEY),
                ToNextSheet = Unit.IntParse(d, NEXT_SHEET_KEY),
            };
        }

        public override string ToTitle()
        {
            return "[choice] " + Text;
        }

        /// <summary>
        /// Every property is written, with unset values as 0 or null, so the hash always holds all
        /// six keys.
        /// </summary>
        public override Dictionary<string,object> ToHash()
        {
            var h = new Dictionary<string,object>();
            h.Add(ARTICLE_KEY, CLASS_NAME);
            h.Add(TEXT_KEY, Text);
            h.Add(POINT_KEY, Point);
            h.Add(SHEET_KEY, ToSheet);
            h.Add(NEXT_SHEET_KEY, ToNextSheet);
            h.Add(LABEL_KEY, ToLabel);
            return h;
        }
    }
}
