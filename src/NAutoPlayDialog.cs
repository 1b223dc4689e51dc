/*
 * Shows the current auto-play speed as a pulsing sprite and lets a press cycle to the next speed.
 * Show stores the shared option message and refreshes the sprite. OnPress advances that option,
 * sends it to StoryHandler, then refreshes the sprite again. While the dialog object is active,
 * Update pulses the sprite's brightness.
 */
using UnityEngine;

// オートプレイ ダイアログ
class NAutoPlayDialog : MonoBehaviour
{
    const int FRAME_LIMIT = 360; // 各フレームの終わりの値

    // 他クラスから呼び出す用
    static NAutoPlayDialog _Instance;

    /// <summary>
    /// ダイアログの NGUI オブジェクト
    /// </summary>
    public GameObject NguiObject;

    /// <summary>
    /// スピードの画像
    /// </summary>
    public UISprite SpeedSprite;

    /// <summary>
    /// スピードごとの画像名
    /// </summary>
    enum Speed
    {
        /// <summary>
        /// The member names double as sprite names through ToString.
        /// </summary>
        autoplay_1,   // 低速
        autoplay_2,   // 標準速度
        autoplay_3,   // 高速
    }

    /// <summary>
    /// オプション メッセージ
    /// </summary>
    GuiCommunicator.OptionMessage _Option;

    /// <summary>
    /// フレーム カウンタ
    /// </summary>
    int _Frame;

    public static NAutoPlayDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NAutoPlayDialog)) as NAutoPlayDialog;
        }

        return _Instance;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Start()
    {
        // 自身返す
        Singleton();

        // 隠しておく
        Hide();
    }

    /// <summary>
    /// ダイアログを表示。
    /// </summary>
    public void Show(GuiCommunicator.OptionMessage option)
    {
        // オプション オブジェクトを代入

        _Option = option;

        // スピードの画像を選択
        SelectSpeedImage();
    }

    /// <summary>
    /// ダイアログを隠す。
    /// </summary>
    public void Hide()
    {
        NguiObject.SetActive(false);
    }

    /// <summary>
    /// Nguiから呼び出す用
    /// </summary>
    public void OnPress()
    {
        // Needs Show to have stored _Option first; the option is advanced in place, and the same
        // object is sent to StoryHandler before the sprite is refreshed to the new speed.
        StoryHandler Handler = StoryHandler.Singleton();

        // 次の状態へ
        _Option.ChangeNextAuto();

        // 伝える
        Handler.OnReceiveMessage(this, _Option);

        // スピードの画像を選択
        SelectSpeedImage();

        VLLogUtil.Log(_Option.CurrentSpeed);
    }

    /// <summary>
    /// スピードの画像を選択
    /// </summary>
    private void SelectSpeedImage()
    {
        // ダイアログを表示

        NguiObject.SetActive(true);

        // スピードに応じて画像を選択

        if (_Option.CurrentSpeed == GuiCommunicator.Speed.AutoLow)
        {
            // A speed outside these three leaves the previous sprite name in place.
            SpeedSprite.spriteName = Speed.autoplay_1.ToString();
        }
        else if (_Option.CurrentSpeed == GuiCommunicator.Speed.AutoNormal)
        {
            SpeedSprite.spriteName = Speed.autoplay_2.ToString();
        }
        else if (_Option.CurrentSpeed == GuiCommunicator.Speed.AutoHigh)
        {
            SpeedSprite.spriteName = Speed.autoplay_3.ToString();
        }

        UIButton SpeedButton = SpeedSprite.gameObject.GetComponent<UIButton>();

        if (SpeedButton != null)
        {
            SpeedButton.normalSprite = null;
        }
    }

    /// <summary>
    /// フレームの更新の時呼び出される。
    /// </summary>
    void Update()
    {
        // Nothing animates while the dialog is hidden; _Frame keeps its value, so the pulse
        // resumes where it stopped.
        if (NguiObject.activeSelf == false) return;

        // Because FRAME_LIMIT / 2 is 180, the angle is _Frame degrees, and with steps of 3 the
        // period is 120 frames. Brightness runs from 1.0 at frame 90 down to 0.5 at frame 270.
        float wave = Mathf.Sin(_Frame * Mathf.PI / (FRAME_LIMIT / 2));
        float brightness = wave * 0.25f + 0.75f;
        SpeedSprite.color = new Color(brightness, brightness, brightness);

        _Frame += 3;
        // Wrapping keeps the counter between 0 and 357.
        _Frame = _Frame % FRAME_LIMIT;
    }
}
