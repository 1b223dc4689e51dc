/*
 * Labelled container article that reads itself from a string-keyed dictionary and writes itself
 * back. Parse accepts only a dictionary tagged "block", so ToHash output parses again into an
 * equivalent block with its child units.
 */
using System.Collections.Generic;

namespace Cyvanor
{
	public class ArticleBlock : Article
	{
		const string CLASS_NAME = "block";
		/// <summary>
		/// Protected so that ArticlePiece reads and writes its label under the same key.
		/// </summary>
		protected const string LABEL_KEY = "label";

		public string Label { get; set; }				// ラベル

		public ArticleBlock()
		{
		}

		public static ArticleBlock Parse(Dictionary<string, object> d)
		{
			if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
			{
				return null;
			}
			var s = new ArticleBlock();
            s.Label = Unit.StringParse(d, LABEL_KEY);
            s.RetrieveUnits(d, UNITS_KEY);
            return s;
		}

		public override string ToTitle()
		{
			return "[block] " + Label;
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
