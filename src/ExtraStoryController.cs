/*
 * Drives the extra-story selection screen. OnStart finds the scene's NGUI widgets, makes one panel
 * prefab for each story in the All list, and wires each panel's buttons to handlers that read the
 * story index back from the button's name. It also starts loading the genre atlas. After that,
 * each OnUpdate redraws the panels, the menu tabs and, while it is open, the detail view, all from
 * the story list of the selected tab. Story artwork comes from asset bundles that coroutines load
 * into a four-slot atlas array, where the slot is the story index modulo four. The array is
 * refilled when the scroll position or the tab changes. A purchase runs through a dialog, the
 * native plugin and a reload of the extra data in PriceEnd and CallBackExtra, while selectStory,
 * selectGenreTab and several prefs classes hold the state these steps share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExtraStoryController : AbstractVLSceneController
{

	/*
	 * 外部パラメーター
	 */
	/** ポピュラータブ */
	private const int GENRE_POPULAR = 0;
	/** すべてタブ */
	private const int GENRE_ALL = 1;
	/** サブジャンル1タブ */
	private const int GENRE_SPECIAL = 2;
	/** サブジャンル2タブ */
	private const int GENRE_EYE = 3;
	/** サブジャンル3タブ */
	private const int GENRE_SEASON = 4;
	/** サブジャンル4タブ */
	private const int GENRE_EVENT = 5;
	/** 有料パネル取得用 */
	private const int GENRE_BUY = 6;
	private const int GENRE_GETWEB = 2;
	private const int EXTRA_STORY_GENRE_ID = 4;
	/**	メニューボタンの数 */
	private const int MAX_MENU_BUTTON = 7;
	/** ここではパネルの横幅は180で制御するためパネル自体のサイズは180の倍数にします */
	private const int CHARA_PANEL_SIZE = 180;
	/**	ストーリー画像は4枚まで*/
	private const int MAX_STORY_PANEL = 4;
	/**	ストーリー購入ボタンはこの数分回す	*/
	private const int maxPriceButton = 3;
	/** 画像パック */
	private const string ATLAS_STORY = "ExtraStory";
	
	/** プレファブ取得用 */
	private const string EXTRA_STORY_PREFAB = "Prefabs/ExtraStoryPanelChara";
	/** パネル名 */
	private const string PANEL_NAME = "CharaPanel";
	/** こいつはキャラ */
	private const string BUTTON_CHARA = "ButtonChara";
	/** こいつはアルバムボタン */
	private const string BUTTON_ALBUM = "ButtonAlbum";
	/**　こいつは金額ボタン */
	private const string BUTTON_PRICE = "ButtonPrice";
	/** こいつはキャラ紹介 */
	private const string BUTTON_CHARA_INFO = "ButtonCharaIntro";
	/** こいつはオーダー順 */
	private const string IMAGE_ORDER = "ImageOrder";
	/** こいつは購入済みマーク */
	private const string imageBuyOkName = "ImageBuyOk";	
	/** メニューボタン */
	private const string BUTTON_MENU = "ButtonMenu";
	/**	キャラの詳細画面用メニュー */
	private const string PANELCHARADETAIL = "PanelCharaDetail";
	/** 描画範囲用スクロールビュー */
	private const string SCROLLVIEW = "ScrollView";
	/** キャラパネルのスクロール用 */
	private const string PANELMOVELIST = "PanelMoveList";
	/** 背景画像 */
	private const string IMAGEDETAILBG = "ImageDetailBg";
	private const string WebViewExtraStoryName = "WebViewExtraStory";
	/** メニューボタンの画像名 */
	private string[] buttonMenuImageName = new string[] {
			"button_selects4_sort_rank",
			"button_selects4_sort_all",
			"",
			"",
			"",
			"",
			"button_selects4_sort_buy"};
	
	/** 詳細画面の購入ボタン内の画像用 */
	private UISprite[] buttonCharaPriceImage = new UISprite[maxPriceButton];
	/** 同上 **/
	private UIButton[] buttonCharaPrice = new UIButton[maxPriceButton];
	/** 価格ボタン名用 */
	private const string buttonCharaPriceName = "ButtonCharaPrice";
	/** 画像パック */
	private const string atlasExtraStory = "Atlas";
	/// <summary>
	/// Sprite from atlasMaster shown on the middle detail button for stories whose PaymentFlag is
	/// not 0; it has the same value as buttonSelectStoryReadName.
	/// </summary>
	private const string buttonCharaPriceImageName = "button_select_storyeread";
	/** ロード時の画像 */
	private const string loadingBgName = "LoadingBg";
	/** 読み込むプレファブだぜ */
	private const string prefabLoadingName = "Prefabs/LoadingAnimation";
	/** 有料ストーリボタン */
	private const string buttonSelectPaidName = "button_select_paid";
	/** アルバムボタン画像 */
	private const string buttonAlbumName = "button_album";
	/** チュートリアルボタン */ 
	private const string imageTutoName = "ImageTuto";
	
	/// <summary>
	/// Sprite put on a panel's price button in OnUpdate when the story's PaymentFlag is not "0".
	/// </summary>
	private const string buttonSelectStoryReadName = "button_select_storyeread";
	/** キャラパネル一覧 **/
	private List<GameObject> charaPanelList;
	/** パネルのキャラ画像 */
	private List<UISprite> pmChara;
	/** パネルのアルバム画像 */
	private List<UISprite> pmAlbum;
	/** パネルの購入画像  */
	private List<UISprite> pmPrice;
	/** パネルの価格ボタン  */
	private List<UIButton> pmPriceButton;
	/** パネルのオーダー画像 */
	private List<UISprite> pmOrder;
	/** パネルの紹介画像 */
	private List<UISprite> pmInfo;
	/** パネルの購入済み画像 */
	private List<UISprite> pmBuyOk;
	private int charaPanelListX;
	/** アトラス */
	private UIAtlas atlasMaster;
	/// <summary>
	/// Set by LoadAtlas from the downloaded genre bundle and null until that coroutine finishes, so
	/// ranking images and sub-genre tab sprites have no atlas before then.
	/// </summary>
	private UIAtlas atlasGenreMaster;
	/// <summary>
	/// Counts failed loads of the genre bundle; LoadAtlas resets the stored version once it passes
	/// 10 and sets it back to 0 after a successful load.
	/// </summary>
	private int atlasGenreMasterErrorCount = 0;
	/** ジャンルアトラスのファイル名 */
	private readonly string atlasGenreMasterName = "DlExtraStory." + VLSiteData.Site.AssetExtension;
	/** キャラストーリーの背景画像　みたいなやつ*/
	private UISprite imageDetailBg;
	/** キャラの詳細メニューの基幹部分 */
	private GameObject panelCharaDetail;
	/** キャラパネル全体のスクロールよう */
	private UIGrid panelMoveList;
	/** メニューのボタン */
	private UISprite[] buttonMenu;
	/** ストーリー画像のアトラス */
	private UIAtlas[] atlasStory;
	/** アトラスをロード済みの先頭のストーリー番号 */
	private int atlasTopNo;
	/** キャラストーリーは何個あるか取得してくれる変数 */
	private int maxStoryCount;
	/** ロード時に表示されるオブジェクト */
	private GameObject loadingBg;
	/** ロード時に表示されるプレファブ */
	private GameObject prefabLoadingSet;
	/** チュートリアルボタン */
	private GameObject ImageTuto;
	/** 描画範囲用スクロールビュー */
	private UIPanel scrollView;
	/** エクストラ選択情報 */
	private VLExtraSelectDto extraSelectDto;
	/** 無料ボタン */
	private const int scenarioFreeButton = 0;
	/** 本編ボタン */
	private const int scenarioMain = 1;
	/** 完読ボタン */
	private const int scenarioEndButton = 2;
	/** ボタンの左右 */
	private const int buttonRight = 1;
	/// <summary>
	/// buttonLeft and buttonRight index buttonCharaPrice; indices 0, 1 and 2 also equal
	/// scenarioFreeButton, scenarioMain and scenarioEndButton, so one number picks both a detail
	/// button and its entry in CharaDetailDraw's arrays.
	/// </summary>
	private const int buttonLeft = 0;
	/// <summary>
	/// 選択しているストーリー番号
	/// </summary>
	private int selectStory;

	/// <summary>
	/// 選択しているタブ
	/// </summary>
	private IVLExtraGenre selectGenreTab;

	protected override void OnAwake ()
	{
		// OnStart builds every panel from extraSelectDto, so it has to be set here first.
		extraSelectDto = GetDto<VLExtraSelectDto> (VLScene.ExtraSelect);
		VLScriptPrefs.ReturnViewName = "extra";
	}

	/*
	 * スタート
	 */
	protected override void OnStart ()
	{
		// The tab stays All only while the panels are built; it is replaced by Popular further
		// down, before the first update.
		selectGenreTab = VLExtraGenre.All;
		/** 最初に７つのボタンを探してぇー */
		buttonMenu = new UISprite[MAX_MENU_BUTTON];
		// A missing ButtonMenu object makes Find return null and the GetComponent call throw here.
		for (int i = 0; i < MAX_MENU_BUTTON; i++) {
			/** インスペクタで名前をBUTTON_MENU　＋　番号にしておいてくだされ */
			buttonMenu [i] = GameObject.Find (BUTTON_MENU + i).GetComponent<UISprite> ();
		}
		
		this.atlasMaster = GameObject.Find (atlasExtraStory).GetComponent<UIAtlas> ();
		this.panelCharaDetail = GameObject.Find (PANELCHARADETAIL);
		this.ImageTuto = GameObject.Find (imageTutoName);
		// The three detail buttons are ButtonCharaPrice0 to 2; the suffix matches the case numbers
		// in OnPressCharaDetailPrice, which reads it back from the name.
		for (int i = 0; i < 3; i++) {
			GameObject b = GameObject.Find (buttonCharaPriceName + i);
			this.buttonCharaPrice [i] = b.GetComponent<UIButton> ();
			this.buttonCharaPriceImage [i] = b.GetComponent<UISprite> ();
		}
		this.scrollView = GameObject.Find (SCROLLVIEW).GetComponent<UIPanel> ();
		this.imageDetailBg = GameObject.Find (IMAGEDETAILBG).GetComponent<UISprite> ();

		// GameObject.Find returns only active objects, so activating the detail panel keeps any
		// objects under it findable until it is hidden again after the panels are built.
		this.panelCharaDetail.SetActive (true);
		this.panelMoveList = GameObject.Find (PANELMOVELIST).GetComponent<UIGrid> ();
		this.charaPanelList = new List<GameObject> ();
		this.pmChara = new List<UISprite> ();
		this.pmAlbum = new List<UISprite> ();
		this.pmPrice = new List<UISprite> ();
		this.pmOrder = new List<UISprite> ();
		this.pmInfo = new List<UISprite> ();
		this.pmPriceButton = new List<UIButton> ();
		this.pmBuyOk = new List<UISprite> ();
		this.atlasStory = new UIAtlas[MAX_STORY_PANEL];


		/* Loading用オブジェクトを生成 */
		this.loadingBg = GameObject.Find (loadingBgName);
		// The loading animation is parented under loadingBg, and then loadingBg is hidden;
		// PriceStert shows it and CallBackExtra hides it again.
		this.prefabLoadingSet = (GameObject)GameObject.Instantiate (Resources.Load (prefabLoadingName));
		this.prefabLoadingSet.transform.parent = this.loadingBg.transform;
		this.prefabLoadingSet.transform.localPosition = new Vector3 (300f, -140f, 0f);
		this.prefabLoadingSet.transform.localScale = Vector3.one;
		this.loadingBg.SetActive (false);
		/***********************/
		IList<VLExtraSelectStoryDto> storyList;
		/** キャラストーリーのパネル 作成*/
		storyList = extraSelectDto.GetStoryList (VLExtraGenre.All);
		// The panel count is fixed at the size of the All list; every per-panel list and loop uses
		// it, and each tab shows only the first listCount panels.
		this.maxStoryCount = storyList.Count;
		for (int i = 0; i < maxStoryCount; i++) {
			this.charaPanelList.Add ((GameObject)GameObject.Instantiate (Resources.Load (EXTRA_STORY_PREFAB)));
			/* 名前はIndexに合致させよう */
			this.charaPanelList [i].name = PANEL_NAME + i;
			this.charaPanelList [i].transform.parent = this.panelMoveList.transform;
			/* 座標とデカさも決めてあげねば 画面外で作成されてしまうでな */
			Vector3 position = this.charaPanelList [i].transform.localPosition;
			// Panels sit side by side 180 units apart, so panel 3 is at x = 540; LoadStoryAtlas
			// divides the scroll offset by the same size.
			position.x = i * CHARA_PANEL_SIZE;
			Vector3 scale = this.charaPanelList [i].transform.localScale;
			scale.x = 1;
			scale.y = 1;
			scale.z = 1;
			this.charaPanelList [i].transform.localPosition = position;
			this.charaPanelList [i].transform.localScale = scale;
		}
		this.panelCharaDetail.SetActive (false);

		// Tab slots 2 to 5 start as empty names and get the sub-genre image file names without
		// their extension here.
		buttonMenuImageName [GENRE_SPECIAL] = System.IO.Path.GetFileNameWithoutExtension (extraSelectDto.GetGenreDto (VLExtraGenre.Sub1).GenreImageFileName);
		buttonMenuImageName [GENRE_EYE] = System.IO.Path.GetFileNameWithoutExtension (extraSelectDto.GetGenreDto (VLExtraGenre.Sub2).GenreImageFileName);
		buttonMenuImageName [GENRE_SEASON] = System.IO.Path.GetFileNameWithoutExtension (extraSelectDto.GetGenreDto (VLExtraGenre.Sub3).GenreImageFileName);
		buttonMenuImageName [GENRE_EVENT] = System.IO.Path.GetFileNameWithoutExtension (extraSelectDto.GetGenreDto (VLExtraGenre.Sub4).GenreImageFileName);

		for (int i = 0; i < maxStoryCount; i++) {
			/** 以下ではそれぞれのパネルの子要素をGet */
			UIPanel panel = this.charaPanelList [i].GetComponent<UIPanel> ();
			UISprite imageChara = panel.transform.Find (BUTTON_CHARA).GetComponent<UISprite> ();
			UISprite imageAlbum = panel.transform.Find (BUTTON_ALBUM).GetComponent<UISprite> ();
			UISprite imagePrice = panel.transform.Find (BUTTON_PRICE).GetComponent<UISprite> ();
			UISprite imageOrder = panel.transform.Find (IMAGE_ORDER).GetComponent<UISprite> ();
			UISprite imageCharaInfo = panel.transform.Find (BUTTON_CHARA_INFO).GetComponent<UISprite> ();
			UIButton buttonPrice = panel.transform.Find (BUTTON_PRICE).GetComponent<UIButton> ();
			UISprite imageBuyOk = panel.transform.Find (imageBuyOkName).GetComponent<UISprite> ();
			/** パネルを押して詳細画面に移るためのボタン */
			UIButton buttonChara = imageChara.transform.GetComponent<UIButton> ();
			// The index suffix lets one shared handler find its panel at click time through
			// UIButton.current: "ButtonChara7" minus the prefix "ButtonChara" leaves "7".
			buttonChara.name = BUTTON_CHARA + i;
			EventDelegate.Add (buttonChara.onClick, delegate {
				/* This will access the name of the button */
				string str = UIButton.current.name.Substring (BUTTON_CHARA.Length);
				// Panel i shows entry i of the current tab's list in OnUpdate, so this index also
				// addresses that list in CharaDetailDraw and the other handlers.
				selectStory = int.Parse (str);
				VLExtraSelectPrefs.SelectStory = selectStory;
				// Saves the tab number whose genre is the current one, so OnStart can restore both
				// tab and story after a return from reading; if several numbers match, the last
				// one wins.
				for (int tab = 0; tab < MAX_MENU_BUTTON; tab++) {
					if (getGenreType (tab) == selectGenreTab) {
						VLExtraSelectPrefs.SelectTab = tab;
					}
				}
				this.panelCharaDetail.SetActive (true);
			});
			UIButton buttonCharaInfo = imageCharaInfo.transform.GetComponent<UIButton> ();
			buttonCharaInfo.name = BUTTON_CHARA_INFO + i;
			EventDelegate.Add (buttonCharaInfo.onClick, delegate {
				/* This will access the name of the button */
				string str = UIButton.current.name.Substring (BUTTON_CHARA_INFO.Length);
				// Unlike the character button, this one opens the detail view without saving the
				// selection to VLExtraSelectPrefs.
				selectStory = int.Parse (str);
				this.panelCharaDetail.SetActive (true);
			});
			/** パネルからアルバム画像に移動するときのCGIへのリンク取得 */
			UIButton buttonAlbum = imageAlbum.transform.GetComponent<UIButton> ();
			buttonAlbum.name = BUTTON_ALBUM + i;
			EventDelegate.Add (buttonAlbum.onClick, delegate {
				/* This will access the name of the button */
				string str = UIButton.current.name.Substring (BUTTON_ALBUM.Length);
				selectStory = int.Parse (str);
				IList<VLExtraSelectStoryDto> tabStoryList;
				// The story is looked up in the current tab's list, because the clicked panel
				// shows that list's entry with the same index.
				tabStoryList = extraSelectDto.GetStoryList (selectGenreTab);
				VLExtraSelectStoryDto target = tabStoryList [selectStory];
				string type = target.GenreId;
				VLScriptPrefs.GStoryTypeId = type;
				/** ウェブビューを開く */
				string viewAlbumUrl = VLCgi.ViewAlbum.UrlWithParams;
				this.OpenWebViewTypeDefault (viewAlbumUrl);
			});
			/** パネルから購入ボタンに対するCGIへのリンク取得 */
			UIButton buttonChareInfo = imagePrice.transform.GetComponent<UIButton> ();
			buttonChareInfo.name = BUTTON_PRICE + i;
			EventDelegate.Add (buttonChareInfo.onClick, delegate {
				/* This will access the name of the button */
				string str = UIButton.current.name.Substring (BUTTON_PRICE.Length);
				selectStory = int.Parse (str);
				IList<VLExtraSelectStoryDto> storyList2;
				storyList2 = extraSelectDto.GetStoryList (selectGenreTab);
				VLExtraSelectStoryDto target = storyList2 [selectStory];
				/*必須項目の抽出*/
				int payment = int.Parse (target.PaymentFlag);
				string productNumber = target.ProductNumber;
				string itemId = target.ItemId;
				if (payment == 0) {
					PriceStert (productNumber, itemId);
				} else if (payment == 1) {
					// The price button sets the mail flag to "0", while the detail view's free
					// button sets it to "1".
					VLUserPrefs.MailRegSkipFlag = "0";
					VLScriptPrefs.GStoryTypeId = target.GStoryTypeId;
					string callUrI = VLCgi.ViewChapter.UrlWithParams;
					OpenWebViewTypeDefault (callUrI);
				}

			});
			// Entries are appended in panel order, so index i in every pm list belongs to panel i.
			pmChara.Add (imageChara);
			pmAlbum.Add (imageAlbum);
			pmInfo.Add (imageCharaInfo);
			pmOrder.Add (imageOrder);
			pmPrice.Add (imagePrice);
			pmPriceButton.Add (buttonPrice);
			pmBuyOk.Add (imageBuyOk);
		}
		// -1 never equals a computed top number (those are 0 or more), so the next LoadStoryAtlas
		// call is forced to load.
		atlasTopNo = -1;
		/** ポピュラー取得 */
		selectGenreTab = getGenreType (GENRE_POPULAR);
		/** スクロール位置をもとの位置に戻してやる。 */
		this.panelMoveList.transform.localPosition = new Vector3 (0f, 0f, 0f);
		//１回読み込みをしないといけない
		LoadStoryAtlas ();
		/* Load Atlas */
		string url = "file://" + Application.persistentDataPath
			+ "/" + atlasGenreMasterName;
		VLLogUtil.Log(url);
		base.StartCoroutine (LoadAtlas (url));
		
		// This is the path taken when returning from the reader. GStoryTypeId must parse as an
		// int, or OnStart throws here. The detail view is reopened with the last selected story,
		// under the tab it was picked in, whose atlases then load again.
		if (VLExtraSelectPrefs.FreeReadFlag.Equals ("1") || int.Parse (VLScriptPrefs.GStoryTypeId) != 0) {
			// FreeReadFlag "1" shows the tutorial overlay, and the flag is cleared right after, so
			// the overlay appears for that one return only.
			if (VLExtraSelectPrefs.FreeReadFlag.Equals ("1")) {
				this.ImageTuto.SetActive (true);
			} else {
				this.ImageTuto.SetActive (false);
			}
			VLExtraSelectPrefs.FreeReadFlag = "0";
			
			//自由に読む読むボタンを押して戻ってきたとき
			selectStory = VLExtraSelectPrefs.SelectStory;
			// SelectTab is the tab number saved by the character button handler.
			selectGenreTab = getGenreType (VLExtraSelectPrefs.SelectTab);
			this.atlasTopNo = -1;
			this.panelCharaDetail.SetActive (true);


			
		} else {
			//戻ってきたとき本を出さない
			this.ImageTuto.SetActive (false);
		}
		/* ストーリーが3つ未満のときはスクロール禁止 */
		if (maxStoryCount < 3) {
			// Disabling the scroll view's BoxCollider stops it from receiving drags when there are
			// fewer than three stories.
			this.scrollView.gameObject.GetComponent<BoxCollider> ().enabled = false;
		}
	}
	
	/*
	 * 描画更新
	 */
	protected override void OnUpdate ()
	{
		/* 違うパネルを押す毎に情報を更新してやる 
		 * プレファブをあらかじめ作っといてあるんだにゃ
		 */

		IList<VLExtraSelectStoryDto> storyList;
		// Runs every frame and rebuilds all panel, tab and detail sprites from the current tab's
		// list.
		storyList = extraSelectDto.GetStoryList (selectGenreTab);
		/* リストの中身が0の場合 */
		int listCount = storyList.Count;
		// Panels are hidden on an empty list. CharaDetailDraw below runs only while the detail view
		// is shown.
		if (listCount == 0) {
			for (int i = 0; i < maxStoryCount; i++) {
				GameObject panel = this.charaPanelList [i];
				panel.SetActive (false);
			}
		} else {
			for (int i = 0; i < maxStoryCount; i++) {
				GameObject panel = this.charaPanelList [i];
				panel.SetActive (false);
			}
			// Atlas loads are asynchronous, so a slot can still hold an earlier story's atlas, or
			// null, for a few frames after this call.
			LoadStoryAtlas ();
			for (int i = 0; i < maxStoryCount; i++) {
				int no = i;
				GameObject panel = this.charaPanelList [i];
				// A tab list shorter than maxStoryCount leaves the trailing panels hidden.
				if (no < listCount) {
					panel.SetActive (true);
					VLExtraSelectStoryDto target = storyList [no];
					UISprite imageChara = this.pmChara [i];
					UISprite imageAlbum = this.pmAlbum [i];
					UISprite imagePrice = this.pmPrice [i];
					UISprite imageOrder = this.pmOrder [i];
					UISprite imageInfo = this.pmInfo [i];
					UISprite imageBuyOK = this.pmBuyOk [i];
					// The slot is picked by no % 4, the slot where LoadStoryAtlas puts story no.
					imageChara.atlas = atlasStory [no % MAX_STORY_PANEL];
					imageInfo.atlas = atlasStory [no % MAX_STORY_PANEL];

					imageOrder.atlas = atlasGenreMaster;
					imageChara.spriteName = System.IO.Path.GetFileNameWithoutExtension (target.StoryImageFileName);
					imageOrder.spriteName = System.IO.Path.GetFileNameWithoutExtension (target.RankingImageFileName);
					imageInfo.spriteName = System.IO.Path.GetFileNameWithoutExtension (target.StoryIntroImageFileName);
					// Stories with PaymentFlag "0" get their album button moved to y -500, an
					// empty purchased mark and their own buy image from the story atlas; other
					// stories get the album at y -190 and master-atlas sprites.
					if (target.PaymentFlag.Equals ("0")) {
						Vector3 pos = imageAlbum.transform.localPosition;
						pos.y = -500;
						imageAlbum.transform.localPosition = pos;
						imageBuyOK.spriteName = "";
						imagePrice.atlas = atlasStory [no % MAX_STORY_PANEL];
						imagePrice.spriteName = System.IO.Path.GetFileNameWithoutExtension (target.BuyButtonImageFileName);


					} else {
						Vector3 pos = imageAlbum.transform.localPosition;
						pos.y = -190;
						imageAlbum.transform.localPosition = pos;
						imageBuyOK.atlas = atlasMaster;
						imageBuyOK.spriteName = buttonSelectPaidName;
						imageAlbum.atlas = atlasMaster;
						imageAlbum.spriteName = buttonAlbumName;
						imagePrice.atlas = atlasMaster;
						imagePrice.spriteName = buttonSelectStoryReadName;
					}

					// BuyFlag "0" disables the UIButton component of the price button; any other
					// value enables it.
					if (target.BuyFlag.Equals ("0")) {
						UIButton buttonChareInfo = this.pmPriceButton [i];
						buttonChareInfo.enabled = false;
					} else {
						UIButton buttonChareInfo = this.pmPriceButton [i];
						buttonChareInfo.enabled = true;
					}

				} else {
					panel.SetActive (false);
				}
			}
			/** ボタン内の画像操作 */
			for (int i = 0; i < MAX_MENU_BUTTON; i++) {
				IVLExtraGenre genre = getGenreType (i);
				IList<VLExtraSelectStoryDto> genreStoryList;
				genreStoryList = extraSelectDto.GetStoryList (genre);
				// The sprite name is the base name plus "_on" for the selected tab and "_cs" for a
				// genre with no stories; an unselected empty Popular tab gets
				// "button_selects4_sort_rank_cs".
				string headerName = buttonMenuImageName [i];
				/** 押したボタンを光らせるなどの処理 */
				if (genre == selectGenreTab) {
					headerName += "_on";
				}
				/** ストーリーがないジャンルのボタンは無効表示 */
				if (genreStoryList.Count == 0) {
					headerName += "_cs";
				}
				// Only tabs 2 to 5, the sub-genres, take their sprites from the downloaded genre
				// atlas; tabs 0, 1 and 6 use atlasMaster.
				if (GENRE_ALL < i && i < GENRE_BUY) {
					buttonMenu [i].atlas = atlasGenreMaster;
				} else {
					buttonMenu [i].atlas = atlasMaster;
				}
				buttonMenu [i].spriteName = headerName;
			}
		}
		// Runs even when the tab list is empty.
		if (this.panelCharaDetail.activeSelf) {
			this.CharaDetailDraw ();
		}
	}

	/// <summary>
	/// ストーリー画像のアトラスをロードします
	/// </summary>
	private void LoadStoryAtlas ()
	{
		//現在位置とトップナンバーからロードする画像を決める
		Vector3 pos = this.scrollView.transform.localPosition;

		// Dragging left moves the scroll view to negative x. With pos.x = -400, the value is
		// 400/180 = 2.22, truncated to 2. With pos.x = 100 it truncates toward zero to 0, and with
		// pos.x = 200 it becomes -1, which the check below skips.
		int topNum = (int)-(pos.x / CHARA_PANEL_SIZE);
		VLLogUtil.Log("pos " + pos.x);

		// Reloads only when the leftmost visible panel changes or a tab change resets atlasTopNo,
		// so per-frame calls are cheap. It loads up to four atlases starting at topNum, story n into
		// slot n % 4.
		if (topNum >= 0 && topNum != this.atlasTopNo) {
			//　トップナンバーとアトラストップナンバーが違うならロードする
			for (int i = 0; i < MAX_STORY_PANEL; i++) {
				// Each load is bounded by both the panel count and the current tab's list length.
				if (topNum + i < maxStoryCount && topNum + i < this.extraSelectDto.GetStoryList (selectGenreTab).Count) {	
					VLExtraSelectStoryDto storyDto = this.extraSelectDto.GetStoryList (selectGenreTab) [topNum + i];
					string atlasName = storyDto.Atlas;





					// With topNum 2, stories 2, 3, 4 and 5 go into slots 2, 3, 0 and 1, the same
					// slots OnUpdate reads.
					ChangeStoryAtlas (atlasName, (topNum + i) % MAX_STORY_PANEL);
				}
			}
			// The top number is recorded at once, before the coroutines finish, so they are not
			// started again on the next frame.
			this.atlasTopNo = topNum;
		}
	}

	private void ChangeStoryAtlas (string atlasName, int slot)
	{

		string url = "file://" + Application.persistentDataPath
			+ "/" + atlasName + "." + VLSiteData.Site.AssetExtension;
		// The bare file name is passed along so that a failed load can reset that file's stored
		// version.
		StartCoroutine (LoadStoryAtlasBundle (url, slot, atlasName + "." + VLSiteData.Site.AssetExtension));
	}

	/// <summary>
	/// Waits for the bundle, takes the first UIAtlas found on the bundle's GameObjects and stores
	/// it in the given slot of atlasStory.
	/// </summary>
	private IEnumerator LoadStoryAtlasBundle (string url, int slot, string fileName)
	{
		WWW www = new WWW (url);
		yield return www;
		if (www == null) {
			yield break;
		}
		// A failed load also sets the user's InitErrorFlag.
		if (www.error != null) {
			// Resetting the stored version to 0 presumably makes the bundle download again.
			VLDlVersionPrefs.SetVersion (fileName, 0);
			VLUserPrefs.InitErrorFlag = 1;
			yield return www;
		}
		// Without a bundle the slot keeps whatever atlas it held before.
		if (www.assetBundle == null) {
			yield break;
		}
		// Instantiate asset bundle
		AssetBundle bundle = www.assetBundle;
		Object[] list = bundle.LoadAll ();
		List<UIAtlas> atlases = new List<UIAtlas> ();
		foreach (Object obj in list) {
			if (obj is GameObject) {
				UIAtlas atlas = (obj as GameObject).GetComponent<UIAtlas> ();
				if (atlas != null) {
					atlases.Add (atlas);
				}
			}
		}
		// Only the first atlas in the order of LoadAll is kept.
		this.atlasStory [slot] = atlases.ToArray () [0];
		// Unload(false) releases the bundle while the loaded atlas objects stay in use.
		bundle.Unload (false);
		www = null;
	}

	/// <summary>
	/// Same bundle-to-atlas steps as LoadStoryAtlasBundle, but the single result becomes
	/// atlasGenreMaster.
	/// </summary>
	private IEnumerator LoadAtlas (string url)
	{
		WWW www = new WWW (url);
		yield return www;
		if (www == null) {
			yield break;
		}
		if (www.error != null) {
			atlasGenreMasterErrorCount++;
			// After more than 10 failures, the stored version of the genre bundle is set to 0.
			if (atlasGenreMasterErrorCount > 10) {
				VLDlVersionPrefs.SetVersion (atlasGenreMasterName,
					0);
			}
			yield return www;
		}
		if (www.assetBundle == null) {
			yield break;
		}
		// Instantiate asset bundle
		AssetBundle bundle = www.assetBundle;
		Object[] list = bundle.LoadAll ();
		List<UIAtlas> atlases = new List<UIAtlas> ();
		foreach (Object obj in list) {
			if (obj is GameObject) {
				UIAtlas atlas = (obj as GameObject).GetComponent<UIAtlas> ();
				if (atlas != null) {
					atlases.Add (atlas);
				}
			}
		}
		this.atlasGenreMaster = atlases.ToArray () [0];
		bundle.Unload (false);
		www = null;
		// A successful load clears the failure count.
		atlasGenreMasterErrorCount = 0;
	}

	/// <summary>
	/// 選択されているキャラの画像を表示指定
	/// </summary>
	private void CharaDetailDraw ()
	{





		// selectStory indexes the current tab's list, the same list the panels were drawn from.
		VLExtraSelectStoryDto extraStory = extraSelectDto.GetStoryList (selectGenreTab) [selectStory];
		// These four arrays are indexed by button number: 0 free, 1 main, 2 end. Where a button
		// has no flag of its own, the constant 1 fills the slot, so the free button counts as
		// bought and paid, and the main button always counts as displayed.
		string[] imageChareBuyArray = new string[] {
				System.IO.Path.GetFileNameWithoutExtension (extraStory.BuyButtonFreeImageFileName),
				System.IO.Path.GetFileNameWithoutExtension (extraStory.BuyButtonImageFileName),
				System.IO.Path.GetFileNameWithoutExtension (extraStory.BuyButtonEndImageFileName)};
		int[] checkArray = new int[] {
				scenarioMain,
				int.Parse (extraStory.BuyFlag),
				int.Parse (extraStory.BuyEndFlag)
			};
		int[] checkPayArray = new int[] {
				scenarioMain,
				int.Parse (extraStory.PaymentFlag),
				int.Parse (extraStory.PaymentEndFlag)
			};
		int[] chekiDisplayArray = new int[] {
				int.Parse (extraStory.FreeDisplayFlag),
				scenarioMain,
				int.Parse (extraStory.EndDisplayFlag)
			};
		int freeButtonXPos = 40;
		int centerButtonXPos = 150;
		int buyButtonXPos = 200;
		int buttonYpos = -185;
		int buttonOutOfLineYpos = 1000;
		
		
		// Main PaymentFlag 0 gives free and buy images from the story's atlas slot. If
		// FreeDisplayFlag is 1, free sits at x 40 and buy at x 200; otherwise free is parked at y
		// 1000 and buy is centered at x 150. The end button is not moved here.
		if (checkPayArray [scenarioMain] == 0) {
			buttonCharaPriceImage [buttonLeft].atlas = atlasStory [selectStory % MAX_STORY_PANEL];
			buttonCharaPriceImage [buttonLeft].spriteName = imageChareBuyArray [scenarioFreeButton];
			buttonCharaPriceImage [buttonRight].atlas = atlasStory [selectStory % MAX_STORY_PANEL];
			buttonCharaPriceImage [buttonRight].spriteName = imageChareBuyArray [scenarioMain];
			if (chekiDisplayArray [scenarioFreeButton] == scenarioMain) {
				/**　こっちは無料のボタンを見せる */
				this.buttonCharaPrice [buttonLeft].transform.localPosition = new Vector3 (freeButtonXPos, buttonYpos, 0);
				this.buttonCharaPrice [buttonRight].transform.localPosition = new Vector3 (buyButtonXPos, buttonYpos, 0);
			} else {
				/* 無料のものをしまっておく */
				this.buttonCharaPrice [buttonLeft].transform.localPosition = new Vector3 (freeButtonXPos, buttonOutOfLineYpos, 0);
				this.buttonCharaPrice [buttonRight].transform.localPosition = new Vector3 (centerButtonXPos, buttonYpos, 0);
			}
		} else {
			// For other payment values, the free button is parked and the middle button gets the
			// master-atlas read sprite. The end button is placed at x 200, with the middle one at
			// x 40, only when PaymentEndFlag is 0 and EndDisplayFlag is 1.
			this.buttonCharaPrice [buttonLeft].transform.localPosition = new Vector3 (freeButtonXPos, buttonOutOfLineYpos, 0);
			this.buttonCharaPriceImage [buttonRight].atlas = atlasMaster;
			this.buttonCharaPriceImage [buttonRight].spriteName = buttonCharaPriceImageName;
			this.buttonCharaPriceImage [2].atlas = atlasStory [selectStory % 4];
			this.buttonCharaPriceImage [2].spriteName = imageChareBuyArray [2];
			if ((checkPayArray [2] == 0) && chekiDisplayArray [2] == 1) {
				//　完読ボタンも表示する
				this.buttonCharaPrice [1].transform.localPosition = new Vector3 (freeButtonXPos, buttonYpos, 0);
				this.buttonCharaPrice [2].transform.localPosition = new Vector3 (buyButtonXPos, buttonYpos, 0);
			} else {
				this.buttonCharaPrice [1].transform.localPosition = new Vector3 (centerButtonXPos, buttonYpos, 0);
				this.buttonCharaPrice [2].transform.localPosition = new Vector3 (buyButtonXPos, buttonOutOfLineYpos, 0);
			}
		}
		/* 購入ボタン部分の有効化無効化制御 */
		for (int i = 0; i < maxPriceButton; i++) {
			// 有料の制御
			if (checkPayArray [i] == 0) {
				if (checkArray [i] == 0) {
					this.buttonCharaPrice [i].enabled = false;
			
			
				} else {
					this.buttonCharaPrice [i].enabled = true;
				}
			} else {
				this.buttonCharaPrice [i].enabled = true;
			}
		}
		/* 背景とパネルは同じアトラス */
		imageDetailBg.atlas = atlasStory [selectStory % MAX_STORY_PANEL];
		imageDetailBg.spriteName = System.IO.Path.GetFileNameWithoutExtension (extraStory.BgExtraDiscripImageFileName);
	}

	/// <summary>
	/// ジャンル番号からジャンルを取得する
	/// </summary>
	/// <returns>The genre type.</returns>
	/// <param name="no">No.</param>
	private IVLExtraGenre getGenreType (int no)
	{
		// The menu sprites in buttonMenuImageName follow this index order.
		switch (no) {
		case GENRE_POPULAR:
			return VLExtraGenre.Popular;
		case GENRE_ALL:
			return VLExtraGenre.All;
		case GENRE_SPECIAL:
			return VLExtraGenre.Sub1;
		case GENRE_EYE:
			return VLExtraGenre.Sub2;
		case GENRE_SEASON:
			return VLExtraGenre.Sub3;
		case GENRE_EVENT:
			return VLExtraGenre.Sub4;
		case GENRE_BUY:
			return VLExtraGenre.Payment;
		default:
			return VLExtraGenre.All;
		}
	}
	
	#region ボタンイベント
	/// <summary>
	/// ジャンルのタブとキャラの選択状態の切り替えボタンを押した時
	/// </summary>
	/// <param name="button">Button.</param>
	public void OnPressMenuButton (GameObject button)
	{
		// The tab number is the last character of the button name, so "ButtonMenu6" gives 6, and
		// only one-digit suffixes work.
		int tabNo = int.Parse (button.name.Substring (button.name.Length - 1));
		IVLExtraGenre genre;
		genre = getGenreType (tabNo);
		IList<VLExtraSelectStoryDto> storyList;
		storyList = extraSelectDto.GetStoryList (genre);
		int listCount = storyList.Count;
		// Pressing an empty genre keeps the current tab, but the detail view still closes.
		if (listCount > 0) {
			this.selectGenreTab = genre;
			// Resetting the top number makes the next LoadStoryAtlas load the new tab's atlases.
			this.atlasTopNo = -1;
		}
		this.panelCharaDetail.SetActive (false);
	}
	
	/// <summary>
	/// ホームボタンを押した時
	/// </summary>
	public void OnPressHomeButton ()
	{
		this.MoveScene (VLScene.Home);
	}
	
	/// <summary>
	/// キャラ紹介の戻るボタン
	/// </summary>
	public void OnPressReturnButton ()
	{
		this.panelCharaDetail.SetActive (false);
	}



	
	/// <summary>
	/// 詳細部分のタップ
	/// </summary>
	public void OnPressCharaDetailPrice ()
	{
		// The last character of the detail button's name picks the case below; numbers other than
		// 0 to 2 do nothing.
		string buttonNum = UIButton.current.name.Substring (UIButton.current.name.Length - 1);
		VLLogUtil.Log(new object[] {" OnPressCharaDetailButton " + buttonNum});
		VLExtraSelectStoryDto extraStory = extraSelectDto.GetStoryList (selectGenreTab) [selectStory];
		int payment = int.Parse (extraStory.PaymentFlag);
		string productNumber = extraStory.ProductNumber;
		string productEndNumber = extraStory.ProductEndNumber;
		string productSecretNumber = extraStory.ProductSecretNumber;
		string itemId = extraStory.ItemId;
		string itemEndId = extraStory.ItemEndId;
		string itemSecretId = extraStory.ItemSecretId;
		switch (int.Parse (buttonNum)) {
		case scenarioFreeButton:
			// The free button sets the mail flag to "1", and the paid route below sets it to "0".
			VLUserPrefs.MailRegSkipFlag = "1";
			VLScriptPrefs.GStoryTypeId = extraStory.GStoryTypeId;
			string callUrI = VLCgi.ViewChapter.UrlWithParams;
			OpenWebViewTypeDefault (callUrI);
			break;
		case scenarioMain:
			if (payment == 0) {
				PriceStert (productNumber, itemId);
			} else {
				VLUserPrefs.MailRegSkipFlag = "0";
				VLScriptPrefs.GStoryTypeId = extraStory.GStoryTypeId;
				callUrI = VLCgi.ViewChapter.UrlWithParams;
				OpenWebViewTypeDefault (callUrI);
			}
			break;
		case scenarioEndButton:
			// The end button always goes to purchase, with the end product and item.
			PriceStert (productEndNumber, itemEndId);
			break;
		}
	}
	
	/// <summary>
	/// 課金開始
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	public void PriceStert (string productId, string itemId)
	{
		VLLogUtil.Log(new object[] {"productId " + productId + " imteID " + itemId});
		// The loading overlay stays up until CallBackExtra hides it after the data reload.
		this.loadingBg.SetActive (true);
		VLPurchasePrefs.ProductNumber = productId;
		// Stores this controller's object name and PriceEnd in VLPurchasePrefs as the return
		// target; PriceEnd reloads the story data afterward.
		VLPurchasePrefs.ReturnObjectName = "ExtraStoryController";
		VLPurchasePrefs.ReturnMethodName = "PriceEnd";

		VLPurchasePrefs.ItemId = itemId;
		//ここでダイアログ呼び出し
		VLDialog.Purchase.Show (base.name, "CallBackPurchaseDialog");
	}
	
	/// <summary>
	/// 課金確認ダイアログの返信
	/// </summary>
	/// <param name="select">Select.</param>
	public void CallBackPurchaseDialog (string select)
	{
		// OK hands the purchase to the plugin, and NG goes straight to PriceEnd, which reloads the
		// data and then clears the loading overlay; any other answer leaves the overlay shown.
		if (VLDialog.IsOK (select)) {
			VLPlugin.Purchase ();
		}
		if (VLDialog.IsNG (select)) {
			PriceEnd ();
		}
	}
	
	/// <summary>
	/// エクストラ情報取得後のコールバック
	/// </summary>
	/// <param name="dto">Dto.</param>
	public void CallBackExtra (VLExtraSelectDto dto)
	{
		// OnUpdate reads its lists from this DTO every frame, so the new data shows on the next
		// frame; the panel count stays at maxStoryCount.
		this.extraSelectDto = dto;
		this.loadingBg.SetActive (false);
	}
	
	
	/// <summary>
	/// 課金後の動作
	/// </summary>
	public void PriceEnd ()
	{
		VLLogUtil.Log(new object[] {"Price End"});
		VLLogUtil.Log(new object[] {"Price End"});
		// CallBackExtra receives the DTO that the DAO returns.
		CallDao<VLExtraSelectDto> (new VLAppliGetExtraStoryDao (), CallBackExtra);
	}

	public void OnPressTuto ()
	{
		/* チュートリアルを消す */
		this.ImageTuto.SetActive (false);
	}

	public void ReviewDialogResult (string index)
	{
		// OK opens the store page and then quits the application; any other answer does nothing.
		if (VLDialog.IsOK (index)) {
			Application.OpenURL (VLSiteData.Site.StoreURL);
			Application.Quit ();
		}
	}
	#endregion
}
