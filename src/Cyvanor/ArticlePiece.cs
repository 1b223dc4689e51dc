/*
 * Variant of ArticleBlock tagged "piece". It reuses the inherited Label and LABEL_KEY but has its
 * own tag, so ArticleBlock.Parse returns null for a piece dictionary, and each type round-trips
 * only through its own Parse.
 */
using System.Collections.Generic;

namespace Cyvanor
{
	public class ArticlePiece : ArticleBlock
	{
		const string CLASS_NAME = "piece";

		public ArticlePiece()
		{
		}

		public static ArticlePiece Parse(Dictionary<string, object> d)
		{
			if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
			{
				return null;
			}
			var s = new ArticlePiece();
            s.Label = Unit.StringParse(d, LABEL_KEY);
            s.RetrieveUnits(d, UNITS_KEY);
            return s;
		}

		public override string ToTitle()
		{
			return "[piece] " + Label;
		}
		
		public override Dictionary<string, object> ToHash()
		{
            var h = new Dictionary<string, object>
            {
                { ARTICLE_KEY, CLASS_NAME },
                { LABEL_KEY, Label }
            };
            h.Add(UNITS_KEY, ToChildrenHash());
			return h;
		}
	}
}
