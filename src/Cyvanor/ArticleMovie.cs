/*
 * Movie article carrying just a movie name. Parse accepts only a dictionary tagged "movie" and
 * ignores any units entry, and ToHash writes back the tag and name with no units key.
 */
using System.Collections.Generic;

namespace Cyvanor
{
	public class ArticleMovie : Article
	{
		const string CLASS_NAME = "movie";
		const string NAME_KEY = "name";

		public string Name { get; set; }				// ムービー名

		public ArticleMovie()
		{
		}

		public static ArticleMovie Parse(Dictionary<string, object> d)
		{
			if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
			{
				return null;
			}
			return new ArticleMovie
			{
				Name = Unit.StringParse(d, NAME_KEY)
			};
		}

		public override string ToTitle()
		{
			return "[movie] " + Name;
		}
		
		public override Dictionary<string, object> ToHash()
		{
			var h = new Dictionary<string, object>
			{
				{ ARTICLE_KEY, CLASS_NAME },
				{ NAME_KEY, Name }
			};
			return h;
		}
	}
}
