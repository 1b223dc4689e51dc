/*
 * Holds a story as plain data: view names, resources keyed by name, and sheets keyed by number,
 * each with a selector of choices and numbered texts. Text also converts its display settings
 * between strings and enums. Its Parse methods accept loose input, and its To...String methods
 * write one fixed form.
 */
using System;
using System.Collections.Generic;

namespace Calbezo4a {
	public class VStory {
	/* ViewName */

		public List<string>		ViewNames = new List<string>();
	/* Resources */

		public class Resource {
			public string		Name;
			public string		Ext;
			public byte[]		Data;
		}

		public Dictionary<string, Resource>		Resources = new Dictionary<string, Resource>();
	/* Sheets */

		public class Sheet {
			public int			No			{ get; set; }
			public int			NextNo		{ get; set; }
			public Selector		Selector;
			public Dictionary<int, Text> Texts = new Dictionary<int, Text>();
		}

		public Dictionary<int, Sheet>	Sheets = new Dictionary<int, Sheet>();
	/* Selectors, Texts as IBands */

		public class IBand {
		}

		public class Selector : IBand {
			public int		BeginNo;
			public List<Choice> Choices = new List<Choice>();
		}

		public class Text : IBand {
			public int			No			{ get; set; }
			public bool			IsEnd		{ get; set; }
			public bool			IsDeviceVibrating	{ get; set; }
			public bool			IsCharacterVibrating{ get; set; }
			public bool			IsTextVibrating{ get; set; }
			public enum ModeType {
				None = 0,
				FullScreen
			};
			public ModeType		Mode;
			/// <summary>
			/// Gives the enum name, so None reads "None" here but an empty string from
			/// ToModeString.
			/// </summary>
			public string ModeString { get { return Mode.ToString(); } }
			public enum EffectType {
				In = 0,
				Out,
				None
			};
			/// <summary>
			/// EffectType.In is 0, so without this initializer a new Text would start with Blind
			/// set to In rather than None.
			/// </summary>
			public EffectType	Blind = EffectType.None;
			public string BlindString { get { return Blind.ToString(); } }

			public enum ScrollType {
				None = 0,
				B2T,
				T2B,
				L2R,
				R2L
			};
			public ScrollType	Scroll;
			public string ScrollString { get { return Scroll.ToString(); } }
			public enum Size {
				None = 0,
				Big
			};
			public Size			FontSize;
			public string FontSizeString { get { return FontSize.ToString(); } }
			public string		BackImg			{ get; set; }
			public string		AccessoryImg1;
			public string		CharImgLeft		{ get; set; }
			public string		CharImgRight	{ get; set; }
			public string		AccessoryImg2;
			public string		Voice;
			public bool			IsFlash			{ get; set; }
			public string[]		Lines			{ get; set; }

			public void ParseMode(string str) {
				// Any non-empty string, not only "FullScreen", selects FullScreen.
				if (string.IsNullOrEmpty(str)) {
					Mode = ModeType.None;
				} else {
					Mode = ModeType.FullScreen;
				}
			}

			public string ToModeString() {
				switch(Mode) {
				case ModeType.FullScreen:
					return "FullScreen";
				}
				return string.Empty;
			}

			public void ParseBlind(string str) {
				if (str == null) str = string.Empty;
				// Upper-casing makes matching case-insensitive: "in" and "In" both give In, while
				// null and unknown strings give None.
				str = str.ToUpper();
				if (str == "IN") {
					Blind = EffectType.In;
				} else if (str == "OUT") {
					Blind = EffectType.Out;
				} else {
					Blind = EffectType.None;
				}
			}

			/// <summary>
			/// Returns the upper-case forms that ParseBlind matches, with None as an empty string.
			/// </summary>
			public string ToBlindString() {
				switch(Blind) {
				case EffectType.In:
					return "IN";
				case EffectType.Out:
					return "OUT";
				}
				return string.Empty;
			}

			public void ParseScroll(string str) {
				if (str == null) str = string.Empty;
				str = str.ToUpper();
				if (str == "B-T") {
					Scroll = ScrollType.B2T;
				} else if (str == "T-B") {
					Scroll = ScrollType.T2B;
				} else if (str == "L-R") {
					Scroll = ScrollType.L2R;
				} else if (str == "R-L") {
					Scroll = ScrollType.R2L;
				} else if (str == "YES") {
					Scroll = ScrollType.L2R;
				} else {
					Scroll = ScrollType.None;
				}
			}

			/// <summary>
			/// Emits the same hyphenated forms that ParseScroll accepts, with None as an empty
			/// string, so each output parses back to the same value.
			/// </summary>
			public string ToScrollString() {
				switch(Scroll) {
				case ScrollType.B2T:
					return "B-T";
				case ScrollType.T2B:
					return "T-B";
				case ScrollType.L2R:
					return "L-R";
				case ScrollType.R2L:
					return "R-L";
				}
				return string.Empty;
			}

			public void ParseFontSize(string str) {
				if (str == null) str = string.Empty;
				str = str.ToUpper();
				if (str == "BIG") {
					FontSize = Size.Big;
				} else {
					FontSize = Size.None;
				}
			}

			/// <summary>
			/// None yields an empty string, which ParseFontSize maps back to None.
			/// </summary>
			public string ToFontSizeString() {
				switch(FontSize) {
				case Size.Big:
					return "BIG";
				}
				return string.Empty;
			}
		}

		public class Choice {
			public string		Text;
			public int			NextTextNo;
			public int			NextSheetNo;
			public int			Point;
		}
	/* Manual Parameters */

	public string GameName {get; set;}
	public int GameId {get; set;}
	public int AppName {get; set;}
	public int PlayMax {get; set;}
	public string TextImage {get; set;}
	}
}
