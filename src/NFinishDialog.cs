/*
 * A finish dialog that sends StoryHandler a FinishMessage naming the select or home screen and
 * then hides itself. Any press on its own collider closes it without sending a message.
 */
using UnityEngine;

// 終了ダイアログ
class NFinishDialog : MonoBehaviour
{
    // 他クラスから呼び出す用
    static NFinishDialog _Instance;

    /// <summary>
    /// ダイアログの NGUI オブジェクト
    /// </summary>
    public GameObject NguiObject;

    /// <summary>
    /// Write-only; it changes just the local y and keeps x and z.
    /// </summary>
    private float _Y
    {
        set
        {
            Vector3 Local = NguiObject.transform.localPosition;
            Local.y = value;
            NguiObject.transform.localPosition = Local;
        }
    }

    public static NFinishDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NFinishDialog)) as NFinishDialog;
        }

        return _Instance;
    }

    /// <summary>
    /// ダイアログを表示中
    /// </summary>
    /// <returns>表示中は真。それ以外は偽。</returns>
    public bool IsShown()
    {
        return NguiObject.activeSelf;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Start()
    {
        // Uses this component's own object as the dialog, replacing any inspector value. Singleton
        // then caches the instance before Hide deactivates it, since FindObjectOfType skips
        // inactive objects.
        NguiObject = this.gameObject;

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
        // Resets the vertical offset to 0 each time the dialog opens.
        _Y = 0f;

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
    /// 選択画面
    /// </summary>
    public void OnStory()
    {
        // The message is sent before hiding, so the dialog is still active while StoryHandler
        // handles it.
        StoryHandler.Singleton().OnReceiveMessage(this, new GuiCommunicator.FinishMessage() {Destination = GuiCommunicator.FinishDestination.SELECT});

        Hide();
    }

    /// <summary>
    /// ホーム画面
    /// </summary>
    public void OnHome()
    {
        StoryHandler.Singleton().OnReceiveMessage(this, new GuiCommunicator.FinishMessage() {Destination = GuiCommunicator.FinishDestination.HOME});

        Hide();
    }

    /// <summary>
    /// キャンセルしてダイアログを閉じる
    /// </summary>
    public void OnCancel()
    {
        Hide();
    }

    /// <summary>
    /// タッチした
    /// </summary>
    /// <remarks>NGUIからのコール</remarks>
    public void OnPress(bool isDown)
    {
        // Press-down, not release, closes the dialog.
        if (isDown)
        {
            OnCancel();
        }
    }
}
