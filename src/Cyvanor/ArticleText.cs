/*
 * Dialogue text article pairing a speaker with a message, plus child units. Parse reads a
 * dictionary tagged "text", ToHash writes it back, and ToTitle shows the message.
 */
using System.Collections.Generic;

namespace Cyvanor
{
	public class ArticleText : Article
	{
		const string CLASS_NAME = "text";
		const string SPEAKER_KEY = "speaker";
		const string MESSAGE_KEY = "message";

		public string Speaker { get; set; }				// 発言者
		public string Message { get; set; }				// メッセージ

		public ArticleText()
		{
		}

		public static ArticleText Parse(Dictionary<string, object> d)
		{
			if (!d.ContainsKey(ARTICLE_KEY) || d[ARTICLE_KEY].ToString() != CLASS_NAME)
			{
				return null;
			}
			var s = new ArticleText();
			s.Speaker = Unit.StringParse(d, SPEAKER_KEY);
			s.Message = Unit.StringParse(d, MESSAGE_KEY);
            // The units key is required here; without it the indexer throws KeyNotFoundException.
            s.RetrieveUnits(d[UNITS_KEY] as List<object>);
            return s;
		}

		public override string ToTitle()
		{
			return "[text] " + Message;
		}
		
		public override Dictionary<string, object> ToHash()
		{
			var h = new Dictionary<string, object>
			{
				{ ARTICLE_KEY, CLASS_NAME },
				{ SPEAKER_KEY, Speaker },
				{ MESSAGE_KEY, Message }
			};
            h.Add(UNITS_KEY, ToChildrenHash());
            return h;
		}

        /// <summary>
        /// Copies Speaker and Message only; child units are not copied.
        /// </summary>
        public ArticleText Clone()
        {
            return new ArticleText
            {
                Speaker = this.Speaker,
                Message = this.Message
            };
        }
	}
}
