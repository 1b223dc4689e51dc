/*
 * Converts between an XmlDocument tree and a compact byte stream in which one-byte tokens name
 * elements, close them, or carry zero-terminated strings. The constructor or BuildTokens fills the
 * byte-to-name tables for one version, and both LoadBinaryXml and WriteBinaryXml use those tables,
 * so the version must match the data. Loading walks the bytes and uses _NodeStack to track open
 * elements. Writing recurses over the tree.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace Calbezo4a {
	public class TinyBinaryXml : XmlDocument {
		public enum CalbezoVer {
			VER_23	= 0,
			VER_30	= 1,
		}

		private string			Version;
		/// <summary>
		/// Entry i is encoded as byte 69 + i, so this order fixes the encoding: "game" is 69,
		/// "select_begin_id" is 116 and "text_text" is 135.
		/// </summary>
		public readonly string[]	LOCAL_TOKENS_30 = new string[]{
			"game", "game_id", "game_name", "app_name", "today_play_max", "game_type", "view_name", "textImage", 
			"resources", "image", "sound", 
			"scenarios", "scenario", "scenario_no", "next_no",
			"select_a", "select_b", "select_c", "select_d", "select_e", "select_f", "select_g", "select_h",
			"select_a_point", "select_b_point", "select_c_point", "select_d_point", "select_e_point", "select_f_point", "select_g_point", "select_h_point",
			"select_a_id", "select_b_id", "select_c_id", "select_d_id", "select_e_id", "select_f_id", "select_g_id", "select_h_id",
			"select_a_next_no", "select_b_next_no", "select_c_next_no", "select_d_next_no", "select_e_next_no", "select_f_next_no", "select_g_next_no", "select_h_next_no",
			"select_begin_id",
			"texts", "text", "text_no", "text_end", "text_mode", "text_backImg", "text_accessory_1", "text_charImgL", "text_charImgR", "text_accessory_2", "text_voice",
			"text_blind", "text_size", "text_char_vive", "text_str_vive", "text_device_vive", "text_scroll", "text_flash", "text_text"
		};
		/// <summary>
		/// This list follows the 30 list's order only up to "select_f" and then shifts: "texts" is
		/// byte 109 here but 117 in the 30 list, so data written under one version misreads under
		/// the other.
		/// </summary>
		public readonly string[]	LOCAL_TOKENS_23 = new string[]{
			"game", "game_id", "game_name", "app_name", "today_play_max", "game_type", "view_name", "textImage", 
			"resources", "image", "sound", 
			"scenarios", "scenario", "scenario_no", "next_no",
			"select_a", "select_b", "select_c", "select_d", "select_e", "select_f",
			"select_a_point", "select_b_point", "select_c_point", "select_d_point", "select_e_point", "select_f_point",
			"select_a_id", "select_b_id", "select_c_id", "select_d_id", "select_e_id", "select_f_id",
			"select_a_next_no", "select_b_next_no", "select_c_next_no", "select_d_next_no", "select_e_next_no", "select_f_next_no",
			"select_begin_id",
			"texts", "text", "text_no", "text_end", "text_mode", "text_backImg", "text_charImgR", "text_charImgL", "text_charImgRB", "text_charImgLB", "text_voice",
			"text_blind", "text_size", "text_char_vive", "text_str_vive", "text_device_vive", "text_scroll", "text_flash", "text_text"
		};

		private Dictionary<byte, string>	_GlobalTokens = new Dictionary<byte, string>();
		private Dictionary<byte, string>	_LocalTokens = new Dictionary<byte, string>();

		private Stack<XmlElement>		_NodeStack = new Stack<XmlElement>();
		private System.Text.Encoding	Charset = Encoding.UTF8;

		private enum GlobalToken {
			SWITCH_PAGE = 0,
			END = 1,
			ENTITY = 2,
			STR_I = 3
		};

		public TinyBinaryXml(CalbezoVer v) {
			BuildTokens(v);
		}

		/// <summary>
		/// Resets both the document content and the open-element stack, because LoadBinaryXml
		/// attaches each new element under whatever element is on top of the stack.
		/// </summary>
		public void ClearNodes() {
			RemoveAll();
			_NodeStack.Clear();
		}

		public void BuildTokens(CalbezoVer v) {
			// Clearing first lets this be called again to switch versions. Any other version value
			// leaves the local table empty, and loading then skips every element byte.
			_GlobalTokens.Clear();
			_LocalTokens.Clear();
			string[] names = Enum.GetNames(typeof(GlobalToken));
			for (int i = 0; i < names.Length; ++i) {
				_GlobalTokens.Add((byte)(int)Enum.Parse(typeof(GlobalToken), names[i]), names[i]);
			}
			if (v == CalbezoVer.VER_30) {
				for (int i = 0; i < LOCAL_TOKENS_30.Length; i++) {
					_LocalTokens.Add((byte)(69 + i), LOCAL_TOKENS_30[i]);
				}
			} else if (v == CalbezoVer.VER_23) {
				for (int i = 0; i < LOCAL_TOKENS_23.Length; i++) {
					_LocalTokens.Add((byte)(69 + i), LOCAL_TOKENS_23[i]);
				}
			}
		}

		/// <summary>
		/// The header is skipped as five bytes plus data[3] more.
		/// </summary>
		public bool LoadBinaryXml(System.Text.Encoding charset, byte[] data) {
			// Only null or too-short data returns false; any other input returns true, and unknown
			// bytes are skipped.
			if (data == null || data.Length < 5) {
				return false;
			}
			Charset = charset;

			// data[0] becomes the minor part, so a leading byte of 3 gives "1.3".
			Version = string.Format("1.{0}", data[0]);
			int attrCount = data[3];
			// WriteBinaryXml puts 0 in data[3], so reading its output starts at index 5.
			for (int index = 5 + attrCount; index < data.Length; ++index) {
				byte t = data[index];
				if (_GlobalTokens.ContainsKey(t)) {
					GlobalToken tk = (GlobalToken)t;
					// Only STR_I and END have an effect; SWITCH_PAGE and ENTITY bytes are passed
					// over without reading a following byte.
					if (tk == GlobalToken.STR_I) {
						index++;
						List<byte> strbytes = new List<byte>();
						// Collects bytes up to the zero terminator or the end of data; the for
						// loop's ++index then steps past the terminator.
						while (index < data.Length && data[index] != 0) {
							strbytes.Add(data[index++]);
							if (index >= data.Length) break;
						}
						// Text that arrives before any element is dropped; otherwise it becomes
						// the innermost open element's text.
						if (_NodeStack.Count > 0 && _NodeStack.Peek() != null) {
							_NodeStack.Peek().InnerText = Charset.GetString(strbytes.ToArray());
						}
					}
					if (tk == GlobalToken.END && _NodeStack.Count > 0) {
						_NodeStack.Pop();
					}
				} else if (_LocalTokens.ContainsKey(t)) {
					XmlElement element = this.CreateElement(_LocalTokens[t]);
					if (_NodeStack.Count == 0) {
						AppendChild(element);
						_NodeStack.Push(element);
					} else {
						_NodeStack.Peek().AppendChild(element);
						_NodeStack.Push(element);
					}
				}
			}
			return true;
		}

		public void CreateRootNode() {
			if (_NodeStack.Count != 0) {
				return;
			}
			XmlElement node = this.CreateElement("game");
			this.AppendChild(node);
			_NodeStack.Push(node);
		}

		public List<byte> WriteBinaryXml(System.Text.Encoding charset) {
			Charset = charset;
			List<byte> bytes = new List<byte>();
			bytes.AddRange(new byte[] {0x03, 0x01, 0x11, 0x00, 0xff});
			WriteBytes(this.FirstChild, bytes);
			return bytes;
		}

		private bool WriteBytes(XmlNode node, List<byte> bytes) {
			if (node is XmlText) {
				bytes.Add((byte) GlobalToken.STR_I);
				byte[] buf = Charset.GetBytes(node.InnerText);
				if (buf.Length > 0) {
					bytes.AddRange(buf);
				}
				bytes.Add(0);
			} else {
				byte nameByte = Name2Byte(node.Name);
				// An element whose name has no token is skipped along with its subtree; the caller
				// ignores the false and goes on to the next sibling.
				if (nameByte == 0) {
					return false;
				}
				// An element with no children emits nothing, not even its token, so empty elements
				// are absent from the output.
				if (node.ChildNodes.Count > 0) {
					bytes.Add(nameByte);
					foreach (XmlNode child in node.ChildNodes) {
						WriteBytes(child, bytes);
					}
					bytes.Add((byte) GlobalToken.END);
				}
			}
			return true;
		}

		/// <summary>
		/// Local bytes start at 69, so 0 can never be one and marks a name with no token.
		/// </summary>
		private byte Name2Byte(string name) {
			foreach (KeyValuePair<byte, string> kvp in _LocalTokens) {
				if (kvp.Value == name) {
					return kvp.Key;
				}
			}
			return 0;
		}
	}
}
