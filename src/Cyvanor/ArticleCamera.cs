/*
 * Camera article with no fields of its own besides its child units. Parse returns null unless the
 * tag is "camera", and ToHash writes the tag together with the children.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ArticleCamera : Article
    {
        const string CLASS_NAME = "camera";

        public ArticleCamera()
        {
        }

        public static ArticleCamera Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
            {
                return null;
            }
            var s = new ArticleCamera();
            // Units are optional here. If the value is not a List<object>, the as cast turns it
            // into null before it reaches RetrieveUnits.
            if (d.ContainsKey(UNITS_KEY))
            {
                s.RetrieveUnits(d[UNITS_KEY] as List<object>);
            }
            return s;
        }

        public override string ToTitle()
        {
            return "[camera]";
        }

        public override Dictionary<string, object> ToHash()
        {
            var h = new Dictionary<string, object> { { ARTICLE_KEY, CLASS_NAME } };
            h.Add(UNITS_KEY, ToChildrenHash());
            return h;
        }
	}
}
