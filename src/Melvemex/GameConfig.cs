/*
 * Holds the settings exchanged between the host and this library and moves them to and from JSON
 * dictionaries. Factory or Parse fill the fields from a dictionary and treat missing keys as
 * unset; Merge overlays another config's set values onto this one; ToJson writes back only the
 * fields that carry a value. Tri-state flags use Tribool, whose NONE means not provided, so Merge
 * and ToJson can skip them. CheckRemarketing sets two static reporting flags, and IsDebug looks at
 * the base URL and the Android package name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Melvemex
{
    /// <summary>
    /// ゲームの設定とOFFCON間の通信
    /// </summary>
    ///
    /// [offcon -> libのパラメータ]
    /// レイアウト       width="960" height="697"
    /// ディレクトリ     temp_dir
    /// サーバ           domain
    /// 原作ゲームID     dlap_uid="1X999999991"
    /// 画面の伸ばし方   display_fit="width"
    /// 画像フォルダ     gstory_type_id="stage0001"
    /// シナリオ         scenario_id="0001"
    /// 選択セリフID     choice_answer="2"
    ///
    /// [libからoffconへ]
    /// 次のシナリオID   next_scenario_id="0002"
	/// 原作ID           next_gstory_type_id="stage0002"
	/// クリアしたか     clear_flag="1"
	/// free play 終了   free_play_end_flag="1"
	/// play 終了        scenario_play_end_flag="1"
    /// 戻り先ビュー     return_view_name="select_scenario"
    /// エラーが起きたか error_code="1"
    /// clearDialog      clear_dialog_type="0"
    ///
    public struct GameConfig
    {
        public enum DisplayFitCode
        {
            NONE,
            WIDTH,
            HEIGHT,
            WIDTH_HEIGHT
        }
        /// <summary>
        /// NONE is 0, which is also the value in a zero-initialized struct, so an unparsed flag
        /// reads as not provided; FALSE is -1, not 0.
        /// </summary>
        public enum Tribool
        {
            NONE = 0,
            TRUE = 1,
            FALSE = -1
        }
        //CGIパス
        public const string PLAY_CHECK_CGI = "cgi-bin/appli/appli_user_play_check.cgi";
        public const string FOLLOW_SCENARIO_CGI = "cgi-bin/appli/appli_get_follow_scenario.cgi";
        public const string REPORT_ERROR_CGI = "cgi-bin/appli/appli_errorreport_handler.cgi";
        public const string STORY_CGI = "dl/gstory/{0}/script/{1}.bytes";
        //オフコンからlibへの通信キー定義
        public const string TEMP_DIR = "temp_dir";
        public const string DOMAIN_PARAM = "domain";
        public const string DLAP_UID_PARAM = "dlap_uid";
        public const string DISPLAY_FIT_PARAM = "display_fit";
        public const string GSTORY_TYPE_PARAM = "gstory_type_id";
        public const string SCENARIO_PARAM = "scenario_id";
        //libとオフコン間の通信キー定義
        public const string CHOICE_PARAM = "choice_answer";
        public const string NEXT_SCENARIO_PARAM = "next_scenario_id";
        public const string FOLLOWING_NEXT_SCENARIO_PARAM = "following_next_scenario_id";
        public const string NEXT_SEASON_PARAM = "next_season_id";
        public const string NEXT_GENRE_PARAM = "next_genre_id";
        public const string NEXT_GSTORY_TYPE_PARAM = "next_gstory_type_id";
        public const string NEXT_FREE_PLAY_PARAM = "next_free_play_flag";
        public const string CLEAR_PARAM = "clear_flag";
        public const string FREE_PLAY_END_PARAM = "free_play_end_flag";
        public const string SCENARIO_PLAY_END_PARAM = "scenario_play_end_flag";
        public const string RETURN_VIEW_PARAM = "return_view_name";
        public const string ONE_END_CLEAR_PARAM = "one_end_clear_flag";
        public const string BANNER_RELEASE_PARAM = "banner_release_flag";
        public const string MOVIE_FILE_PARAM = "movie_file_name";
        public const string SECRET_ALERT_PARAM = "secret_alert_flag";
        public const string SECRET_ALERT_GSTORY_TYPE_ID = "secret_alert_gstory_type_id";
        public const string END_TIPS_DISPLAY_PARAM = "end_tips_display_flag";
        public const string CLEAR_DIALOG_PARAM = "clear_dialog_type";
        public const string SECRET_DIALOG_PARAM = "secret_dialog_type";
        public const string FIRST_NAME_PARAM = "first_name";
        public const string LAST_NAME_PARAM = "last_name";
        public const string ENABLE_BGM_PARAM = "bgm_flag";
        public const string SCORE_PARAM = "score";
        public const string BRANCH_PARAM = "branch_score";
        public const string ERROR_PARAM = "error_code";
        public const string ERROR_REPORT_PARAM = "stack_traces";
        //　メーカーのリマーケティングタグの事件もここにしておくよ。
        public static bool IsReportFreePlayEnd{ get; set; }
        /// <summary>
        /// Both report flags are static, so they hold whatever the most recent CheckRemarketing
        /// call set and are shared by every config.
        /// </summary>
        public static bool IsReportPrologueEnd{ get; set; }

		/// <summary>
		/// Only the GameConfig(bool) constructor sets this; a config made with new GameConfig() or
		/// Factory keeps it null, which string concatenation and String.Join treat as empty.
		/// </summary>
		public readonly string LINE_BREAK;

        /// <summary>
        /// Becomes true after Parse or after a Merge from a ready config; Merge ignores any config
        /// whose IsReady is false.
        /// </summary>
        public bool IsReady;
        public int Width;
        public int Height;
        public string TempDir;
        public string BaseUrl;
        public string SrcBaseUrl;
        public string DlapUid;
        public DisplayFitCode DisplayFit;
        public string GstoryTypeId;
        public string ScenarioId;
        public string NextScenarioId;
        public string NextSeasonId;
        public string NextGenreId;
        public string NextGstoryTypeId;
        public Tribool IsNextFreePlay;
        public Tribool IsClear;
        public Tribool IsFreePlayEnd;
        public Tribool IsPlayEnd;
        public string ReturnViewId;
        public Tribool IsOneEndClear;
        public Tribool IsBannerRelease;
        public string MovieFile;
        public Tribool IsSecretRelease;
        public Tribool IsSecretAlert;
        public string SecretAlertGstoryTypeId;
        public Tribool IsEndTipsDisplay;
        public int ClearDialogNumber;
        public int SecretDialogNumber;
        public string Error;
        public string VersionInfo;
        public string UserFirstName;
        public string UserLastName;
        public Tribool EnableBgm;
        /// <summary>
        /// int.MinValue marks a score that was not given, and Parse uses the same marker when the
        /// key is missing.
        /// </summary>
        public int Score;
        public int BranchScore;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isReady"></param>
        public GameConfig(bool isReady)
        {
            // This constructor sets explicit defaults, unlike new GameConfig(), which leaves every
            // field zero or null (for example DisplayFit NONE and Score 0).
            LINE_BREAK = System.Environment.NewLine;
            IsReady = isReady;
            Width = 0;
            Height = 0;
            TempDir = null;
            BaseUrl = null;
            DlapUid = null;
            DisplayFit = DisplayFitCode.WIDTH;
            GstoryTypeId = null;
            ScenarioId = null;
            NextScenarioId = null;
            NextSeasonId = null;
            NextGenreId = null;
            NextGstoryTypeId = null;
            ReturnViewId = null;
            EnableBgm = Tribool.NONE;
            IsNextFreePlay = Tribool.NONE;
            IsClear = Tribool.NONE;
            IsFreePlayEnd = Tribool.NONE;
            IsPlayEnd = Tribool.NONE;
            IsOneEndClear = Tribool.NONE;
            IsBannerRelease = Tribool.NONE;
            MovieFile = null;
            IsSecretRelease = Tribool.NONE;
            IsSecretAlert = Tribool.NONE;
            SecretAlertGstoryTypeId = null;
            IsEndTipsDisplay = Tribool.NONE;
            ClearDialogNumber = 0;
            SecretDialogNumber = 0;
            Error = null;
            VersionInfo = null;
            UserFirstName = null;
            UserLastName = null;
            SrcBaseUrl = null;
            Score = int.MinValue;
            BranchScore = 0;
        }

        /// <summary>
        /// 今のインスタンスのコビーを作る。
        /// </summary>
        /// <returns></returns>
        public GameConfig Clone()
        {
            // Copies all fields into a new struct, and string fields share the same immutable
            // strings.
            return (GameConfig)MemberwiseClone();
        }

        public override string ToString()
        {
            // _PackageName stays null until IsDebug has run once, and a null value prints as
            // empty.
            return
                "base_url=" + BaseUrl + ", src_url=" + SrcBaseUrl + ", width=" + Width + ", height=" + Height + ", fit=" + DisplayFit + LINE_BREAK +
                "\tdlap=" + DlapUid + ", type=" + GstoryTypeId + ", scenario=" + ScenarioId + ", next_type=" + NextGstoryTypeId + ", next_scenario=" + NextScenarioId + LINE_BREAK +
                "\tclear=" + IsClear + ", free_play_end=" + IsFreePlayEnd + ", play_end=" + IsPlayEnd + ", bgm=" + EnableBgm + ", score=" + Score + "/" + BranchScore + LINE_BREAK +
				"\ttemp_dir=" + TempDir + ", return_view=" + ReturnViewId + ", package=" + _PackageName;
        }

        /// <summary>
        /// tempフォルダにあるmp3ファイルの一覧を返す
        /// </summary>
        /// <returns></returns>
        public string GetAudioFiles()
        {
            // Lists only mp3 files directly in TempDir, as full paths joined by LINE_BREAK;
            // Directory.GetFiles throws if TempDir is null or does not exist.
            string[] files = Directory.GetFiles(TempDir, "*.mp3");

            return "audio_files=" + String.Join(LINE_BREAK, files);
        }

        /// <summary>
        /// シナリオに関する値を捨てる。
        /// </summary>
        public void ClearScenario()
        {
            // User names, BGM, score, TempDir, the URLs and IsSecretAlert are not touched here.
            GstoryTypeId = null;
            ScenarioId = null;
            ReturnViewId = null;
            // Error becomes "0", so ToJson then writes error_code "0" instead of leaving the key
            // out.
            Error = "0";

            NextGstoryTypeId = null;
            NextScenarioId = null;
            NextSeasonId = null;
            NextGenreId = null;
            // Flags are set to FALSE, not NONE, so after clearing, ToJson writes them as "0" and
            // Merge copies them over the target's values.
            IsNextFreePlay = Tribool.FALSE;
            IsClear = Tribool.FALSE;
            IsFreePlayEnd = Tribool.FALSE;
            IsPlayEnd = Tribool.FALSE;
            IsOneEndClear = Tribool.FALSE;
            IsBannerRelease = Tribool.FALSE;

            MovieFile = null;
            IsSecretRelease = Tribool.FALSE;

            SecretAlertGstoryTypeId = null;
            IsEndTipsDisplay = Tribool.FALSE;
            ClearDialogNumber = 0;
            SecretDialogNumber = 0;
        }

        /// <summary>
        /// 自分をJSONにして返す
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Only the DLAP, scenario and flag fields are written, each key at most once. Empty
            // strings and NONE flags are left out, so IsClear TRUE gives "clear_flag":"1" while
            // NONE gives no key.
            var dic = new Dictionary<string, object>();
            AssignToDictionary(dic, DLAP_UID_PARAM, DlapUid);
            AssignToDictionary(dic, GSTORY_TYPE_PARAM, GstoryTypeId);
            AssignToDictionary(dic, SCENARIO_PARAM, ScenarioId);
            AssignToDictionary(dic, NEXT_SCENARIO_PARAM, NextScenarioId);
            AssignToDictionary(dic, NEXT_SEASON_PARAM, NextSeasonId);
            AssignToDictionary(dic, NEXT_GENRE_PARAM, NextGenreId);
            AssignToDictionary(dic, NEXT_GSTORY_TYPE_PARAM, NextGstoryTypeId);
            AssignToDictionary(dic, NEXT_FREE_PLAY_PARAM, IsNextFreePlay);
            AssignToDictionary(dic, CLEAR_PARAM, IsClear);
            AssignToDictionary(dic, FREE_PLAY_END_PARAM, IsFreePlayEnd);
            AssignToDictionary(dic, SCENARIO_PLAY_END_PARAM, IsPlayEnd);
            AssignToDictionary(dic, RETURN_VIEW_PARAM, ReturnViewId);
            AssignToDictionary(dic, ONE_END_CLEAR_PARAM, IsOneEndClear);
            AssignToDictionary(dic, BANNER_RELEASE_PARAM, IsBannerRelease);
            AssignToDictionary(dic, MOVIE_FILE_PARAM, MovieFile);
            AssignToDictionary(dic, ERROR_PARAM, Error);
            return Util.MiniJson.Serialize(dic);
        }

        /// <summary>
        /// JSONをパースして情報をセットする。
        /// </summary>
        /// <param name="jsonstr"></param>
        public void Parse(string jsonstr)
        {
            // A string that does not deserialize to a Dictionary<string, object> becomes null,
            // which Parse(Dictionary) ignores.
            Parse(Util.MiniJson.Deserialize(jsonstr) as Dictionary<string, object>);
        }

        /// <summary>
        /// ファクトリメソッド(JSON)
        /// </summary>
        /// <param name="jsonstr"></param>
        /// <returns></returns>
        public static GameConfig Factory(string jsonstr)
        {
            // Starts from the zero-initialized struct, not GameConfig(bool), so fields that the
            // JSON lacks stay null, NONE or 0.
            GameConfig conf = new GameConfig();
            conf.Parse(jsonstr);
            return conf;
        }

        /// <summary>
        /// ディクショナリをパースして情報をセットする。
        /// </summary>
        /// <param name="dic"></param>
        public void Parse(Dictionary<string, object> dic)
        {
            // A null dictionary leaves the config unchanged, including IsReady.
            if (dic == null)
            {
                return;
            }

            //文字列
            AssignFromDictionary(dic, TEMP_DIR, ref TempDir);
            // The domain value fills both BaseUrl and SrcBaseUrl.
            AssignFromDictionary(dic, DOMAIN_PARAM, ref BaseUrl);
            AssignFromDictionary(dic, DOMAIN_PARAM, ref SrcBaseUrl);
            AssignFromDictionary(dic, DLAP_UID_PARAM, ref DlapUid);
            AssignFromDictionary(dic, GSTORY_TYPE_PARAM, ref GstoryTypeId);
            AssignFromDictionary(dic, SCENARIO_PARAM, ref ScenarioId);
            string fitString = null;
            AssignFromDictionary(dic, DISPLAY_FIT_PARAM, ref fitString);
            if (!string.IsNullOrEmpty(fitString))
            {
                // Matches the lowercase enum name exactly, so "width_height" selects WIDTH_HEIGHT,
                // while "Width" or an unknown value leaves DisplayFit unchanged.
                foreach (var value in Enum.GetValues(typeof(DisplayFitCode)))
                {
                    if (fitString == value.ToString().ToLower())
                    {
                        DisplayFit = (DisplayFitCode)value;
                    }
                }
            }
            AssignFromDictionary(dic, NEXT_SCENARIO_PARAM, ref NextScenarioId);
            AssignFromDictionary(dic, NEXT_SEASON_PARAM, ref NextSeasonId);
            AssignFromDictionary(dic, NEXT_GENRE_PARAM, ref NextGenreId);
            AssignFromDictionary(dic, NEXT_GSTORY_TYPE_PARAM, ref NextGstoryTypeId);
            AssignFromDictionary(dic, NEXT_FREE_PLAY_PARAM, ref IsNextFreePlay);
            AssignFromDictionary(dic, CLEAR_PARAM, ref IsClear);
            AssignFromDictionary(dic, FREE_PLAY_END_PARAM, ref IsFreePlayEnd);
            AssignFromDictionary(dic, SCENARIO_PLAY_END_PARAM, ref IsPlayEnd);
            AssignFromDictionary(dic, RETURN_VIEW_PARAM, ref ReturnViewId);
            AssignFromDictionary(dic, ONE_END_CLEAR_PARAM, ref IsOneEndClear);
            AssignFromDictionary(dic, BANNER_RELEASE_PARAM, ref IsBannerRelease);
            AssignFromDictionary(dic, MOVIE_FILE_PARAM, ref MovieFile);
            AssignFromDictionary(dic, SECRET_ALERT_PARAM, ref IsSecretAlert);
            AssignFromDictionary(dic, SECRET_ALERT_GSTORY_TYPE_ID, ref SecretAlertGstoryTypeId);
            AssignFromDictionary(dic, END_TIPS_DISPLAY_PARAM, ref IsEndTipsDisplay);
            // Integer fields are reset to the given default before reading, so a missing
            // clear_dialog_type sets 0 instead of keeping the old value.
            AssignFromDictionary(dic, CLEAR_DIALOG_PARAM, ref ClearDialogNumber, 0);
            AssignFromDictionary(dic, SECRET_DIALOG_PARAM, ref SecretDialogNumber, 0);
            AssignFromDictionary(dic, FIRST_NAME_PARAM, ref UserFirstName);
            AssignFromDictionary(dic, LAST_NAME_PARAM, ref UserLastName);
            AssignFromDictionary(dic, ENABLE_BGM_PARAM, ref EnableBgm);
            // A missing score becomes int.MinValue, the not-given marker.
            AssignFromDictionary(dic, SCORE_PARAM, ref Score, Int32.MinValue);
            // A missing or empty branch_score sets BranchScore to 9.
            AssignFromDictionary(dic, BRANCH_PARAM, ref BranchScore, 9);
            // IsReady is set even when the dictionary held none of the known keys.
            IsReady = true;
        }

        /// <summary>
        /// ファクトリメソッド(Dictionary)
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static GameConfig Factory(Dictionary<string, object> dic)
        {
            GameConfig conf = new GameConfig();
            // Reads the same raw dictionary before Parse in order to update the static report
            // flags.
            CheckRemarketing(conf, dic);    // パースされる前に、リマーケの為の値を判定しておく
            conf.Parse(dic);
            return conf;
        }

        /// <summary>
        /// Only sets IsReportPrologueEnd and IsReportFreePlayEnd from the raw dictionary and logs
        /// both values.
        /// </summary>
        public static void CheckRemarketing(GameConfig config, Dictionary<string, object> dic)
        {
            // 辞書をVLJsonDictionaryに詰め替え
            var vlJsonDictionary = new VLJsonDictionary(dic);
        
            // フリープレイ中にobj_freeを踏んだか
            IsReportPrologueEnd = VLStringUtil.ToBool(vlJsonDictionary.getString(VLCgiParams.prologue_play_end_flag));
            // フリープレイ終了フラグがたったか
            IsReportFreePlayEnd = VLStringUtil.ToBool(vlJsonDictionary.getString(VLCgiParams.free_play_end_flag));
            
            VLLogUtil.Log("IsReportFreePlayEnd : ", IsReportFreePlayEnd);
            VLLogUtil.Log("IsReportPrologueEnd : ", IsReportPrologueEnd);
        }

        /// <summary>
        /// 自分に乗せるconfを設定する。
        /// </summary>
        /// <returns></returns>
        public void Merge(GameConfig c)
        {
            // A config that was never parsed or merged contributes nothing.
            if (!c.IsReady)
            {
                return;
            }
            // Each field is copied only when c has a value for it, meaning a non-empty string, a
            // Tribool other than NONE or a positive dialog number; otherwise this config keeps its
            // own value.
            if (!string.IsNullOrEmpty(c.TempDir))
            {
                TempDir = c.TempDir;
            }
            if (!string.IsNullOrEmpty(c.BaseUrl))
            {
                BaseUrl = c.BaseUrl;
            }
            if (!string.IsNullOrEmpty(c.SrcBaseUrl))
            {
                SrcBaseUrl = c.SrcBaseUrl;
            }
            if (!string.IsNullOrEmpty(c.DlapUid))
            {
                DlapUid = c.DlapUid;
            }
            if (!string.IsNullOrEmpty(c.GstoryTypeId))
            {
                GstoryTypeId = c.GstoryTypeId;
            }
            if (!string.IsNullOrEmpty(c.ScenarioId))
            {
                ScenarioId = c.ScenarioId;
            }
            // DisplayFit NONE counts as unset, so a zero-initialized config does not override the
            // fit.
            if (c.DisplayFit != DisplayFitCode.NONE)
            {
                DisplayFit = c.DisplayFit;
            }
            if (!string.IsNullOrEmpty(c.NextScenarioId))
            {
                NextScenarioId = c.NextScenarioId;
            }
            if (!string.IsNullOrEmpty(c.NextSeasonId))
            {
                NextSeasonId = c.NextSeasonId;
            }
            if (!string.IsNullOrEmpty(c.NextGenreId))
            {
                NextGenreId = c.NextGenreId;
            }
            if (!string.IsNullOrEmpty(c.NextGstoryTypeId))
            {
                NextGstoryTypeId = c.NextGstoryTypeId;
            }
            if (c.IsNextFreePlay != Tribool.NONE)
            {
                IsNextFreePlay = c.IsNextFreePlay;
            }
            if (c.IsClear != Tribool.NONE)
            {
                IsClear = c.IsClear;
            }
            if (c.IsFreePlayEnd != Tribool.NONE)
            {
                IsFreePlayEnd = c.IsFreePlayEnd;
            }
            if (c.IsPlayEnd != Tribool.NONE)
            {
                IsPlayEnd = c.IsPlayEnd;
            }
            if (!string.IsNullOrEmpty(c.ReturnViewId))
            {
                ReturnViewId = c.ReturnViewId;
            }
            if (c.IsOneEndClear != Tribool.NONE)
            {
                IsOneEndClear = c.IsOneEndClear;
            }
            if (c.IsBannerRelease != Tribool.NONE)
            {
                IsBannerRelease = c.IsBannerRelease;
            }
            if (!string.IsNullOrEmpty(c.MovieFile))
            {
                MovieFile = c.MovieFile;
            }
            if (c.IsSecretRelease != Tribool.NONE)
            {
                IsSecretRelease = c.IsSecretRelease;
            }
            // The secret alert is copied only when it is TRUE, and its gstory type ID comes with
            // it even if empty; a FALSE in c never clears an existing alert.
            if (c.IsSecretAlert == Tribool.TRUE)
            {
                IsSecretAlert = c.IsSecretAlert;
            }
            if (c.IsSecretAlert == Tribool.TRUE)
            {
                SecretAlertGstoryTypeId = c.SecretAlertGstoryTypeId;
            }
            if (c.IsEndTipsDisplay != Tribool.NONE)
            {
                IsEndTipsDisplay = c.IsEndTipsDisplay;
            }
            // Zero means unset, so a merge can change a dialog number but never reset it to 0.
            if (c.ClearDialogNumber > 0)
            {
                ClearDialogNumber = c.ClearDialogNumber;
            }
            if (c.SecretDialogNumber > 0)
            {
                SecretDialogNumber = c.SecretDialogNumber;
            }
            if (!string.IsNullOrEmpty(c.UserFirstName))
            {
                UserFirstName = c.UserFirstName;
            }
            if (!string.IsNullOrEmpty(c.UserLastName))
            {
                UserLastName = c.UserLastName;
            }
            if (c.EnableBgm != Tribool.NONE)
            {
                EnableBgm = c.EnableBgm;
            }

            // Scores are copied unconditionally, so merging a config parsed without score keys
            // sets Score to int.MinValue and BranchScore to 9.
            Score = c.Score;
            BranchScore = c.BranchScore;

            IsReady = true;
        }

        //
        //    Util
        //
        private void AssignToDictionary(Dictionary<string, object> d, string key, string value)
        {
            // Null or empty strings are left out rather than written as empty values.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            d.Add(key, value);
        }
        private void AssignToDictionary(Dictionary<string, object> d, string key, Tribool value)
        {
            if (value == Tribool.NONE)
            {
                return;
            }
            // TRUE is written as "1" and FALSE as "0", the same codes that the Tribool reader
            // accepts.
            d.Add(key, value == Tribool.TRUE ? "1" : "0");
        }
        private void AssignToDictionary(Dictionary<string, object> d, string key, int value)
        {
            // Negative numbers, such as the int.MinValue score marker, are left out.
            if (value < 0)
            {
                return;
            }
            d.Add(key, value);
        }

        private void AssignFromDictionary(Dictionary<string, object> d, string key, ref string value)
        {
            // A missing key, a null value or an empty string leaves the target unchanged; any
            // other value is stored through ToString.
            if (!d.ContainsKey(key) || (d[key] == null))
            {
                return;
            }
            var s = d[key].ToString();
            if (s.Length > 0)
            {
                value = s;
            }
        }
        private void AssignFromDictionary(Dictionary<string, object> d, string key, ref Tribool value)
        {
            if (!d.ContainsKey(key) || (d[key] == null))
            {
                return;
            }
            var s = d[key].ToString();
            int t;
            // Example: "1" gives TRUE, "0" gives FALSE, "2" or "-1" gives NONE, and a non-numeric
            // value such as "yes" leaves the flag as it was.
            if (Int32.TryParse(s, out t))
            {
                switch (t)
                {
                    case 0:
                        value = Tribool.FALSE;
                        break;
                    case 1:
                        value = Tribool.TRUE;
                        break;
                    default:
                        value = Tribool.NONE;
                        break;
                }
            }
        }
        private void AssignFromDictionary(Dictionary<string, object> d, string key, ref int value, int first)
        {
            // The default is applied first, so an absent key still overwrites the previous value.
            value = first;
            if (!d.ContainsKey(key) || (d[key] == null) || string.IsNullOrEmpty(d[key].ToString()))
            {
                return;
            }
            var s = d[key].ToString();
            // When parsing fails, TryParse sets value to 0, not to first, so "abc" gives 0 while a
            // missing key gives first.
            Int32.TryParse(s, out value);
        }

        /// <summary>
        /// シナリオ識別子が走れるように値が入っているかどうか。
        /// </summary>
        /// <returns></returns>
        public bool IsParametersValid()
        {
            // Both the gstory type ID and the scenario ID must be non-empty.
            return (!string.IsNullOrEmpty(GstoryTypeId) && !string.IsNullOrEmpty(ScenarioId));
        }

        /// <summary>
        /// 次シナリオの識別子が入っているかどうか。
        /// </summary>
        /// <returns></returns>
        public bool IsNextParametersValid()
        {
            //クリアフラグかプレイ終了フラグが
            //立っている時は、次の識別子情報が入っていなくても結果シーンへと
            //遷移できる。
            if (IsGoingToFinish())
            {
                return true;
            }

            //では、それ以外は次の識別子情報を入れていないといけない。
            return (!string.IsNullOrEmpty(NextGstoryTypeId) && !string.IsNullOrEmpty(NextScenarioId));
        }

        /// <summary>
        /// シーズン終了するかどうかの判定
        /// </summary>
        /// <returns></returns>
        public bool IsGoingToFinish()
        {
            // Only TRUE counts; FALSE and NONE both mean the season is not finishing.
            return IsClear == Tribool.TRUE || IsPlayEnd == Tribool.TRUE;
        }

        /// <summary>
        /// デバッグ版かどうかの判定
        /// </summary>
        /// <returns></returns>
        public bool IsDebug()
        {
            return IsDebugUrl() || IsDebugPackageName();
        }
        private bool IsDebugUrl()
        {
            if (BaseUrl == null)
            {
                return false;
            }

            // A plain case-sensitive substring search of BaseUrl for either of two fixed hosts.
            return BaseUrl.IndexOf("debug-host.example/") != -1
                || BaseUrl.IndexOf("staging-host.example/") != -1
                ;
        }
        private bool IsDebugPackageName()
        {
            try
            {
                // The package name is looked up once through the Unity Android bridge and cached
                // in the static field for all configs.
                if (_PackageName == null)
                {
                    var cls = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    var obj = cls.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
                    _PackageName = obj.Call<string>("getPackageName");
                }
            }
            catch (Exception)
            {
                // When the Android call throws, a fixed fallback name is cached instead; it does
                // not contain the debug marker, so the result is false.
                _PackageName = "com.example.app";
            }
            if (_PackageName == null)
            {
                return false;
            }

            // Any package name that contains the debug prefix counts as debug.
            return _PackageName.IndexOf("com.example.debug") != -1;
        }

        private static string _PackageName;
    }
}
