/*
 * Reads and writes a packed story file made of one version byte, a big-endian length with a binary
 * XML block, and then resource records. Each record holds a big-endian data length, a 10-byte
 * zero-padded name and the data. Load(bytes) walks this layout with ByteReader, fills the shared
 * resource dictionary and maps the XML tree onto VStory sheets, texts and choices. Load(VStory)
 * builds the tree from a story, and Save packs tree and resources with ByteWriter. A SetVersion
 * call must create the Xml object first, and saving and loading need the same charset, which
 * decodes both XML strings and resource names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Calbezo4a
{
	/**
	 * VStoryLoader
	 * responsible for loading CalbezoX-B-XML-Tool converted XML and pack external resources into.
	 */
	public class VStoryLoader
	{
		public const String UTF8 = "utf-8";	// file charset 8-bit Unicode Transformation Format
		public const String UTF16 = "utf-16";	// file charset 16-bit Unicode Transformation Format
		public const String SJIS = "shift_jis";	// file charset Shift JIS

		// CalbezoX-B-XML-Toolの変換したバイナリXML
		private TinyBinaryXml Xml;	// binary XML data

		// バイナリXML内の文字列を変換するための文字コード設定
		private Encoding Charset = System.Text.Encoding.UTF8;	// character encoder

		private Melvemex.Log _Log = Melvemex.Log.Singleton();

		/// <summary>
		/// Keyed by resource name. ToCalbezoData hands this same dictionary to the returned story
		/// and Load(VStory) replaces it with the story's, so loader and story share one instance.
		/// Nothing here empties it, so resources from earlier loads stay in it.
		/// </summary>
		private Dictionary<string, VStory.Resource> Resources = new Dictionary<string, VStory.Resource>();	// internal resources

		/**
		 * VStoryLoader() --SINCE 2.0
		 * Constructor
		 */
		public VStoryLoader()
		{

		}

		/**
		 * GetXml() --SINCE 2.2
		 * 変換したXMLを取得する
		 */
		public TinyBinaryXml GetXml()
		{
			return Xml;
		}

		/**
		 * SetCharset() --SINCE 1.0r460
		 * 文字コードの設定. utf-8, utf-16, shift_jisの指定可能
		 */
		public void SetCharset(string charset)
		{
			// If the name is not a known encoding, the error is logged and the previous charset
			// (UTF-8 unless set before) stays in effect.
			try {
				Charset = System.Text.Encoding.GetEncoding(charset);
			} catch (Exception e) {
				_Log.Error = e.Message;
			}
		}

		/**
		 * SetVersion23() --SINCE 2.0 --CHANGED 2.1 --CHANGED 2.2 --CHANGED 2.3
		 * 事前設定で最新バージョンを採用します.
		 * Calbezo2.3形式を作成可能
		 */
		public void SetVersion23()
		{
			// Only the first call creates the object and gives it a root node; later calls just
			// pass the 2.3 version to BuildTokens on the existing object.
			if (Xml == null) {
				Xml = new TinyBinaryXml(TinyBinaryXml.CalbezoVer.VER_23);
				Xml.CreateRootNode();
			} else {
				Xml.BuildTokens(TinyBinaryXml.CalbezoVer.VER_23);
			}
		}

		/**
		 * SetVersion30() --SINCE 3.0
		 * Calbezo3.0形式バイナリXMLの名前でリストを構築する
		 */
		public void SetVersion30()
		{
			// Same pattern as SetVersion23, but a newly created object gets no CreateRootNode call
			// here.
			if (Xml == null) {
				Xml = new TinyBinaryXml(TinyBinaryXml.CalbezoVer.VER_30);
			} else {
				Xml.BuildTokens(TinyBinaryXml.CalbezoVer.VER_30);
			}
		}

		/**
		 * Clear(1.0r361-) No exception
		 * 変換済みのVaplX-B-XML-Toolバイナリデータを解放
		 */
		public void Clear()
		{
			// After this, Load(bytes) throws inside RetrieveBinaryXml until a SetVersion call
			// makes a new object, and the logged exception makes it return null.
			if (Xml != null) {
				Xml.ClearNodes();
				Xml = null;
			}
		}

		/**
		 * Load(1.0r188-XML renew)
		 * CalbezoX-Bファイルを読み込む
		 */
		public VStory Load(byte[] bytes)
		{
			ByteReader reader = new ByteReader(bytes);
			VStory story = null;

			// Any exception while reading or mapping is logged and null is returned rather than a
			// partial story. Causes include a truncated buffer, a missing SetVersion call, or a
			// repeated sheet or text number.
			try {
				// 処理バージョン
				byte version = reader.ReadByte();

				// 変換済みのバイナリXMLコンテンツを回収
				RetrieveBinaryXml(reader);
				// Reads resource records until the offset reaches the end of the buffer; the loop
				// body is empty because RetrieveResource does all the work.
				while (RetrieveResource(reader)) {
				}

				// CalbezoX-Bを解析
				story = ToCalbezoData();

			} catch (Exception e) {
				_Log.Error = "Load(): " + e.Message + e.StackTrace;
			}

			return story;
		}

		/**
		 * Load() -- SINCE 1.0
		 * CalbezoX-Bファイルを開く
		 */
		public VStory Load(string path)
		{
			// A missing file gives null without logging; otherwise the whole file is read into
			// memory and parsed by Load(bytes).
			if (!System.IO.File.Exists(path)) {
				return null;
			}

			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
			byte[] bytes = new byte[stream.Length];
			stream.Read(bytes, 0, (int)stream.Length);
			stream.Close();

			return Load(bytes);
		}

		/**
		 * Load(1.0r348-XML r57 patch)
		 * Vaplストーリファイルを読み込む
		 */
		public bool Load(VStory story)
		{
			// Builds the tree in the tag layout ToCalbezoData reads back, appending the game node
			// directly to the Xml object, which must already exist. A later Save packs this tree
			// together with the story's resources.
			Resources = story.Resources;
			// root
			XmlNode root = AppendChildElement(Xml, "game", null);
			AppendChildElement(root, "game_id", story.GameId.ToString());
			AppendChildElement(root, "game_name", story.GameName);
			AppendChildElement(root, "app_name", story.AppName.ToString());
			AppendChildElement(root, "today_play_max", story.PlayMax.ToString());
			foreach (string name in story.ViewNames) {
				AppendChildElement(root, "view_name", name);
			}
			AppendChildElement(root, "textImage", story.TextImage);

			// scenario
			string[] choice_chars = new string[] {"a", "b", "c", "d", "e", "f", "g", "h"};
			XmlNode scenarios = AppendChildElement(root, "scenarios", null);
			foreach (VStory.Sheet sheet in story.Sheets.Values) {

				XmlNode scenario = AppendChildElement(scenarios, "scenario", null);
				AppendChildElement(scenario, "scenario_no", sheet.No.ToString());
				AppendChildElement(scenario, "next_no", sheet.NextNo.ToString());	// next secenario

				// select
				if (sheet.Selector != null) {
					AppendChildElement(scenario, "select_begin_id", sheet.Selector.BeginNo.ToString());
					// At most eight choices are written, one letter each from a to h; for choice 0
					// the tags are select_a, select_a_point, select_a_id and select_a_next_no.
					for (int i = 0; i < sheet.Selector.Choices.Count && i < choice_chars.Length; i++) {
						VStory.Choice choice = sheet.Selector.Choices[i];
						string letter = choice_chars[i];
						AppendChildElement(scenario, "select_" + letter, choice.Text);
						AppendChildElement(scenario, "select_" + letter + "_point", choice.Point.ToString());
						AppendChildElement(scenario, "select_" + letter + "_id", choice.NextTextNo.ToString());
						AppendChildElement(scenario, "select_" + letter + "_next_no", choice.NextSheetNo.ToString());
					}
				}

				// texts
				XmlNode texts = AppendChildElement(scenario, "texts", null);
				foreach (VStory.Text text in sheet.Texts.Values) {
					XmlNode text_node = AppendChildElement(texts, "text", null);
					AppendChildElement(text_node, "text_no", text.No.ToString());

					AppendChildElement(text_node, "text_backImg", text.BackImg);

					AppendChildElement(text_node, "text_charImgL", text.CharImgLeft);
					AppendChildElement(text_node, "text_charImgR", text.CharImgRight);

					AppendChildElement(text_node, "text_accessory_1", text.AccessoryImg1);
					AppendChildElement(text_node, "text_accessory_2", text.AccessoryImg2);

					AppendChildElement(text_node, "text_voice", text.Voice);
					// Flags are written only when true and effects only when not None; an absent
					// flag reads back as false in ToCalbezoData.
					if (text.IsEnd) {
						AppendChildElement(text_node, "text_end", "YES");
					}
					if (text.Mode != VStory.Text.ModeType.None) {
						AppendChildElement(text_node, "text_mode", text.ToModeString());
					}
					if (text.Blind != VStory.Text.EffectType.None) {
						AppendChildElement(text_node, "text_blind", text.ToBlindString());
					}
					if (text.IsDeviceVibrating) {
						AppendChildElement(text_node, "text_device_vive", "YES");
					}
					if (text.IsCharacterVibrating) {
						AppendChildElement(text_node, "text_char_vive", "YES");
					}
					if (text.IsTextVibrating) {
						AppendChildElement(text_node, "text_str_vive", "YES");
					}
					if (text.Scroll != VStory.Text.ScrollType.None) {
						AppendChildElement(text_node, "text_scroll", text.ToScrollString());
					}
					if (text.IsFlash) {
						AppendChildElement(text_node, "text_flash", "YES");
					}
					// フォントサイズ
					if (text.FontSize != VStory.Text.Size.None) {
						AppendChildElement(text_node, "text_size", text.ToFontSizeString());
					}

					// main text
					AppendChildElement(text_node, "text_text", String.Join("[NEXT]", text.Lines) + "[NEXT]");
				}
			}

			return true;
		}

		// 子ノードを追加。値を入れることはまずないが、ある
		private XmlNode AppendChildElement(XmlNode parent, String name, string value)
		{
			// Elements are created by the Xml object, so it must exist before any call. A null
			// value leaves the element empty, which is how container nodes such as game, scenarios
			// and texts are made.
			XmlElement element = Xml.CreateElement(name);
			parent.AppendChild(element);
			if (value != null) {
				element.InnerText = value;
			}
			return element;
		}

		/**
		 * Save(XmlDoc ~r445)
		 * CalbezoX-Bファイルとして保存
		 */
		public bool Save(string path)
		{
			ByteWriter writer = null;
			try {
				string dir = System.IO.Path.GetDirectoryName(path);
				// Creates the target folder first so File.Open can write into a path that does not
				// exist yet; with FileMode.Create an existing file is overwritten.
				System.IO.Directory.CreateDirectory(dir);

				writer = new ByteWriter(Charset, new BinaryWriter(System.IO.File.Open(path, System.IO.FileMode.Create)));

				// バージョンを書く
				writer.WriteByte(1);
				// XML block first and resources after it is the order Load(bytes) reads back after
				// the version byte.
				PackBinaryXml(writer);
				PackResources(writer);

				// An exception before Close closes the file in the catch below, leaving a partial file
				// on disk.
				writer.Close();

			} catch (Exception e) {
				// Any failure is logged and reported as false instead of being thrown.
				if (writer != null) writer.Close();
				_Log.Error = "Save(): " + e.Message + "\n" + e.StackTrace;
				return false;
			}

			return true;
		}

		/**
		 * SaveXml()
		 * XMLツリーをファイルに保存する
		 */
		public void SaveXml(string path)
		{
			// Does nothing until a SetVersion call has made the tree.
			if (Xml == null) {
				return;
			}

			Xml.Save(path);
		}

		// バイナリXMLを回収して、XMLドキュメントを構築する
		private XmlDocument RetrieveBinaryXml(ByteReader reader)
		{
			if (Xml == null) {
				throw new Exception("Not SET Calbezo XML Version");
			}

			// バイナリXML: binary size + data
			int size = reader.ReadInt();
			// Reads the 4-byte big-endian size, then exactly that many bytes; a size running past
			// the end of the buffer throws and Load returns null.
			byte[] bytes = reader.Read(size);

			// SetVersionXXで用意したタグリストによって産出
			Xml.LoadBinaryXml(Charset, bytes);
			return Xml;
		}

		// 1つのリソースファイルをエンコードを入れて回収
		private bool RetrieveResource(ByteReader reader)
		{
			if (reader.IsEnd()) {
				return false;	// end of while
			}

			// リソース: size + name(10 bytes) + data
			int size = reader.ReadInt();

			// The name is a fixed 10-byte field; for example bg01.png in UTF-8 takes 8 bytes plus
			// two zero bytes of padding, which TrimEnd removes below.
			byte[] fname = reader.Read(10);
			byte[] data = reader.Read(size);

			VStory.Resource resource = new VStory.Resource();
			resource.Name = Charset.GetString(fname).TrimEnd(new char[]{(char)0x0});
			resource.Data = data;
			// Ext is the extension without its dot, e.g. png for bg01.png, or empty when the name
			// has none.
			resource.Ext = System.IO.Path.GetExtension(resource.Name).TrimStart(new char[]{'.'});

			// On a repeated name the entry already present, from this file or an earlier load, is
			// kept and the new data dropped.
			if (!Resources.ContainsKey(resource.Name)) {
				Resources.Add(resource.Name, resource);
			}
			return true;
		}

		// バイナリXMLの指定ノードを取得
		private VStory ToCalbezoData()
		{
			VStory story = new VStory();
			story.Resources = Resources;

			// Missing or non-numeric integer tags become 0 and missing strings become null,
			// through the helpers below.
			story.GameId = ParseInt(Xml, "/game/game_id");
			story.GameName = ParseString(Xml, "/game/game_name");	// optional
			story.AppName = ParseInt(Xml, "/game/app_name");
			story.PlayMax = ParseInt(Xml, "/game/today_play_max");
			story.ViewNames = ParseStrings(Xml, "/game/view_name");
			story.TextImage = ParseString(Xml, "/game/textImage");

			// SHEET(scenario based)
			foreach (XmlNode node in Xml.SelectNodes("//scenario")) {	// any match scenario node
				VStory.Sheet sheet = new VStory.Sheet();
				sheet.No = ParseInt(node, "scenario_no");
				sheet.NextNo = ParseInt(node, "next_no");

				// BAND(text)
				foreach (XmlNode text_node in node.SelectNodes("texts/text")) {
					VStory.Text text = new VStory.Text();
					text.No = ParseInt(text_node, "text_no");
					text.BackImg = ParseString(text_node, "text_backImg");
					text.CharImgLeft = ParseString(text_node, "text_charImgL");
					text.CharImgRight = ParseString(text_node, "text_charImgR");
					text.AccessoryImg1 = ParseString(text_node, "text_accessory_1");
					text.AccessoryImg2 = ParseString(text_node, "text_accessory_2");
					text.Voice = ParseString(text_node, "text_voice");

					// A text node without text_text gives null here, the Replace call then throws,
					// and the whole load returns null.
					string t = ParseString(text_node, "text_text");
					t = t.Replace("\n", String.Empty);	// remove new entry second
					// Line breaks are removed before splitting, so Hi[NEXT], a newline, then
					// Bye[NEXT] gives the two lines Hi and Bye with no stray entries.
					text.Lines = t.Split(new String[]{"[NEXT]"}, System.StringSplitOptions.RemoveEmptyEntries);

					// Flags count as set only for the exact string YES; a missing tag gives null
					// and therefore false.
					text.IsEnd = "YES" == ParseString(text_node, "text_end");
					text.ParseMode(ParseString(text_node, "text_mode"));
					text.ParseBlind(ParseString(text_node, "text_blind"));
					text.IsDeviceVibrating = "YES" == ParseString(text_node, "text_device_vive");
					text.IsCharacterVibrating = "YES" == ParseString(text_node, "text_char_vive");
					text.IsTextVibrating = "YES" == ParseString(text_node, "text_str_vive");

					text.ParseScroll(ParseString(text_node, "text_scroll"));
					text.IsFlash = "YES" == ParseString(text_node, "text_flash");

					text.ParseFontSize(ParseString(text_node, "text_size"));

					// Dictionary.Add throws on a repeated text_no, which aborts the whole load.
					sheet.Texts.Add(text.No, text);
				}

				// SELECTOR(choices)
				VStory.Selector selector = new VStory.Selector();
				string[] choice_chars = new string[] {"a", "b", "c", "d", "e", "f", "g", "h"};
				foreach (string letter in choice_chars) {
					VStory.Choice choice = new VStory.Choice();
					// Letters are probed a to h, and a letter whose _id is missing, zero or
					// unparsable is skipped. Kept choices stay in letter order but shift down, so
					// tags a and c give indexes 0 and 1.
					choice.NextTextNo = ParseInt(node, "select_" + letter + "_id");
					if (choice.NextTextNo == 0) {
						continue;	// no next id => invalid
					}
					choice.NextSheetNo = ParseInt(node, "select_" + letter + "_next_no");
					// A missing or zero _next_no falls back to the sheet's own next_no.
					if (choice.NextSheetNo == 0) {
						choice.NextSheetNo = sheet.NextNo;
					}
					choice.Text = ParseString(node, "select_" + letter);
					choice.Point = ParseInt(node, "select_" + letter + "_point");
					selector.Choices.Add(choice);
				}
				selector.BeginNo = ParseInt(node, "select_begin_id");

				// The selector is attached only when at least one choice survived, so sheets
				// without choices keep Selector null, which the player checks.
				if (selector.Choices.Count > 0) {
					sheet.Selector = selector;
				}

				// Keyed by scenario_no; a repeated number throws and the load fails.
				story.Sheets.Add(sheet.No, sheet);
			}

			return story;
		}

		// help function
		private int ParseInt(XmlNode node, string xpath)
		{
			try {
				XmlNodeList list = node.SelectNodes(xpath);
				if (list.Count == 0) {
					return 0;	// if empty then 0 => int 'cause int can't get null value
				}
				// Only the first match counts; text that Int32.Parse rejects is caught and also
				// yields 0.
				return Int32.Parse(list[0].InnerText);
			} catch {
				return 0;
			}
		}

		// help function
		private string ParseString(XmlNode node, string xpath)
		{
			try {
				XmlNodeList list = node.SelectNodes(xpath);
				if (list.Count == 0) {
					return null;	// String is null not empty "";
				}
				// Only the first match is used; later matches are ignored.
				return list[0].InnerText;
			} catch {
				return null;
			}
		}

		// help function
		private List<string> ParseStrings(XmlNode node, string xpath)
		{
			List<string> list = new List<string>();
			try {
				// Collects every match in document order, which is how repeated tags such as
				// view_name become a list.
				foreach (XmlNode child in node.SelectNodes(xpath)) {
					list.Add(child.InnerText);
				}
				return list;	//if there is't match node, list is empty 
				
			} catch {
				return list;
			}
		}

		/**
		 * PackBinaryXml()
		 * バイナリXMLをバイナリ化してwriterに書き込む
		 */
		private bool PackBinaryXml(ByteWriter writer)
		{
			if (Xml == null) {
				return false;
			}

			// Written as a big-endian length followed by the bytes, as RetrieveBinaryXml reads
			// them; without a tree nothing is written, not even the length.
			byte[] bytes = Xml.WriteBinaryXml(Charset).ToArray();
			writer.WriteInt(bytes.Length);
			writer.WriteBytes(bytes);

			return true;
		}

		/**
		 * PackResources()
		 * リソースをバイナリ化してwriterに書き込む
		 */
		private bool PackResources(ByteWriter writer)
		{
			foreach (VStory.Resource resource in Resources.Values) {
				// Each record is length, 10-byte name and data, the layout RetrieveResource reads;
				// a name longer than 10 bytes in the charset is cut to its first 10 bytes.
				writer.WriteInt(resource.Data.Length);
				writer.WriteString(resource.Name, 10);	// fix 10 bytes
				writer.WriteBytes(resource.Data);
			}

			return true;
		}

		/// <summary>
		/// Sequential reader over an in-memory byte array; Offset advances with every read, and a
		/// read past the end throws from the indexer or Array.Copy.
		/// </summary>
		private class ByteReader
		{
			public byte[] Bytes;
			public long Offset;

			public ByteReader(byte[] bytes)
			{
				Bytes = bytes;
			}

			public long Length
			{
				get {
					if (Bytes == null) {
						return 0;
					}

					return Bytes.Length;
				}
			}

			public bool IsEnd()
			{
				// Length is 0 for a null array, so a reader over null counts as already at its
				// end.
				return Offset >= Length;
			}

			public byte ReadByte()
			{
				return Bytes[Offset++];
			}

			// Javaのバイト読み替え用
			public int ReadInt()
			{
				byte[] read = new byte[4];
				Array.Copy(Bytes, Offset, read, 0, 4);	// split 4 bytes
				Offset += 4;
				// Integers are stored most significant byte first; reversing before BitConverter
				// gives that reading on a little-endian host, e.g. 00 00 01 00 becomes 256.
				Array.Reverse(read);
				return BitConverter.ToInt32(read, 0);
			}

			// バイナリ読み込み
			public byte[] Read(int size)
			{
				byte[] read = new byte[size];
				Array.Copy(Bytes, Offset, read, 0, size);
				Offset += size;
				return read;
			}
		}

		public class ByteWriter
		{
			private BinaryWriter _Writer;
			private Encoding _Charset;

			public ByteWriter(Encoding charset, BinaryWriter writer)
			{
				_Charset = charset;
				_Writer = writer;
			}

			public void Close()
			{
				if (_Writer != null) {
					_Writer.Close();
				}
				// Nulling the writer after a successful close makes a second Close call do
				// nothing.
				_Writer = null;
			}

			public void WriteByte(byte b)
			{
				_Writer.Write(b);
			}

			public void WriteInt(int value)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				// Mirror of ByteReader.ReadInt: on a little-endian host the reversal writes the
				// most significant byte first, so 256 becomes 00 00 01 00.
				Array.Reverse(bytes);
				_Writer.Write(bytes);
			}

			public void WriteString(string value, int size)
			{
				byte[] bytes = new byte[size];

				// 文字列をバイナリに変換して、領域にコピー
				byte[] converted = _Charset.GetBytes(value);
				// Copies at most size bytes; a shorter string leaves the rest of the buffer as
				// zeros, which RetrieveResource trims off.
				Array.Copy(converted, bytes, bytes.Length > converted.Length ? converted.Length : bytes.Length);

				_Writer.Write(bytes);
			}

			public void WriteBytes(byte[] bytes)
			{
				_Writer.Write(bytes);
			}
		}
	}
}
