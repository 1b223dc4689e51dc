/*
 * Steps through a loaded story sheet by sheet. LoadConfig and then LoadStory move the status to
 * Loaded once the config is ready, and SelectSheet picks a sheet, fills in placeholder words and
 * starts at text 1. Next advances text by text, moving to the sheet's selector at its begin number
 * or to the next sheet at an end text. SwitchChoice leaves a selector for the chosen branch.
 * Passed text is kept as history, and a failed lookup tears the player down to Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calbezo4a
{
	/**
	 * VStoryPlayer(1.0r94-)
	 * Take an action.
	 */
	public class VStoryPlayer
	{
		public enum PlayerStatus
		{
			None,		// nothing
			Loaded,		// initialized
			Playing,	// nowplaying
			Finished,	// interupted
			Error,		// exception
		}

		private Melvemex.GameConfig _Config;
		private VStory _Story = null;
		private VStory.Sheet _Sheet = null;
		/// <summary>
		/// Lines already moved past by Next; the History property adds the current text on top
		/// without changing this list.
		/// </summary>
		private List<string> _History = new List<string>();
		private Melvemex.Log _Log = Melvemex.Log.Singleton();

		public VStoryPlayer()
		{
			Status = PlayerStatus.None;
			Choiced = new Dictionary<string, object>();
		}

		public PlayerStatus Status { get; private set; }

		public bool IsPlaying()
		{
			return (Status == PlayerStatus.Loaded || Status == PlayerStatus.Playing);
		}

		public bool IsFullScreenMode()
		{
			VStory.Text tx = CurrentBand as VStory.Text;
			if (tx == null) {
				return false;
			}
			return (tx.Mode == VStory.Text.ModeType.FullScreen);
		}

		public VStory.IBand CurrentBand { get; private set; }

		public List<String> History
		{
			get {
				List<String> list = new List<String>(_History);	// with copy
				VStory.Text text = CurrentBand as VStory.Text;
				if (text != null) {
					list.Add(String.Join("\n", RemoveNewLineEntries(text.Lines)));
				}
				return list;
			}
		}

		public Dictionary<string, Object> Choiced { get; private set; }	// sheet.No => choice index (1-based)

		public int SheetNo{ get; private set; }

		public int TextNo
		{
			get {
				if (CurrentBand == null) {
					return 0;
				} else if (CurrentBand is VStory.Text) {
					return (CurrentBand as VStory.Text).No;
				} else if (CurrentBand is VStory.Selector) {
					// While a selector is shown, its begin number stands in as the text number.
					return (CurrentBand as VStory.Selector).BeginNo;
				}
				return 0;
			}
		}

		/**
		 * 1.0r40-
		 * 与えられた設定を使用する
		 */
		public void LoadConfig(Melvemex.GameConfig config)
		{
			_Config = config;

			// 使用可能になったのなら、Loadedに遷移する
			if (_Config.IsReady && _Story != null) {
				Status = PlayerStatus.Loaded;
			}

			_Log.Info = _Config.ToString();
		}

		/**
		 * 1.0r40-
		 * 読み込んだストーリを使用する
		 */
		public void LoadStory(VStory story)
		{
			_Story = story;
			// A new story resets recorded choices and history; _Config is read below, so
			// LoadConfig must have been called first.
			Choiced.Clear();
			_History.Clear();

			// 使用可能になったのなら、Loadedに遷移する
			if (_Config.IsReady && _Story != null) {
				Status = PlayerStatus.Loaded;
			}
		}

		/**
		 * 1.0r24-
		 * 再生したいシナリオを先に指定する。
		 */
		public bool SelectSheet(int no)
		{
			if (_Story == null) {
				return false;
			}

			try {
				// A sheet number not in the story, for instance a next_no of 0 when no sheet 0
				// exists, ends playback as Finished and still returns true.
				if (!_Story.Sheets.ContainsKey(no)) {
					TearDown(PlayerStatus.Finished);
					return true;	//エラーじゃないよ。終わり
				}

				_Sheet = _Story.Sheets[no];
				SheetNo = no;

				// replace predetermined words
				foreach (VStory.Text x in _Sheet.Texts.Values) {
					for (int i = 0; i < x.Lines.Length; i++) {
						// Placeholders are replaced in the story's own objects, so the change
						// stays for the rest of this story.
						x.Lines[i] = ReplaceViewNames(x.Lines[i]);
					}
				}
				if (_Sheet.Selector != null) {
					foreach (VStory.Choice x in _Sheet.Selector.Choices) {
						x.Text = ReplaceViewNames(x.Text);
					}
				}

				// initially, first text
				CurrentBand = _Sheet.Texts[1];	// must be 1
				Status = PlayerStatus.Playing;

				return true;

			} catch (Exception e) {
				_Log.Info = "SelectScenario(): err=" + e.Message;
				TearDown(PlayerStatus.Error);	// under exception
			}

			return false;
		}

		// help function
		private string ReplaceViewNames(string input)
		{
			// optimization
			StringBuilder sb = new StringBuilder(input);

			// predetermined
			sb.Replace("[31]", "\n");

			// view_names
			for (int i = 0; i < _Story.ViewNames.Count; i++) {
				// [31] is replaced first, so it always becomes a line break. Each [i] becomes view
				// name i plus a line break, so with names Aya and Ken, [1]Hi becomes Ken, a
				// newline, then Hi.
				sb.Replace("[" + i + "]", _Story.ViewNames[i] + "\n");
			}

			sb.Replace("[USER_FIRST_NAME]", _Config.UserFirstName);
			sb.Replace("[USER_LAST_NAME]", _Config.UserLastName);

			return sb.ToString();
		}

		/**
		 * 1.0r33-
		 */
		private void TearDown(PlayerStatus s)
		{
			_Log.Info = "TearDown(): status=" + s;

			SheetNo = 0;
			CurrentBand = null;
			Status = s;

			// With the story dropped, SelectSheet returns false until LoadStory is called again.
			_Story = null;	// free story object
		}

		/**
		 * 1.0r33-
		 * ストーリ再生完了したので終了する
		 */
		public void TearDownByFinish()
		{
			TearDown(PlayerStatus.Finished);
		}

		/**
		 * 1.0r33-
		 * ストーリ選択に戻る等、強制的に終了する
		 */
		public void TearDownByForce()
		{
			TearDown(PlayerStatus.None);
		}

		/**
		 * 1.0r30-
		 * 選択肢を切り替える
		 */
		public bool SwitchChoice(int index)
		{
			if (_Sheet.Selector == null) {
				return false;
			}

			String no = SheetNo.ToString();
			// Only the first choice per sheet is kept, as a 1-based string, e.g. index 2 on sheet
			// 5 stores "3" under "5".
			if (!Choiced.ContainsKey(no)) {
				Choiced.Add(no, (index + 1).ToString());
			}

			// index must be valid for Choices and its NextTextNo must exist in the sheet's texts;
			// nothing here catches the exception otherwise.
			VStory.Choice choice = _Sheet.Selector.Choices[index];
			CurrentBand = _Sheet.Texts[choice.NextTextNo];
			// The override is written into the story's sheet, so the end text of this branch leads
			// to the chosen sheet.
			if (choice.NextSheetNo > 0) {
				_Sheet.NextNo = choice.NextSheetNo;	// change next sheet
			}

			_Log.Info = "SwitchChoice(): " + SheetNo + "=" + index;

			return true;
		}

		/**
		 * Next(1.0r28-38)
		 * シートにある次のバンドを再生する
		 */
		public VStory.IBand Next()
		{
			try {
				// テキストで終了、テキスト継続、セレクタへの遷移
				if (CurrentBand is VStory.Text) {
					VStory.Text text = CurrentBand as VStory.Text;

					string[] lines = RemoveNewLineEntries(text.Lines);
					if (lines.Length > 0) {
						_History.Add(String.Join("\n", lines));
					}

					// 終了判定
					if (text.IsEnd) {
						// At an end text the next sheet starts at its text 1, or playback finishes
						// if that sheet does not exist.
						SelectSheet(_Sheet.NextNo);
						return CurrentBand;	// text or selector
					}

					// バンド番号でセットする、Vaplのバンド番号は、最初のバンドは0ではなく1なので揃える
					int no = text.No;
					// Text 3 with a selector whose BeginNo is 3 shows the selector next; otherwise
					// text 4 follows, and a missing text 4 throws and tears down to Error.
					if (_Sheet.Selector != null && _Sheet.Selector.BeginNo == no) {	// next choices
						CurrentBand = _Sheet.Selector;
					} else {
						CurrentBand = _Sheet.Texts[no + 1];
					}

				} else if (CurrentBand is VStory.Selector) {
					// external
				}

			} catch (Exception e) {
				_Log.Info = "Next(): " + e.Message;
				TearDown(PlayerStatus.Error);	// under exception
			}

			return CurrentBand;
		}

		private string[] RemoveNewLineEntries(string[] lines)
		{
			string joint = String.Join("\n", lines);
			// Splitting the joined lines on both break characters drops empty pieces, so "a",
			// blank, "b" and "" become just "a" and "b".
			return joint.Split(new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
