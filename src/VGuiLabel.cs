/*
 * Draws text in IMGUI either as one GUI.Label when the shared AreOneByteCharacters flag is set, or
 * one character at a time on a fixed grid otherwise. The grid cells are fontSize wide and 1.2 ×
 * fontSize tall, wrap at the rect width and honour only the left-side vertical anchors.
 * CheckOneByteCharacters sets the flag, and AddNewLine word-wraps text for the one-byte case.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;

class VGuiLabel
{
	public static bool AreOneByteCharacters = false;

	public static void Show(Rect startRect, string str, GUIStyle style)
	{
		if (string.IsNullOrEmpty(str)) {
			return;
		}

		// ロード前は_TextRectsがバグるため。
		if (startRect.width == 0.0f) {
			return;
		}

		float textHeight = style.fontSize * 1.2f;
		float textWidth = style.fontSize;
		float x = startRect.x;
		float y = startRect.y;
		int charsPerLine = Math.Max(1, (int)(startRect.width / textWidth));
		// This is only an estimate used for vertical alignment: a 300-wide rect at fontSize 20
		// fits 15 characters, so 40 characters count as 3 lines.
		int lines = str.Length / charsPerLine + 1;
		int lineIndex = 0;
		float offsetX = 0.0f;

		if (AreOneByteCharacters) {
			GUI.Label(startRect, str, style);
			return;
		}

		// hacky
		if (style.alignment == TextAnchor.UpperLeft) {
		} else if (style.alignment == TextAnchor.MiddleLeft) {
			y += (startRect.height - (textHeight * lines)) / 2;
		} else if (style.alignment == TextAnchor.LowerLeft) {
			y += startRect.height - (textHeight * lines);
		}

		GUIStyle narrowStyle = new GUIStyle(style);
		narrowStyle.alignment = TextAnchor.UpperLeft;

		for (int i = 0; i < str.Length; ++i) {
			char character = str[i];

			if (character == '\r') {
				continue;
			}

			if (character == '\n') {
				offsetX = 0.0f;
				lineIndex++;
			} else {
				GUI.Label(
					new Rect {
						x = x + offsetX,
						y = y + (textHeight * lineIndex),
						width = textWidth * 2,
						height = textHeight * 2,
					},
					character.ToString(),
					narrowStyle);
				offsetX += textWidth;
				// Wraps after a character crosses the right edge, so the last glyph on a line can
				// overhang the rect.
				if (offsetX > startRect.width) {
					offsetX = 0.0f;
					lineIndex++;
				}
			}
		}
	}

	public static bool CheckOneByteCharacters(string input)
	{
		if (input == null) {
			return AreOneByteCharacters;
		}

		// Null or very short input leaves the flag as it was.
		if (input.Length <= 2) {
			return AreOneByteCharacters;
		}

		const string PATTERN = @"[\u0001-\u007f]+";
		Regex reg = new Regex(PATTERN);
		Match match = reg.Match(input);

		// The first run of codes 1–127 must cover over 90% of the input: a 20-character string
		// needs a run of at least 19.
		if (match.Success && (input.Length * 0.9f < match.Value.Length)) {
			AreOneByteCharacters = true;
		} else {
			AreOneByteCharacters = false;
		}

		return AreOneByteCharacters;
	}

	public static string AddNewLine(Rect startRect, string input, GUIStyle style)
	{
		// Assumes one-byte glyphs are about half as wide as fontSize: a 200-wide rect at size 20
		// allows 20 characters.
		float charsPerLine = (startRect.width / style.fontSize) * 2;

		string[] words = input.Split(new char[]{
			' '
		});

		string body = string.Empty;
		// Starting at -1 cancels the separating space counted for the first word of the text.
		float charsTotal = -1.0f;

		foreach (string word in words) {
			if (charsPerLine > charsTotal + word.Length + 1) {
				if (body.Length == 0 || body.EndsWith("\n")) {
					body += word;
					charsTotal = word.Length;
				} else {
					body += " " + word;
					charsTotal += word.Length + 1;
				}
			} else {
				body += Environment.NewLine + word;
				charsTotal = word.Length;
			}
		}

		MonoBehaviour.print(body);
		Regex regex = new Regex(@"[^\u0000-\u007F]");
		// Runs after wrapping and logging, removing every non-ASCII character from the result.
		body = regex.Replace(body, string.Empty);
		return body;
	}
}
