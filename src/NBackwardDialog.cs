using UnityEngine;

// バックワード ダイアログ
class NBackwardDialog : MonoBehaviour
{
    const int FRAME_LIMIT = 360; // 各フレームの終わりの値

    // 他クラスから呼び出す用
    static NBackwardDialog _Instance;

    /// <summary>
    /// フレーム カウンタ
    /// </summary>
    int _Frame;

    /// <summary>
    /// ダイアログの NGUI オブジェクト
    /// </summary>
    public GameObject NguiObject;

    /// <summary>
    /// バックワード背景
    /// </summary>
    public UISprite NguiBackground;

    public static NBackwardDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NBackwardDialog)) as NBackwardDialog;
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
    public void Show()
    {
        // ダイアログを表示

        NguiObject.SetActive(true);
    }

    /// <summary>
    /// ダイアログを隠す。
    /// </summary>
    public void Hide()
    {
        NguiObject.SetActive(false);
    }

    /// <summary>
    /// フレームの更新
    /// </summary>
    void Update()
    {
        // The background pulses only while visible, with brightness between 0.5 and 1.0.
        if (NguiObject.activeSelf == false) return;

        // 明滅
        float wave = Mathf.Sin(_Frame * Mathf.PI / (FRAME_LIMIT / 2));
        float brightness = wave * 0.25f + 0.75f;
        NguiBackground.color = new Color(brightness, brightness, brightness);

        // A step of 10 out of 360 gives one pulse every 36 frames, faster than the auto-play
        // dialog.
        _Frame += 10;
        _Frame = _Frame % FRAME_LIMIT;
    }
}
