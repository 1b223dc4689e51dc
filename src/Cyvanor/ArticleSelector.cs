/*
 * Selector article naming the label to begin from, plus child units. Parse reads a dictionary
 * tagged "selector", and ToHash writes the tag, the begin label and the children back.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ArticleSelector : Article
    {
        const string CLASS_NAME = "selector";
        const string BEGIN_KEY = "begin";

        public string BeginLabel { get; set; }          // STARTスイッチ押下

        public ArticleSelector()
        {
        }

        public static ArticleSelector Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
            {
                return null;
            }
            var s = new ArticleSelector();
            s.BeginLabel = Unit.StringParse(d, BEGIN_KEY);
            // A units key is required: when it is missing the indexer throws KeyNotFoundException,
            // and a value that is not a list reaches RetrieveUnits as null.
            s.RetrieveUnits(d[UNITS_KEY] as List<object>);
            return s;
        }

        public override string ToTitle()
        {
            return "[selector]";
        }

        public override Dictionary<string, object> ToHash()
        {
            var h = new Dictionary<string, object>();
            h.Add(ARTICLE_KEY, CLASS_NAME);
            h.Add(BEGIN_KEY, BeginLabel);
            h.Add(UNITS_KEY, ToChildrenHash());
            return h;
        }
    }
}
