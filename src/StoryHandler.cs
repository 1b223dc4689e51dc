/*
 * Runs a story scene in Unity. OnStart wires up the downloaders, audio and movie players, and
 * dialog singletons, then builds JSON from the user and script prefs. It passes that JSON through
 * LoadJson, which sets up the shared GameConfig, hands it to every collaborator and tries to load
 * the current scenario from resources, from storage or by download. OnUpdate polls the Player
 * status. While no story runs it retries TryStartStory every frame; while a story plays it
 * advances units for skip, auto-forward or auto-backward, and taps arrive through OnPress. Each
 * unit change copies images, camera effects, particles, text, sound and movie from the Player onto
 * scene objects. At the end of a story its choices go to StoryDownload so the next scenario can be
 * fetched. Finish unloads once and runs a coroutine that saves result flags to prefs before
 * changing scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Melvemex;
using Cyvanor;

public class StoryHandler : AbstractVLSceneController
{
	/// <summary>
	/// Sleep length TryStartStory uses when nothing can start yet; 1000/15 is about 66.7 ms,
	/// roughly one frame at 15 fps.
	/// </summary>
	private const int ONE_FRAME_MSEC = 66; //かなり適当，1/15
	/// <summary>
	/// Key the splash image is registered under in TextureManager, and the name of the single image
	/// AssignLoadingImage shows while a story loads.
	/// </summary>
	private const string BG_LOADING_NAME = "bg_loading";
	/// <summary>
	/// Cached by Singleton(), which fills it lazily with FindObjectOfType the first time it is
	/// asked for.
	/// </summary>
	private static StoryHandler _Instance = null;

	/// <summary>
	/// Log's Info and Error properties are written as setters here and read back as getters
	/// elsewhere, e.g. OnPress and Notice show the last Info text.
	/// </summary>
	private Log _Log = Log.Singleton();
	/// <summary>
	/// PrepareConfig replaces this with a new GameConfig(true) while IsReady is false; OnUpdate and
	/// OnPress return at once until IsReady holds.
	/// </summary>
	private GameConfig _Config = new GameConfig(false);

	// Downloader.
	private StoryDownload _StoryDownload;
	/// <summary>
	/// One AudioDownload instance is shared by both AudioPlayerMain and AudioPlayerSub, assigned in
	/// OnStart.
	/// </summary>
	private AudioDownload _AudioDownload;
	private MovieDownload _MovieDownload;
	
	// Resource.
	private Cyvanor.VStory4 _Story;
	private TextureManager _TextureManager = TextureManager.Singleton();
	/// <summary>
	/// Holds the playback pointer, status, choices and history; OnUpdate branches on its Status and
	/// OnEndStory reads Choiced before destroying it.
	/// </summary>
	private Player _Player;
	/// <summary>
	/// AssignStoryArticleSound plays the Player's BgmMainSound here and BgmSubSound on
	/// AudioPlayerSub.
	/// </summary>
	public AudioPlayer AudioPlayerMain;
	public AudioPlayer AudioPlayerSub;
	private MoviePlayer _MoviePlayer;
	/// <summary>
	/// Current play mode (skip, auto-forward, auto-backward) plus text speed, wait and board
	/// colour; replaced wholesale when an OptionMessage arrives.
	/// </summary>
	public GuiCommunicator.OptionMessage Option;

	// Dialog.
	private ErrorDialog _ErrorDialog;
	private NMenuDialog _MenuDialog;
	private NLoadingDialog _LoadingDialog;
	private NSkipDialog _SkipDialog;
	private NBackwardDialog _BackwardDialog;
	private NAutoPlayDialog _AutoDialog;
	private NGameDialog _GameDialog;
	private NTextDialog _TextDialog;
	private NSelectorDialog _SelectorDialog;
	
	// Root.
	public GameObject NoticeObj;
	/// <summary>
	/// Slots indexed in step with an ArticleImage array: slot i receives images[i], or null once
	/// the array is shorter than the table.
	/// </summary>
	public GameObject[] ImageObjectTable;
	/// <summary>
	/// Makes Finish run only once per load; PrepareConfig resets it to false.
	/// </summary>
	private bool _IsFinished = false;

	//------------------------------------------------------------------------------
	// Factories.
	//------------------------------------------------------------------------------
	public static StoryHandler Singleton()
	{
		// Only the first call searches the scene; later calls return the cached reference, which
		// stays null if no StoryHandler exists.
		if(_Instance == null)
		{
			_Instance = FindObjectOfType(typeof(StoryHandler)) as StoryHandler;
		}
		return _Instance;
	}

	//------------------------------------------------------------------------------
	// Getters.
	//------------------------------------------------------------------------------
	protected override bool IsCommonAwakeSkip{ get { return true; } }
	protected override bool IsCommonStartSkip{ get { return true; } }
	protected override bool IsCommonUpdateSkip{ get { return true; } }
	protected override bool EnableBgm{ get { return false; } }
	
	public List<string> PlayerHistory
	{
		// Returns the Player's own list, so it is valid only after OnStart has created _Player.
		get { return this._Player.History; }
	}
	
	//------------------------------------------------------------------------------
	// Life cycle.
	//------------------------------------------------------------------------------
	protected override void OnStart()
	{
		// Clear for reloading.
		this._Config.ClearScenario();
		// Pauses the shared TinySoundPlayer for the duration of this scene; EnableBgm above also
		// returns false.
		TinySoundPlayer.Singleton().Pause();
		
		// Initialize.
		this.Option = new GuiCommunicator.OptionMessage();
		
		// Inisialize subscribers.
		this._StoryDownload = new StoryDownload();
		// OnCheckedNextStory merges the next-story config into _Config, and OnError logs, reports
		// and shows the error dialog.
		this._StoryDownload.OnDownloadedCurrentStory += OnDownloadedCurrentStory;
		this._StoryDownload.OnCheckedNextStory += OnCheckedNextStory;
		this._StoryDownload.OnError += OnError;
		this._AudioDownload = new AudioDownload();
		this.AudioPlayerMain.Download = this._AudioDownload;
		this.AudioPlayerSub.Download = this._AudioDownload;
		this._MovieDownload = new MovieDownload();
		// The movie player gets its own downloader; SetConfig is called on the downloader later in
		// LoadJson.
		this._MoviePlayer = new MoviePlayer(){ Download=this._MovieDownload };
		
		// Managers.
		this._Player = new Player();

		// Edit loading image.
		GuiConfig info = GuiConfig.Singleton();
		// The splash must be registered before AssignLoadingImage, because that method refers to
		// the texture only by this name.
		this._TextureManager.StaticRegister(info.SplashImage, BG_LOADING_NAME);
		this.AssignLoadingImage();

		// Show main gui.
		this._MenuDialog = NMenuDialog.Singleton();
		this._SkipDialog = NSkipDialog.Singleton();
		this._BackwardDialog = NBackwardDialog.Singleton();
		this._AutoDialog = NAutoPlayDialog.Singleton();
		this._LoadingDialog = NLoadingDialog.Singleton();
		this._GameDialog = NGameDialog.Singleton();
		// Taps on the game dialog are routed to OnPress.
		this._GameDialog.OnPressDialog += OnPress;
		this._ErrorDialog = ErrorDialog.Singleton();
		this._TextDialog = NTextDialog.Singleton();
		// AssignTextStream reads Option and writes to _TextDialog, so it must run after both are
		// set.
		this.AssignTextStream();
		this._SelectorDialog = NSelectorDialog.Singleton();
		
		// Show masking transition.
		MaskingTransitionPlayer.Singleton().Open();
		
		// Load user and script params.
		StartCoroutine(this.SlowLoad());
	}

	/// <summary>
	/// Runs when the scene starts: it loads unless the config is already ready, and in debug mode
	/// it always reloads. All of its work happens before its only yield, so it completes inside the
	/// StartCoroutine call.
	/// </summary>
	private IEnumerator SlowLoad()
	{
		string json = this.LoadUserAndScriptJson();
		// Example: with a ready config and debug off, the JSON is built but ignored and the
		// existing config is kept.
		if(!this._Config.IsReady || this._Config.IsDebug()){ this.LoadJson(json); }
		yield break;
	}

	/// <summary>
	/// Order matters: PrepareConfig may replace _Config, so every SetConfig call must follow it,
	/// and TryStartStory needs the ids PrepareConfig copies into the Next fields.
	/// </summary>
	public void LoadJson(string json)
	{
		try
		{
			_Log.Info = "LoadJson(): json=" + json;
			
			// Clear.
			this._TextDialog.HideSoon();
			
			// Show.
			this._LoadingDialog.Show();

			// Load from remote story.
			this.PrepareConfig(json);
			// Each collaborator receives the same GameConfig instance, so later merges into
			// _Config are seen by all of them.
			this._StoryDownload.SetConfig(this._Config);
			this._AudioDownload.SetConfig(this._Config);
			this._MovieDownload.SetConfig(this._Config);
			this._Player.SetConfig(this._Config);
			this.AudioPlayerMain.SetConfig(this._Config);
			this.AudioPlayerSub.SetConfig(this._Config);
			AudioEffectPlayer.Singleton().SetConfig(this._Config);
			// Version text comes from a Version text asset in Resources and is null when that
			// asset is absent; Report and the debug error button include it.
			this._Config.VersionInfo = this.GetVersionText();
			
			// Refresh images on dialog display.
			this.PrepareGui();

			// Load from local story if current value was not changed by remote storyl.
			this.TryStartStory();
		}
		catch(Exception e)
		{
			// Exceptions are logged and swallowed; the caller gets no signal that loading failed.
			this._Log.Error = "Load(): " + e.Message + "\n" + e.StackTrace;
		}
	}
	
	public void Load(string json)
	{
		// Clears the current story, dialogs and audio first, so LoadJson sees _Story as null and
		// TryStartStory can start the new scenario.
		this.Unload();
		this.LoadJson(json);
	}

	/// <summary>
	/// Fields set from JSON override those set earlier in this method; GameConfig's own defaults
	/// apply where the JSON is silent.
	/// </summary>
	private void PrepareConfig(string json)
	{
		this._IsFinished = false;
		// Building the base config, checking storage and assigning debug settings happen only
		// while the config is not yet ready; later loads only parse JSON into the existing one.
		if(!this._Config.IsReady)
		{
			// Setup config only once.
			this._Config = new GameConfig(true);
			this._Config.BaseUrl = VLDirectory.OS.Url;
			this._Config.SrcBaseUrl = VLDirectory.SrcVersion.Url;
			this._Config.Width = Screen.width;
			this._Config.Height = Screen.height;
			// The BGM user pref is stored as a Tribool TRUE or FALSE value.
			this._Config.EnableBgm = (VLUserPrefs.IsBgmFlag) ? GameConfig.Tribool.TRUE : GameConfig.Tribool.FALSE;
			Debuggable.Singleton().Assign(this._Config);
			
			// Update path from writable storage / cachables storage.
			GameConfig newConfig = this._StoryDownload.CheckWritableStorage(new string[]{Application.persistentDataPath, Application.temporaryCachePath});
			// StoryDownload probes the persistent and cache paths; a ready result is merged in,
			// otherwise a CAN_NOT_WRITE error goes through OnError.
			if(newConfig.IsReady){ this._Config.Merge(newConfig); }
			else{ OnError(this, GameError.Get(GameError.CAN_NOT_WRITE)); }
			
			// Assign config debug.
			Debuggable.Singleton().AssignForDebug(ref this._Config);
		}
		
		// Assign config data.
		if(json != null){ this._Config.Parse(json); }
		// If story info was changed by prev API, JSP or server side, increment btn is invalid for new story. So update for new story.
		this._Config.NextScenarioId = this._Config.ScenarioId;
		// TryStartStory reads only the Next fields, so both ids are copied into them here;
		// OnStartStory moves them back and sets the Next fields to null.
		this._Config.NextGstoryTypeId = this._Config.GstoryTypeId;
	}

	private void PrepareGui()
	{
		// Setup GUI allarea.
		GuiConfig info = GuiConfig.Singleton();
		// Fits the GUI layout to the config, which holds the screen width and height, then reuses
		// the resulting text rectangle as the text dialog's origin.
		info.FitDisplay(this._Config);
		this._TextDialog.TextAreaOrigin = info.TextAreaRect;
	}
	private void AssignLoadingImage()
	{
		// Edit loading image.
		Cyvanor.ArticleImage[] images = new Cyvanor.ArticleImage[1];
		// A single-image array, so only slot 0 of ImageObjectTable shows the splash and every
		// other slot is set up with null.
		images[0] = new ArticleImage(){
			Name=BG_LOADING_NAME
		};
		// Scales of 1.00 on both axes request the image at full slot size.
		images[0].UnitsAdd(new Cyvanor.ActFix(){ WidthScale=1.00f, HeightScale=1.00f });
		this.AssignStoryArticleImages(images);
	}
	private void TryStartStory()
	{
		// A story is already loaded or running, so no new start is attempted.
		if(this._Story != null){ return; } //StartStory()を防止
		// Both the scenario id and DlapUid must be known before anything is loaded; until then
		// each OnUpdate call just sleeps and returns.
		if(this._Config.NextScenarioId == null || this._Config.DlapUid == null)
		{
			// Blocks the main thread for ONE_FRAME_MSEC while waiting for the ids.
			Thread.Sleep(ONE_FRAME_MSEC); //メインスレッドを開放(体感ではWaitForSecondsの直後にRPC3)
			return;
		}
		
		//NEXTと指定されているが、前処理ではScenarioId/GstoryTypeIdが決まる(BckTypeIdは不明)
		string scenarioId = this._Config.NextScenarioId;
		string type = this._Config.NextGstoryTypeId;
		
		// Try to load local story in immediate.
		TextAsset localStory = Resources.Load(scenarioId) as TextAsset;
		// A TextAsset in Resources named by the scenario id takes priority; its bytes are parsed
		// and the asset is unloaded right away.
		if(localStory != null)
		{
			this._Story = this._StoryDownload.LoadCurrentStory(localStory.bytes);
			Resources.UnloadAsset(localStory);
			Resources.UnloadUnusedAssets();
			this._Log.Info = "load LOCAL scenario: " + scenarioId; //ローカルから読み込んだ
		}
		
		// Try to load remote story if local story is not exist.
		if(this._Story == null)
		{
			// Without a local asset, StoryDownload is asked for an already downloaded copy of the
			// same type and scenario.
			this._Story = this._StoryDownload.LoadCurrentStory(type, scenarioId);
		}
		
		// Try to download story to current and next data if all story is not exist.
		if(this._Story == null && !this._StoryDownload.IsWorking() && !this._StoryDownload.IsError())
		{
			// A download starts only when none is running and no error is recorded. After an error
			// this branch stays off, so the method keeps sleeping until that state changes.
			this._StoryDownload.DownloadCurrentStory(type, scenarioId);
		}
		
		// Start story if current story was loaded.
		if(this._Story == null)
		{
			// Still nothing to play; OnUpdate calls this again next frame.
			Thread.Sleep(ONE_FRAME_MSEC); //メインスレッドを開放(体感ではWaitForSecondsの直後にRPC3)
			return;
		}
		// From here _Story is set, so further TryStartStory calls return at the first check.
		StartCoroutine(this.OnStartStory());
	}
	private IEnumerator OnStartStory()
	{
		// The Next ids are still set at this point and are cleared only after the pre-download
		// below has used them.
		string scenarioId = this._Config.NextScenarioId;
		string type = this._Config.NextGstoryTypeId;
		this._Log.Info = "OnStartStory(): " + type + "/" + scenarioId;
		
		// Player, textures and the first unit's assignment are set up in the same frame; the steps
		// below are spread over later frames with yield return 0.
		this._Player.Load(this._Story);
		this._TextureManager.Build(this._Story);
		this.AssignStoryUnits();
		
		yield return 0;
		// Pre-download next story except not exist local scenario.
		this._StoryDownload.PreDownloadStories(type, scenarioId);
		
		// Success to get story.
		yield return 0;
		// Copying into ScenarioId and GstoryTypeId only now, after loading succeeded, means a NEXT
		// request keeps its target until the story actually starts.
		this._Config.ScenarioId = scenarioId;
		this._Config.GstoryTypeId = type; //NEXT対応のためこのタイミングで設定
		this._Config.NextScenarioId = null;
		this._Config.NextGstoryTypeId = null;
		
		// Hide loading image.
		this._LoadingDialog.Hide();
		// Restores the mode dialogs when skip or auto-forward carried over from the previous
		// story.
		if(this.Option.IsSkip()){ this._SkipDialog.Show(); }
		if(this.Option.IsAutoForward()){ this._AutoDialog.Show(this.Option); }

		// Delete current story info if finished to load from remote.
		yield return 0;
		// The stored copy of the now-loaded scenario is deleted from StoryDownload.
		this._StoryDownload.Delete(scenarioId); 
		
		// Garbage collect tmporally.
		GC.Collect();
		
		// Secret Dialog
		yield return 0;
		// Both counts are zeroed right after Show, so a later Show with these fields, as in
		// GoingToOtherScene, passes zero unless the config changes them again.
		NSecretDialog.Singleton().Show(_Config.ClearDialogNumber, _Config.SecretDialogNumber);
		_Config.ClearDialogNumber = 0;
		_Config.SecretDialogNumber = 0;
		// While this dialog, or the love dialog below, is showing, IsRunningEffect returns true
		// and MoveNextUnit does nothing.
		while(NSecretDialog.Singleton().IsShowing()){
			yield return 0;
		}
		
		// Love Dialog.
		NLoveDialog.Singleton().Show(_Config.Score, _Config.BranchScore);
		while(NLoveDialog.Singleton().IsShowing()){
			yield return 0;
		}
	}

	/// <summary>
	/// The debug window appears only when the config reports debug mode.
	/// </summary>
	private void OnGUI()
	{
		// Add debug buttons.
		if(this._Config.IsDebug())
		{
			this.ShowDebugWindow();
		}
	}
	
	private void ShowDebugWindow()
	{
		// Row layout: y starts at 0 for the id fields and load button and grows by 40 per row.
		int y=0;
		string typeId = this._Config.GstoryTypeId;
		// Fallback ids pre-fill the text fields when the config has none.
		if(typeId == null){ typeId = "1"; }
		this._Config.GstoryTypeId = GUI.TextField(new Rect(0, y, 40, 40), typeId);
		string scenarioId = this._Config.ScenarioId;
		if(scenarioId == null){ scenarioId = "110000001"; }
		this._Config.ScenarioId = GUI.TextField(new Rect(40, y, 80, 40), scenarioId);
		if(GUI.Button(new Rect(80+40, y, 80, 80), "load"))
		{
			this.Unload();
			// Builds JSON by concatenating the two field values, then reloads through the same
			// path used at startup.
			this.LoadJson("{\"gstory_type_id\":\"" + this._Config.GstoryTypeId + "\", \"scenario_id\":\"" + this._Config.ScenarioId + "\"}");
		}
		y += 40;
		if(GUI.Button(new Rect(0, y, 40, 40), "info"))
		{
			this._Log.Info = this._Config.ToString();
			// Techincal information.
			this._Log.Info = Cyvanor.CachingApiClient.Factory(null).PrintStatus();
			
			this.Notice(this._Log.Info);
		}
		if(GUI.Button(new Rect(40, y, 40, 40), "error"))
		{
			this._Log.Error = this._Config.VersionInfo + System.Environment.NewLine + this._Config.Error;
			this.Notice(this._Log.Error);
		}
		y += 40;
		// Anchored to the bottom-left corner regardless of y.
		if(GUI.Button(new Rect(0, Screen.height - 40, 40, 40), "debug"))
		{
			this.MoveScene(VLScene.Debug);
		}
	}

	private string GetVersionText()
	{
		// The file content is returned unchanged as the version text.
		TextAsset versionFile = Resources.Load("Version") as TextAsset;
		if(versionFile != null){ return versionFile.text; }
		return null;
	}

	//------------------------------------------------------------------------------
	// Updating.
	//------------------------------------------------------------------------------
	// Press any buttons if press touch pad.
	public void OnPress()
	{
		try
		{
			// Input is ignored until the config is ready.
			if(!this._Config.IsReady){ return; }
			// 状態説明
			if(this._Config.IsDebug())
			{
				string message = this._Log.Info;
				if(message.Length > 0){ this.Notice(message); }
			}
			
			// Normal phase.
			if(this.Option.IsSkip() || this.Option.IsAutoForward() || this.Option.IsAutoBackward())
			{
				// A tap during skip or auto mode only cancels that mode; it does not advance the
				// story.
				this.ChangeAuto2Manual();
				return;
			}
			// A tap with the menu open only closes the menu.
			if(this._MenuDialog.IsShown())
			{
				this._MenuDialog.Hide();
				return;
			}
			// Otherwise the tap completes the shown text and, when MoveLastUnit allows, advances.
			this.MoveLastUnit();
		}
		catch(Exception e)
		{
			this._Log.Error = "OnPress(): " + e.Message + "@" + e.StackTrace;
		}
	}

	/// <summary>
	/// Puts the Option back into manual mode, reveals the rest of the current text, reapplies
	/// speed, wait and colour, and hides all three mode dialogs.
	/// </summary>
	private void ChangeAuto2Manual()
	{
		// Reset server auto mode.
		this.Option.ChangeAuto2Manual();
		// Show all text if auto mode finished because of game configuratoin.
		this._TextDialog.ShowFullText();
		// Reset text stream parameter.
		this.AssignTextStream();
		this._SkipDialog.Hide();
		this._AutoDialog.Hide();
		this._BackwardDialog.Hide();
	}
	
	//------------------------------------------------------------------------------
	// Updating.
	//------------------------------------------------------------------------------
	public void OnDownloadedCurrentStory(GameConfig config)
	{
	}
	public void OnCheckedNextStory(GameConfig config)
	{
		// StoryDownload's next-story result is merged into the shared config, which supplies the
		// Next ids TryStartStory uses after OnEndStory.
		this._Config.Merge(config);
		this._Log.Info = "OnCheckedNextStory(): config=" + this._Config.ToString();
	}
	
	/// <summary>
	/// Logs the system text, sends it to the server through Report, then shows the error to the
	/// user.
	/// </summary>
	public void OnError(object sender, GameError.Item error)
	{
		this._Log.Error = "OnError(): " + error.ForSystem;
		this.Report(this._Log.Error);
		this._ErrorDialog.Show(error);
	}

	/// <summary>
	/// Runs every frame; exceptions are logged so one failing frame does not stop later updates.
	/// </summary>
	protected override void OnUpdate()
	{
		try
		{
			if(!this._Config.IsReady){ return; }
			
			// Story switching.
			if(this._Player.Status == Player.StatusType.None || this._Player.Status == Player.StatusType.Finished)
			{
				// When the player is idle or finished and the config says the session is ending,
				// the scene finishes instead of loading another story.
				if(this._Config.IsGoingToFinish())
				{
					this.Finish();
					return;
				}
				// Otherwise it keeps trying to start the next story once per frame.
				this.TryStartStory();
			}
			// Story unit switching.
			else if(this._Player.Status == Player.StatusType.Playing)
			{
				if(this.Option.IsSkip() || this.Option.IsAutoBackward())
				{
					// Skip and auto-backward advance one step per frame, through the same path as
					// a tap.
					this.MoveLastUnit();
				}
				else if(this.Option.IsAutoForward())
				{
					// Play story forward with some display conditions.
					if(this._TextDialog.IsFullTextShown() || !this._TextDialog.IsShown()) {
						// Auto-forward advances only after the text is fully shown or when no text
						// dialog is visible, so streaming text is never cut short.
						this.MoveNextUnit();
					}
				}
			}
		}
		catch(Exception e)
		{
			this._Log.Error = "StoryHandler.Update():" + e.Message + "@ " + e.StackTrace;
		}
	}

	/// <summary>
	/// Ends the story in this order: hide the mode dialogs, show the loading splash, pass the
	/// player's choices on, then clear the player, particles, textures and _Story.
	/// </summary>
	private void OnEndStory()
	{
		this._SkipDialog.Hide();
		this._AutoDialog.Hide();
		this._TextDialog.HideSoon();
		this._LoadingDialog.Show();
		this.AssignStoryActEffect(null);
		this.AssignLoadingImage();
		
		// ユーザの選択項目をストーリーDownloadへ伝える。
		this._StoryDownload.CheckNextStory(this._Config.GstoryTypeId, this._Config.ScenarioId, this._Player.Choiced);
		
		this._Player.Destroy();
		this.AssignStoryActParticles(null);
		this._TextureManager.Clear();
		// Clearing _Story lets the next TryStartStory proceed.
		this._Story = null;
	}

	/// <summary>
	/// ShowFullText is called first on every call; its result, or the text dialog being hidden,
	/// decides whether the story also advances now.
	/// </summary>
	private void MoveLastUnit()
	{
		try
		{
			// Play without delay if text was not displayed.
			if(this._TextDialog.ShowFullText() || !this._TextDialog.IsShown())
			{
				this.MoveNextUnit();
			}
		}
		catch(Exception e)
		{
			this._Log.Error = "MoveLastUnit(): " + e.Message + "@ " + e.StackTrace;
		}
	}

	private void MoveNextUnit()
	{
		try
		{
			// Blind effects, secret or love dialogs and active image effects block advancing; the
			// frame is simply skipped.
			if(this.IsRunningEffect()){ return; }
			if(Option.IsAutoBackward())
			{
				// When Back reports it cannot go further, auto-backward ends and control returns
				// to manual mode.
				if(!this._Player.Back())
				{
					this.ChangeAuto2Manual();
					this._BackwardDialog.Hide();
					return;
				}
			}
			else
			{
				this._Player.Next();
			}
			
			// Check story progress.
			if(this._Player.Status == Player.StatusType.Finished)
			{
				// The finished state is handled immediately, so no units are assigned after the
				// last one.
				this.OnEndStory();
				return;
			}
			// Assign story units.
			if(this._Player.Status == Player.StatusType.Playing)
			{
				this.AssignStoryUnits();
			}
		}
		catch(Exception e)
		{
			this._Log.Error = "MoveNextUnit(): " + e.Message + "@ " + e.StackTrace;
		}
	}

	//------------------------------------------------------------------------------
	// Assignners.
	//------------------------------------------------------------------------------
	private void AssignStoryUnits()
	{
		// Assign selector.
		if(this._Player.CurrentSelector != null)
		{
			// A pending choice takes the place of normal content: the choice texts are collected
			// in unit order and shown in the selector.
			List<string> texts = new List<string>();
			foreach(Cyvanor.Unit unit in this._Player.CurrentSelector.Units)
			{
				Cyvanor.ArticleChoice choice = unit as Cyvanor.ArticleChoice;
				texts.Add(choice.Text);
			}
			this._SelectorDialog.Show(texts);
			// Mode dialogs are hidden while the choice is open; the SelectMessage handler shows
			// them again.
			if(this.Option.IsSkip()){ this._SkipDialog.Hide(); }
			if(this.Option.IsAutoForward()){ this._AutoDialog.Hide(); }
		}
		// Assign story contents.
		else
		{
			this._Log.Info = this._Player.CurrentPointerString;
			// When the player signals a clean point, cached textures are released before the new
			// images are assigned.
			if(this._Player.NeedToClean)
			{
				this._TextureManager.Clear();
			}

			// Images go first, then effects, particles, text, sound and movie, all read from the
			// Player's current pointer.
			this.AssignStoryArticleImages(this._Player.CurrentImages);
			this.AssignStoryActEffect(this._Player.CurrentCamera);
			this.AssignStoryActParticles(this._Player.ParticlesImage);
			this.AssignStoryArticleText(this._Player.CurrentText);
			this.AssignStoryArticleSound(this._Player.BgmMainSound, this._Player.BgmSubSound);
			this.AssignStoryArticleMovie(this._Player.CurrentMovie);
		}
	}
	
	private void AssignStoryArticleText(ArticleText text)
	{
		this._TextDialog.Show(text);
	}

	private void AssignStoryActEffect(ArticleCamera camera)
	{
		// Collects the effect flags from the camera's units. With several blind effects the last
		// one wins, and any effect not named is switched off, so a null camera clears them all.
		BlindEffect.TypeCode blind = BlindEffect.TypeCode.NONE;
		bool isFlash = false;
		bool isNoise = false, isTwirl = false, isSepia = false, isGray = false;
		bool isVibrate = false;
		if(camera != null)
		{
			foreach(Cyvanor.Unit unit in camera.Units)
			{
				Cyvanor.ActEffect effect = unit as Cyvanor.ActEffect;
				if(effect == null){ continue; }
				// Each unit sets at most one image effect through this else-if chain, but may also
				// request vibration.
				if(effect.Image == ImageEffectType.SHUTTER_IN){ blind = BlindEffect.TypeCode.SHUTTER_IN; }else
				if(effect.Image == ImageEffectType.SHUTTER_OUT){ blind = BlindEffect.TypeCode.SHUTTER_OUT; }else
				if(effect.Image == ImageEffectType.FADE_IN){ blind = BlindEffect.TypeCode.FADE_IN; }else
				if(effect.Image == ImageEffectType.FADE_OUT){ blind = BlindEffect.TypeCode.FADE_OUT; }else
				if(effect.Image == ImageEffectType.FLASH){ isFlash = true; }else
				if(effect.Image == ImageEffectType.NOISE){ isNoise = true; }else
				if(effect.Image == ImageEffectType.TWIRL){ isTwirl = true; }else
				if(effect.Image == ImageEffectType.SEPIA){ isSepia = true; }else
				if(effect.Image == ImageEffectType.GRAY){ isGray = true; }
				if(effect.Device == DeviceEffectType.VIBRATION){ isVibrate = true; }
			}
		}
		if(blind != BlindEffect.TypeCode.NONE){ BlindEffect.Singleton().On(blind); }
		else{ BlindEffect.Singleton().Off(); }
		if(isFlash){ FlashEffect.Singleton().On(); }
		else{ FlashEffect.Singleton().Off(); }
		if(isNoise){ NoiseEffectInstance.Singleton().On(); }
		else{ NoiseEffectInstance.Singleton().Off(); }
		if(isTwirl){ TwirlEffectInstance.Singleton().On(); }
		else{ TwirlEffectInstance.Singleton().Off(); }
		if(isSepia){ SepiaEffectInstance.Singleton().On(); }
		else{ SepiaEffectInstance.Singleton().Off(); }
		if(isGray){ GrayEffectInstance.Singleton().On(); }
		else{ GrayEffectInstance.Singleton().Off(); }
		// Vibration also needs the option flag; it is a one-shot call and has no off state.
		if(this.Option.EnableVibrate && isVibrate){ Handheld.Vibrate(); }
	}

	private void AssignStoryActParticles(ArticleImage image)
	{
		DropEffect drop = DropEffect.Singleton();
		SmokeEffect smoke = SmokeEffect.Singleton();
		RainEffect rain = RainEffect.Singleton();
		FireEffect fire = FireEffect.Singleton();
		SparkEffect spark = SparkEffect.Singleton();
		// A null image turns every particle system off.
		if(image == null)
		{
			drop.Off();
			smoke.Off();
			rain.Off();
			fire.Off();
			spark.Off();
			return;
		}
		Cyvanor.ActParticles act_drop = null;
		Cyvanor.ActParticles act_smoke = null;
		Cyvanor.ActParticles act_rain = null;
		Cyvanor.ActParticles act_fire = null;
		Cyvanor.ActParticles act_spark = null;
		foreach(Cyvanor.Unit unit in image.Units)
		{
			Cyvanor.ActParticles act = unit as Cyvanor.ActParticles;
			if(act == null){ continue; }
			// For each type the last matching unit wins; types with no unit pass a null act to On.
			if(act.Type == Cyvanor.ParticleType.DROP){ act_drop = act; }
			if(act.Type == Cyvanor.ParticleType.SMOKE){ act_smoke = act; }
			if(act.Type == Cyvanor.ParticleType.RAIN){ act_rain = act; }
			if(act.Type == Cyvanor.ParticleType.FIRE){ act_fire = act; }
			if(act.Type == Cyvanor.ParticleType.SPARK){ act_spark = act; }
		}
		// All five systems receive the same texture, looked up by the image's name.
		drop.On(this._TextureManager.Get(image.Name), act_drop);
		smoke.On(this._TextureManager.Get(image.Name), act_smoke);
		rain.On(this._TextureManager.Get(image.Name), act_rain);
		fire.On(this._TextureManager.Get(image.Name), act_fire);
		spark.On(this._TextureManager.Get(image.Name), act_spark);
	}

	/// <summary>
	/// The loop is bounded by the table, not the array; extra images beyond the table length are
	/// ignored.
	/// </summary>
	private void AssignStoryArticleImages(Cyvanor.ArticleImage[] images)
	{
		for(int i=0; i<this.ImageObjectTable.Length; ++i)
		{
			GameObject target = this.ImageObjectTable[i];
			ArticleImage image = null;
			if(i < images.Length){ image = images[i]; }
			if(target == null){ continue; }
			this.AssignArticleImage(target, image);
		}
	}

	private void AssignArticleImage(GameObject target, Cyvanor.ArticleImage image)
	{
		// Get refered component.
		ImageEffect effect = target.GetComponent<ImageEffect>();
		GUITexture view = target.guiTexture;
		// Both an ImageEffect and a GUITexture are required; a null image is still passed to
		// Setup.
		if(effect == null || view == null){ return; }
		
		// Display disabled if it lost the infomation.
		effect.Setup(image);
	}

	private void AssignStoryArticleSound(Cyvanor.ArticleSound main, Cyvanor.ArticleSound sub)
	{
		// With the BGM pref off, neither player is told to play, so whatever they already hold is
		// left unchanged here.
		if(!VLUserPrefs.IsBgmFlag){ return; }
		this.AudioPlayerMain.Play(main);
		this.AudioPlayerSub.Play(sub);
	}

	private void AssignStoryArticleMovie(ArticleMovie movie)
	{
		this._MoviePlayer.Play(movie);
	}

	//------------------------------------------------------------------------------
	// Game/Menu event handler.
	//------------------------------------------------------------------------------
	public void OnReceiveMessage(MonoBehaviour o, GuiCommunicator.IMessage m)
	{
		// Select mode.
		if(m is GuiCommunicator.SelectMessage)
		{
			GuiCommunicator.SelectMessage message = m as GuiCommunicator.SelectMessage;
			// The choice index comes from the selector; the next unit is assigned at once and the
			// mode dialogs are restored.
			this._Player.SelectChoice(message.SelectedIndex);
			this.AssignStoryUnits();
			if(this.Option.IsSkip())
			{
				this._SkipDialog.Show();
			}
			if(this.Option.IsAutoForward())
			{
				this._AutoDialog.Show(Option);
			}
		}
		// Option.
		else if(m is GuiCommunicator.OptionMessage)
		{
			// The incoming message replaces Option entirely, and the text stream is updated to its
			// settings.
			this.Option = m as GuiCommunicator.OptionMessage;
			this.AssignTextStream();
			if(this.Option.IsSkip())
			{
				this._SkipDialog.Show();
			}
			if(this.Option.IsAutoForward())
			{
				this._AutoDialog.Show(this.Option);
			}
			if(this.Option.IsAutoBackward())
			{
				this._BackwardDialog.Show();
				// Auto-backward takes its first step at once; OnUpdate continues it each frame.
				this.MoveNextUnit();
			}
		}
		// Menu.
		else if(m is GuiCommunicator.MenuMessage)
		{
			GuiCommunicator.MenuMessage message = m as GuiCommunicator.MenuMessage;
			if(message.IsShown)
			{
				// Opening the menu cancels skip and auto modes.
				this.ChangeAuto2Manual();
			}
		}
		// Error.
		else if(m is GuiCommunicator.ErrorMessage)
		{
			GuiCommunicator.ErrorMessage message = m as GuiCommunicator.ErrorMessage;
			// Only errors flagged as finishing end the scene.
			if(message.IsFinishing)
			{
				this.Finish();
			}
		}
		// Fiinish.
		else if(m is GuiCommunicator.FinishMessage)
		{
			GuiCommunicator.FinishMessage message = m as GuiCommunicator.FinishMessage;
			// Defaults to HOME; SELECT splits into EXTRA_SELECT when ReturnViewId contains
			// "extra", otherwise STORY_SELECT.
			GuiCommunicator.FinishDestination destination = GuiCommunicator.FinishDestination.HOME;
			if(message.Destination == GuiCommunicator.FinishDestination.SELECT)
			{
				if(!string.IsNullOrEmpty(this._Config.ReturnViewId) && this._Config.ReturnViewId.Contains("extra"))
				{
					destination = GuiCommunicator.FinishDestination.EXTRA_SELECT;
				}else
				{
					destination = GuiCommunicator.FinishDestination.STORY_SELECT;
				}
			}else
			if(message.Destination == GuiCommunicator.FinishDestination.HOME)
			{
				destination = GuiCommunicator.FinishDestination.HOME;
			}
			// Stored as the lower-cased enum name, e.g. STORY_SELECT becomes "story_select", and
			// read back by EnumParse in GoingToOtherScene.
			this._Config.ReturnViewId = destination.ToString().ToLower();
			this.Finish();
		}
	}

	public void Finish()
	{
		// Repeated calls from OnUpdate, error or finish messages are ignored after the first.
		if(this._IsFinished){ return; }
		this._IsFinished = true;
		this.Unload();
		this.GotoOtherController();
	}

	public void Quit(string arg)
	{
		// The argument is ignored; this simply quits the application.
		Application.Quit();
	}

	/// <summary>
	/// Resets the scene to the loading state: the player is destroyed before AssignStoryUnits, so
	/// that call assigns from an emptied player, and the splash image is assigned again afterwards.
	/// </summary>
	private void Unload()
	{
		this._Story = null;
		this._Player.Destroy();
		this.AssignStoryUnits();
		this.AssignLoadingImage();
		this._TextureManager.Clear();
		this.Option.ChangeAuto2Manual();
		this._TextDialog.Write(String.Empty);
		// Text speed is reapplied after ChangeAuto2Manual so the dialog uses the manual-mode
		// value.
		this._TextDialog.StreamSpeed = this.Option.CurrentSpeedValue;
		this._MenuDialog.Hide();
		this._AutoDialog.Hide();
		this._SkipDialog.Hide();
		this._BackwardDialog.Hide();
		this._SelectorDialog.HideSoon();
		NOptionDialog.Singleton().Hide();
		NHistoryDialog.Singleton().Hide();
		NFinishDialog.Singleton().Hide();
		// Clears StoryDownload's pending work along with the audio players.
		this._StoryDownload.ClearWork();
		AudioPlayerMain.Unload();
		AudioPlayerSub.Unload();
	}

	private void GotoOtherController()
	{
		this._Log.Info = "GotoOtherController(): " + this._Config.ToJson();
		try
		{
			// The scene change itself happens in GoingToOtherScene; only an exception from
			// StartCoroutine is caught here.
			StartCoroutine(this.GoingToOtherScene());
		}
		catch(System.Exception e)
		{
			this._Log.Error = "GotoOtherController(): " + e.Message + " @" + e.StackTrace;
		}
	}
	
	private void GotoAndroidCalbezo()
	{
		// Starts an activity in the same package through an Android Intent and passes the config
		// JSON as an extra; the intent and activity handles are disposed afterwards.
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		string pkgName = activity.Call<string>("getPackageName");
		AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
		intent.Call<AndroidJavaObject>("setClassName", pkgName, "com.voltage.activity.VLUnityNavigateActivity");
		intent.Call<AndroidJavaObject>("putExtra", "put_extra_unity_data", this._Config.ToJson());
		activity.Call("startActivity", intent);
		// 忘れずに dispose しておくこと
		intent.Dispose();
		activity.Dispose();
	}

	/// <summary>
	/// Result flags are written to prefs first, then the secret dialog runs, the mask closes, and
	/// the target scene is chosen.
	/// </summary>
	private IEnumerator GoingToOtherScene()
	{
		//Save for vpl scene.
		VLScriptPrefs.IsBannerRelease = this._Config.IsBannerRelease == GameConfig.Tribool.TRUE;
		VLScriptPrefs.IsOneEndClear = this._Config.IsOneEndClear == GameConfig.Tribool.TRUE;
		VLScriptPrefs.IsEndTipsDisplay = this._Config.IsEndTipsDisplay == GameConfig.Tribool.TRUE;
		VLScriptPrefs.IsClear = this._Config.IsClear == GameConfig.Tribool.TRUE;
		VLExtraSelectPrefs.FreeReadFlag = this._Config.IsFreePlayEnd == GameConfig.Tribool.TRUE ? "1" : "0" ;
		VLUserPrefs.HomeTipsFlag = this._Config.IsSecretAlert == GameConfig.Tribool.TRUE ? 1 : 0;
		if(this._Config.IsSecretAlert == GameConfig.Tribool.TRUE){ VLScriptPrefs.SecretAlertGStoryTypeId = this._Config.GstoryTypeId; }
		// A pending next story type takes priority over the current one, and it also carries the
		// next free-play and free-play-end flags.
		if(!string.IsNullOrEmpty(this._Config.NextGstoryTypeId))
		{
			VLScriptPrefs.GStoryTypeId = this._Config.NextGstoryTypeId;
			VLScriptPrefs.IsNextFreePlay = this._Config.IsNextFreePlay == GameConfig.Tribool.TRUE;
			// FreeRead分岐 プロローグ遊び放し分岐
			VLScriptPrefs.IsFreePlayEnd = this._Config.IsFreePlayEnd == GameConfig.Tribool.TRUE;
		}
		else if(!string.IsNullOrEmpty(this._Config.GstoryTypeId)){ VLScriptPrefs.GStoryTypeId = this._Config.GstoryTypeId; }
		// After a one-end clear, the current story type is also recorded for the end tips.
		if(this._Config.IsOneEndClear == GameConfig.Tribool.TRUE){ VLScriptPrefs.EndTipsGStoryTypeId = this._Config.GstoryTypeId; }
		
		// Secret dialog
		NSecretDialog.Singleton().Show(_Config.ClearDialogNumber, _Config.SecretDialogNumber);
		// Waits frame by frame until the secret dialog closes.
		while(NSecretDialog.Singleton().IsShowing())
		{
			yield return 0;
		}
		MaskingTransitionPlayer.Singleton().Close();
		// Waits 0.3 s after closing the mask before a movie scene can start.
		yield return new WaitForSeconds(0.3f); //黒が見えてるうちにムービースタートしたらバグる

		// A movie file in the config sends the user to the movie scene and skips the report tags
		// and the destination switch.
		if(!string.IsNullOrEmpty(this._Config.MovieFile))
		{
			VLScriptPrefs.MovieFileName = this._Config.MovieFile;
			this.MoveScene(VLScene.Movie);
			yield break;
		}
		
		//プロローグを見終わったときにタグを飛ばす
		VLLogUtil.Log("IsPrologueEnd : ", GameConfig.IsReportPrologueEnd);
		if(GameConfig.IsReportPrologueEnd){ VLRemarketingPlugin.ReportReadPrologue(); }
		//フリーメインから再生して終えたときにタグを飛ばす
		VLLogUtil.Log("IsFreePlayEnd : ", GameConfig.IsReportFreePlayEnd);
		if(GameConfig.IsReportFreePlayEnd){ VLRemarketingPlugin.ReportReadFree(); }
		
		// ReturnViewId decides the destination; any value not matching SELECT, STORY_SELECT or
		// EXTRA_SELECT falls through to Home.
		switch(GuiCommunicator.EnumParse<GuiCommunicator.FinishDestination>(this._Config.ReturnViewId))
		{
			case GuiCommunicator.FinishDestination.SELECT: 
			case GuiCommunicator.FinishDestination.STORY_SELECT: {
				this.CheckReview("RoadMapController");
				this.MoveScene(VLScene.StorySelect);
			} break;
			case GuiCommunicator.FinishDestination.EXTRA_SELECT: {
				CheckReview("ExtraStoryController");
				this.MoveScene(VLScene.ExtraSelect);
			} break;
			default: {
				CheckReview("HomeController");
				this.MoveScene(VLScene.Home);
			} break;
		}
	}
	
	/// <summary>
	/// True while a blind effect, a secret or love dialog, or any ImageEffect in ImageObjectTable
	/// is active.
	/// </summary>
	private bool IsRunningEffect()
	{
		if(BlindEffect.Singleton().IsActive()){ return true; }
		if(NLoveDialog.Singleton().IsShowing() || NSecretDialog.Singleton().IsShowing()){ return true; }
		
		bool isEffecting = false;
		for(int i=0; i<this.ImageObjectTable.Length; ++i)
		{
			ImageEffect effect = this.ImageObjectTable[i].GetComponent<ImageEffect>();
			if(effect == null){ continue; }
			if(effect.IsActive()){ isEffecting = true; }
		}
		return isEffecting;
	}
	
	/// <summary>
	/// Copies speed, wait and background colour from Option onto the text dialog.
	/// </summary>
	private void AssignTextStream()
	{
		this._TextDialog.StreamSpeed = this.Option.CurrentSpeedValue;
		this._TextDialog.StreamWait = this.Option.CurrentWaitValue;
		this._TextDialog.SetBackgroundColor(this.Option.BackBoardColor);
	}

	//------------------------------------------------------------------------------
	// Utilities.
	//------------------------------------------------------------------------------
	private string LoadUserAndScriptJson()
	{
		// Keys are the snake_case names that GameConfig.Parse receives through LoadJson.
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("dlap_uid", VLUserPrefs.DlapUid);
		data.Add("first_name", VLUserPrefs.FirstName);
		data.Add("last_name", VLUserPrefs.LastName);
		data.Add("gstory_type_id", VLScriptPrefs.GStoryTypeId);
		data.Add("scenario_id", VLScriptPrefs.ScenarioId);
		data.Add("branch_score", VLScriptPrefs.BranchScore);
		data.Add("score", VLScriptPrefs.Score);
		data.Add("return_view_name", VLScriptPrefs.ReturnViewName);
		return Util.MiniJson.Serialize(data);
	}

	/// <summary>
	/// Always prints; the on-screen notice appears only in debug mode with NoticeObj set, in green.
	/// </summary>
	private void Notice(string str)
	{
		print(str);
		if(this.NoticeObj == null || !this._Config.IsDebug()){ return; }
		this.NoticeObj.guiText.material.color = new Color(0.00f, 1.00f, 0.00f);
		this.NoticeObj.guiText.text = str;
	}

	private void Report(string msg)
	{
		// Both strings pass through GameError.SafeConvert, and the message gets a "UNITY/" prefix.
		msg = "UNITY/" + GameError.SafeConvert(msg);
		string version = GameError.SafeConvert(this._Config.VersionInfo);
		Cyvanor.ApiClient client = Cyvanor.ApiClient.Factory();
		client.Set("dlap_uid", this._Config.DlapUid);
		client.Set("stack_traces", new Dictionary<string, object>(){
			{"message", msg},
			{"version", version}
		});
		// Sent by GET to the error report handler path under the config's BaseUrl.
		client.RequestByGet(this._Config.BaseUrl + "cgi-bin/appli/appli_errorreport_handler.cgi");
	}

	private void CheckReview(string scene)
	{
		// A review prompt appears only after a clear that is not a one-end clear, and only while
		// the count is below the site limit; each prompt raises the count by one.
		if(VLScriptPrefs.IsClear && !VLScriptPrefs.IsOneEndClear && VLUserPrefs.ReviewCount < VLSiteData.Site.ReviewCount)
		{
			VLUserPrefs.ReviewCount++;
			VLDialog.StoreReview.Show(scene, "ReviewDialogResult");
		}
	}
}
