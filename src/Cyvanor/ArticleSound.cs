/*
 * Sound article holding an audio file URL and a display name, plus optional child units. Parse
 * reads a dictionary tagged "sound", and ToHash writes the tag, both fields and the children back.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ArticleSound : Article
    {
        const string CLASS_NAME = "sound";
        const string URL_KEY = "url";
        const string NAME_KEY = "name";

        public string Url { get; set; }                 // 音声ファイル
        public string Name { get; set; }                // 音声名

        public ArticleSound()
        {
        }

        public static ArticleSound Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
            {
                return null;
            }
            var s = new ArticleSound();
            s.Url = Unit.StringParse(d, URL_KEY);
            s.Name = Unit.StringParse(d, NAME_KEY);
            // This lookup is guarded, so a dictionary without units still parses and no children
            // are read from it. ToHash still always writes a units entry from ToChildrenHash.
            if (d.ContainsKey(UNITS_KEY))
            {
                s.RetrieveUnits(d[UNITS_KEY] as List<object>);
            }
            return s;
        }

        public override string ToTitle()
        {
            return "[sound] " + Name;
        }

        public override Dictionary<string, object> ToHash()
        {
            var h = new Dictionary<string, object>
            {
                { ARTICLE_KEY, CLASS_NAME },
                { URL_KEY, Url },
                { NAME_KEY, Name }
            };
            h.Add(UNITS_KEY, ToChildrenHash());
            return h;
        }
    }
}
