/*
 * Image article holding a file URL and a display name, plus child units. Parse reads a dictionary
 * tagged "image", ToHash writes it back, and Clone copies the two fields.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ArticleImage : Article
    {
        const string CLASS_NAME = "image";
        const string URL_KEY = "url";
        const string NAME_KEY = "name";

        public string Url { get; set; }                 // 画像ファイル
        public string Name { get; set; }                // 画像名

        public ArticleImage()
        {
        }

        public static ArticleImage Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
            {
                return null;
            }
            var s = new ArticleImage();
            s.Url = Unit.StringParse(d, URL_KEY);
            s.Name = Unit.StringParse(d, NAME_KEY);
            // The units key must be present, because the indexer throws KeyNotFoundException
            // otherwise; ArticleSound checks for the key first instead.
            s.RetrieveUnits(d[UNITS_KEY] as List<object>);
            return s;
        }

        public override string ToTitle()
        {
            return "[image] " + Name;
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

        /// <summary>
        /// Copies only Url and Name; the original's child units are not copied.
        /// </summary>
        public ArticleImage Clone()
        {
            return new ArticleImage
            {
                Url = this.Url,
                Name = this.Name
            };
        }
	}
}
