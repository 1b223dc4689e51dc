/*
 * Steps through a story piece by piece and exposes what should be shown or played at each point.
 * Load enters sheet 1. Entering any sheet rewrites name placeholders, chains the sheet's pieces
 * with SetNext and resets EndJump, and each label seek appends the target piece to _HistoryUnits.
 * Next moves _HistoryUnitIndex forward and pulls a new piece from _HeadPointer only at the end of
 * the history; Back moves the index back through pieces already visited. Both clear the current
 * media and replay the piece's parent block and then the piece. A pending CurrentSelector blocks
 * both until SelectChoice jumps to the chosen label.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Melvemex;

namespace Cyvanor
{
    /// <summary>
    /// VStoryを再生します。
    /// </summary>
    public class Player
    {
        /// <summary>
        /// プレイヤーの状態です。
        /// </summary>
        public enum StatusType { None, Playing, Finished, Error };
        /// <summary>
        /// 再生の内容です。
        /// </summary>
        private enum PlayType { ForwardNew, BackwardPlayed, ForwardPlayed };

        /// <summary>
        /// プレイヤーの状態です。
        /// </summary>
        public StatusType Status { get; private set; }

        /// <summary>
        /// ヒストリです。
        /// </summary>
        public List<string> History
        {
            get
            {
                List<string> results = new List<string>();
                foreach (ArticlePiece piece in _HistoryUnits) {
                    // The list is rebuilt from _HistoryUnits on every get. Only pieces with a
                    // non-empty text contribute, each as speaker and message on two lines.
                    ArticleText text = piece.Search<ArticleText>() as ArticleText;
                    if (text == null || String.IsNullOrEmpty(text.Message)) continue;
                    results.Add(text.Speaker + Environment.NewLine + text.Message);
                }
                return results;
            }
        }

        /// <summary>
        /// 選択肢で選択した結果を取ります。
        /// </summary>
        public Dictionary<string, object> Choiced { get; private set; }

        /// <summary>
        /// バックトレースによって非可逆な削除が発生したのでクリーニングを要します。
        /// </summary>
        public bool NeedToClean { get; private set; }
        
        /// <summary>
        /// 現在表示するべき文章です。
        /// </summary>
        public ArticleText CurrentText { get; private set; }
        /// <summary>
        /// 現在表示するべき画像のリストです。
        /// </summary>
        public ArticleImage[] CurrentImages { get; private set; }
        /// <summary>
        /// 現在再生するべき紙吹雪の画像です。
        /// </summary>
        public ArticleImage ParticlesImage { get; private set; }
        /// <summary>
        /// 現在再生するべき音楽です。
        /// </summary>
        public ArticleSound BgmMainSound { get; private set; }
        /// <summary>
        /// 現在再生するべき音楽（サブ）です。
        /// </summary>
        public ArticleSound BgmSubSound { get; private set; }
        /// <summary>
        /// 現在処理中の選択肢です。
        /// </summary>
        public ArticleSelector CurrentSelector { get; private set; }
        /// <summary>
        /// 現在処理中のカメラ演出です。
        /// </summary>
        public ArticleCamera CurrentCamera { get; private set; }
        /// <summary>
        /// 現在処理中の動画です。
        /// </summary>
        public ArticleMovie CurrentMovie { get; private set; }
        /// <summary>
        /// 終了解析のためのジャンプ情報です。
        /// </summary>
        public ActJump EndJump { get; private set; }

        public Player()
        {
            // Holds one image slot per FarType value; RetrieveBlock indexes it by (int)fix.Far.
            CurrentImages = new ArticleImage[Enum.GetValues(typeof(FarType)).Length];
            Status = StatusType.None;
            Choiced = new Dictionary<string, object>();
        }

        public void SetConfig(GameConfig config)
        {
            this._Config = config;
        }

        /// <summary>
        /// 読み込んだゲームです。
        /// </summary>
        private VStory4 _Story;
        /// <summary>
        /// ゲームの設定です。
        /// </summary>
        private GameConfig _Config;
        /// <summary>
        /// 現在処理中のシートです。
        /// </summary>
        Sheet CurrentSheet;
        /// <summary>
        /// 現在処理中のアーティクルです。
        /// </summary>
        ArticlePiece _HeadPointer;
        /// <summary>
        /// History参照のためのリストです。
        /// </summary>
        List<ArticlePiece> _HistoryUnits = new List<ArticlePiece>();
        /// <summary>
        /// _HistoryUnits参照のインデックスです。
        /// </summary>
        int _HistoryUnitIndex;

        /// <summary>
        /// 現在の進行状態を文章で返します。
        /// </summary>
        public string CurrentPointerString
        {
            get
            {
                // Example: sheet 2, head piece labelled "a", index 3 with 5 visited pieces gives
                // "2.a[3/5]".
                return (CurrentSheet != null ? CurrentSheet.Number.ToString() : "0") + "." + (_HeadPointer != null ? _HeadPointer.Label : "NULL") +
                    "[" + _HistoryUnitIndex + "/" + _HistoryUnits.Count + "]";
            }
        }

        /// <summary>
        /// VStoryを読み込み処理開始するように準備します。
        /// </summary>
        /// <param name="story"></param>
        /// <returns></returns>
        public bool Load(VStory4 story)
        {
            _Story = story;
            Choiced.Clear();
            // SetConfig must have run before this, because entering a sheet calls ReplaceNames,
            // which reads _Config. The null label makes the first piece of the sheet the head and
            // the first history entry.
            JumpToSheet(1);
            // False means sheet 1 is missing or holds no piece that SearchLabel finds.
            if (_HeadPointer == null) return false;
            return true;
        }
        /// <summary>
        /// 現在の再生機能を初期化します。
        /// </summary>
        public void ClearUnits()
        {
            // Resets only what is presented; EndJump, history and the pointer are left alone.
            CurrentSelector = null;
            for (int i = 0; i < CurrentImages.Length; i++) CurrentImages[i] = null;
            ParticlesImage = null;
            BgmMainSound = null;
            BgmSubSound = null;
            CurrentCamera = null;
            CurrentText = null;
            CurrentMovie = null;
        }

        /// <summary>
        /// ストーリーを先へ進めます。
        /// </summary>
        /// <returns></returns>
        public bool Next()
        {
            try {
                // While a selector is pending, only SelectChoice can move the story.
                if (CurrentSelector != null) return false;
                // A lost sheet or pointer, after the story ends or a failed jump, turns the player
                // idle.
                if (CurrentSheet == null || _HeadPointer == null) Status = StatusType.None;
                if (Status == StatusType.None || Status == StatusType.Finished) return false;
                // Set again below when this step enters another sheet.
                NeedToClean = false;
                // Example: with 4 history entries and index 3, the index becomes 4 and
                // PullNextPiece appends a fifth piece.
                _HistoryUnitIndex++;
                if (_HistoryUnits.Count <= _HistoryUnitIndex)
                    PullNextPiece();
                // Nothing was appended, for example when the story ended; the index is left one
                // past the last entry.
                if (_HistoryUnits.Count <= _HistoryUnitIndex) return false;

                ClearUnits();
                PlayType play = PlayType.ForwardNew;
                // ForwardPlayed re-shows a piece reached before a Back, so its jumps and selectors
                // are not run again as they would be for ForwardNew.
                if (_HistoryUnitIndex < (_HistoryUnits.Count - 1)) play = PlayType.ForwardPlayed;
                ArticlePiece piece = _HistoryUnits[_HistoryUnitIndex];
                // The parent block's units are applied first and the piece's own units second, so
                // the piece overrides settings it shares with its block.
                RetrieveBlock(piece.GetParent() as ArticleBlock, play);
                RetrieveBlock(piece, play);
                return true;
            }
            catch (Exception ex) {
                Log.Singleton().Error = "Player.Next(): " + ex.Message + " pointer=" + CurrentPointerString + "@ " + ex.StackTrace;
                Status = StatusType.Error;
                return false;
            }
        }
        
        /// <summary>
        /// ストーリーを前に戻します。
        /// </summary>
        /// <returns>戻せたかどうか</returns>
        public bool Back()
        {
            try {
                if (CurrentSelector != null) return false;
                if (CurrentSheet == null || _HeadPointer == null) Status = StatusType.None;
                if (Status == StatusType.None || Status == StatusType.Finished) return false;
                int nextIndex = _HistoryUnitIndex - 1;
                if (nextIndex < 0) return false;
                ArticlePiece piece = _HistoryUnits[nextIndex];
                // Going back onto a piece that holds a selector is refused, so a choice is never
                // offered again by stepping backwards.
                if (piece.Search<ArticleSelector>() != null) return false;
                
                ClearUnits();
                // Going back restores only text and fixed images, so whatever else the later
                // pieces showed has to be cleaned from the view.
                NeedToClean = true;
                // BackwardPlayed never runs jumps or sets a selector, so going back never changes
                // the sheet.
                RetrieveBlock(piece.GetParent() as ArticleBlock, PlayType.BackwardPlayed);
                RetrieveBlock(piece, PlayType.BackwardPlayed);
                // Set only after both replays succeed, so an exception leaves the position
                // unchanged.
                _HistoryUnitIndex = nextIndex;
                return true;
            }
            catch (Exception ex) {
                Log.Singleton().Error = "Player.Back(): " + ex.Message + "@ " + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// _HeadPointerを次のarticlePieceに進めます。
        /// </summary>
        private void PullNextPiece()
        {
            // GetNext follows the links PreparePieceFlow made. Past the sheet's last piece the
            // next sheet number is entered, and SeekLabel there appends that sheet's first piece
            // to the history itself.
            _HeadPointer = _HeadPointer.GetNext() as ArticlePiece;
            if (_HeadPointer == null) {
                JumpToSheet(CurrentSheet.Number + 1);
                return;
            }
            _HistoryUnits.Add(_HeadPointer);
        }

        /// <summary>
        /// ブロックを再生します。。
        /// </summary>
        /// <param name="block">再生するブロック</param>"
        /// <param name="play">プレイの種類</param>
        private void RetrieveBlock(ArticleBlock block, PlayType play)
        {
            if (block == null) return;
            foreach (Unit unit in block.Units) {
                if (play == PlayType.BackwardPlayed) {
                    if (unit is ArticleText) {
                        ArticleText text = unit as ArticleText;
                        CurrentText = text.Clone();
                    }
                    else if (unit is ArticleImage) {
                        ArticleImage image = unit as ArticleImage;
                        // 削除しないとならないやつ
                        foreach (Unit uu in image.Units) {
                            ActFix fix = uu as ActFix;
                            if (fix != null) {
                                // Each ActFix puts a clone of the image, with a clone of that fix
                                // added, into the slot for fix.Far; an image with several fixes
                                // fills several slots.
                                ArticleImage clone = image.Clone();
                                clone.UnitsAdd(fix.Clone());
                                CurrentImages[(int)fix.Far] = clone;
                            }
                        }
                    }
                }
                else if (play == PlayType.ForwardNew || play == PlayType.ForwardPlayed) {
                    if (unit is ArticleText) {
                        CurrentText = unit as ArticleText;
                    }
                    else if (unit is ArticleImage) {
                        ArticleImage image = unit as ArticleImage;
                        // 描画するやつ
                        foreach (Unit uu in image.Units) {
                            ActFix fix = uu as ActFix;
                            if (fix != null) {
                                // The same image object can fill several slots and also become
                                // ParticlesImage.
                                CurrentImages[(int)fix.Far] = image;
                            }
                            // 紙吹雪
                            ActParticles particles = uu as ActParticles;
                            if (particles != null) {
                                ParticlesImage = image;
                            }
                        }
                    }
                    else if (unit is ArticleSound) {
                        ArticleSound sound = unit as ArticleSound;
                        ActFar far = sound.Search<ActFar>() as ActFar;
                        // A sound with an ActFar other than BACK goes to the sub channel. No
                        // ActFar, or BACK, means the main channel.
                        if (far != null && far.Far != TinyFarType.BACK) BgmSubSound = sound;
                        else BgmMainSound = sound;
                    }
                    else if (unit is ArticleCamera) {
                        CurrentCamera = unit as ArticleCamera;
                    }
                    else if (unit is ArticleMovie) {
                        CurrentMovie = unit as ArticleMovie;
                    }

                    if (unit is ArticleSelector) {
                        CurrentSelector = unit as ArticleSelector;
                    }
                    else if (unit is ActJump && play == PlayType.ForwardNew) {
                        ActJump jump = unit as ActJump;
                        if (jump.Switch == SwitchType.END) jump.Merge(EndJump);
                        // JumpToLabel replays the target piece and appends it to the history; the
                        // loop then goes on applying this block's remaining units on top.
                        JumpToLabel(jump);
                    }
                }
            }
        }

        /// <summary>
        /// シート上のArticlePieceをすべて辿れるようにします。
        /// </summary>
        private void PreparePieceFlow()
        {
            // Links, in order and across block boundaries, every piece that is a direct child of a
            // top-level block. Example: blocks B1{p1,p2} and B2{p3} give p1→p2→p3.
            ArticlePiece tail = null;
            foreach (Unit child in CurrentSheet.Units) {
                ArticleBlock block = child as ArticleBlock;
                if (block == null) continue;
                foreach (Unit kid in block.Units) {
                    ArticlePiece piece = kid as ArticlePiece;
                    if (piece == null) continue;
                    if (tail != null)
                        tail.SetNext(piece);
                    tail = piece;
                }
            }
        }

        /// <summary>
        /// 指定されたシートを読み込んで準備をします。
        /// </summary>
        /// <param name="number">シート番号</param>
        private void SeekSheet(int number)
        {
            // Entering a sheet, or failing to, means the view has to be cleaned.
            NeedToClean = true;
            // A missing sheet number is how the story ends: Status becomes Finished and the
            // pointer is dropped.
            if (!_Story.Sheets.ContainsKey(number)) {
                CurrentSheet = null;
                _HeadPointer = null;
                Status = StatusType.Finished;
                return;
            }
            CurrentSheet = _Story.Sheets[number];
            // Replacement writes back into the story's own units, so a sheet entered again finds
            // its placeholders already replaced.
            foreach (Unit unit in CurrentSheet.Units) {
                ReplaceUnitNames(unit);
            }
            PreparePieceFlow();
            // By default an END jump goes on to the following sheet; SelectChoice can change
            // ToSheet.
            EndJump = new ActJump() { ToSheet = number + 1, ToLabel = null };
            Status = StatusType.Playing;
        }

        /// <summary>
        /// 指定されたラベルまで進める処理をします。
        /// </summary>
        /// <param name="label">シートラベル</param>
        private void SeekLabel(string label)
        {
            // A null label selects the first piece of the sheet. An unknown label leaves
            // _HeadPointer null, which Next and Back treat as idle.
            _HeadPointer = SearchLabel(CurrentSheet, label);
            if (_HeadPointer == null) return;
            ClearUnits();
            RetrieveBlock(_HeadPointer.GetParent() as ArticleBlock, PlayType.ForwardNew);
            RetrieveBlock(_HeadPointer, PlayType.ForwardNew);
            _HistoryUnits.Add(_HeadPointer);
            // Pointing at the newly appended entry makes the next call to Next pull a fresh piece.
            _HistoryUnitIndex = _HistoryUnits.Count - 1;
        }

        /// <summary>
        /// インスタンスを破棄します。
        /// </summary>
        public void Destroy()
        {
            _Story = null;
            CurrentSheet = null;
            _HeadPointer = null;
            Status = StatusType.None;
            _HistoryUnits.Clear();
            _HistoryUnitIndex = 0;
            ClearUnits();
        }
        /// <summary>
        /// ゲームの条件にあわせて名前文字列を書き換える。
        /// </summary>
        /// <param name="unit">文字列を含むユニット</param>
        private void ReplaceUnitNames(Unit unit)
        {
            // Walks the whole unit tree depth-first, rewriting speaker, message and choice text in
            // place.
            ArticleText text = unit as ArticleText;
            if (text != null) {
                text.Speaker = ReplaceNames(text.Speaker);
                text.Message = ReplaceNames(text.Message);
            }
            ArticleChoice choice = unit as ArticleChoice;
            if (choice != null) {
                choice.Text = ReplaceNames(choice.Text);
            }
            foreach (Unit child in unit.Units) {
                ReplaceUnitNames(child);
            }
        }

        /// <summary>
        /// [数]の部分を置き換えて返します。
        /// </summary>
        /// <param name="text">置き換えたい文字列</param>
        /// <returns>置き換わった文字列</returns>
        private string ReplaceNames(string text)
        {
            // A StringBuilder created from null starts empty, so a null field comes back as an
            // empty string.
            StringBuilder build = new StringBuilder(text);
            // スピーカー名 [数]
            build.Replace("[31]", string.Empty);
            for (int i = 0; i < _Story.SpeakerNames.Count; i++) {
                // Appending string.Empty turns a null name into "". The brackets keep "[1]" from
                // matching inside "[10]". Example: with SpeakerNames {"X","Y"}, "[1]: hi[31]"
                // becomes "Y: hi".
                build.Replace("[" + i + "]", _Story.SpeakerNames[i] + string.Empty);
            }
            build.Replace("[USER_FIRST_NAME]", _Config.UserFirstName);
            build.Replace("[USER_LAST_NAME]", _Config.UserLastName);
            return build.ToString();
        }

        /// <summary>
        /// 選択モードの時に、どの番号の選択肢を選んだのかを選択します。
        /// </summary>
        /// <param name="number">選択した番号</param>
        public void SelectChoice(int number)
        {
            // Ignored unless a selector is pending.
            if (CurrentSelector == null) return;
            try {
                // An index outside the selector's units throws into the catch below. A unit that
                // is not an ArticleChoice gives null, which throws when its fields are read.
                ArticleChoice choice = CurrentSelector.Units[number] as ArticleChoice;
                // Cleared before the jump, so a selector in the target piece stays pending.
                CurrentSelector = null;
                string label = CurrentSheet.Number.ToString();
                // Only the first choice for each sheet number is kept, stored 1-based: picking
                // index 0 on sheet 3 records "3" → "1".
                if (!Choiced.ContainsKey(label)) Choiced.Add(label, (number + 1).ToString());
                JumpToLabel(new ActJump() { ToSheet = choice.ToSheet, ToLabel = choice.ToLabel });
                // Applied after the jump because entering a new sheet resets EndJump; the override
                // then decides where that sheet's END jump leads.
                if (choice.ToNextSheet > 0) EndJump.ToSheet = choice.ToNextSheet;
            }
            catch (Exception ex) {
                Log.Singleton().Error = "Player.SelectChoice(): " + ex.Message + "@ " + ex.StackTrace;
                Status = StatusType.Error;
                CurrentSheet = null;
                // Cleared on failure too, so Next and Back are not left blocked.
                CurrentSelector = null;
            }
        }

        /// <summary>
        /// 指定したシートへジャンプします。
        /// </summary>
        /// <param name="number">シート番号</param>
        public void JumpToSheet(int number)
        {
            JumpToLabel(new ActJump() { ToSheet = number, ToLabel = null });
        }
        /// <summary>
        /// シートのラベルへジャンプします。
        /// </summary>
        /// <param name="jump">飛ばし情報</param>
        public void JumpToLabel(ActJump jump)
        {
            try {
                Log.Singleton().Info = "Player.JumpToLabel(): " + jump.ToSheet + "." + jump.ToLabel;
                // A ToSheet of 0, or the current sheet's number, stays in the current sheet and
                // only seeks the label. With no current sheet, the given number is always sought.
                if (CurrentSheet == null || (jump.ToSheet > 0 && CurrentSheet.Number != jump.ToSheet)) SeekSheet(jump.ToSheet);
                if (CurrentSheet == null) return;
                SeekLabel(jump.ToLabel);
            }
            catch (Exception ex) {
                Log.Singleton().Error = "Player.JumpToLabel(): " + ex.Message + "@ " + ex.StackTrace;
                Status = StatusType.Error;
                CurrentSheet = null;
                _HeadPointer = null;
            }
        }

        /// <summary>
        /// 指定したラベルを探索します。
        /// </summary>
        /// <param name="unit">探索エリア</param>
        /// <param name="label">ラベル名</param>
        /// <returns>ラベルが含まれるユニット</returns>
        private ArticlePiece SearchLabel(Unit unit, string label)
        {
            // Depth-first over blocks; children that are not blocks are skipped.
            foreach (Unit child in unit.Units) {
                if (!(child is ArticleBlock)) continue;
                ArticleBlock block = child as ArticleBlock;
                if (block is ArticlePiece) {
                    ArticlePiece piece = block as ArticlePiece;
                    // A null label matches the first piece found. Pieces themselves are not
                    // searched inside.
                    if (label == null || label == piece.Label) return piece;
                }
                else {
                    // When a nested block carries the wanted label, the search continues inside it
                    // with null, so the first piece within that block is returned. Example: label
                    // "b" on block B{p1,p2} returns p1.
                    ArticlePiece found = SearchLabel(block, label == block.Label ? null : label);
                    if (found != null) return found;
                }
            }
            return null;
        }
    }

}
