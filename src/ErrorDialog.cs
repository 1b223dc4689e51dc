/*
 * Shows an error as a modal IMGUI window over a dimmed screen, with a retry button when the error
 * allows it and a finish button. Show stores the error, sizes the window and raises the static
 * NMaskDialog.IsShown flag. While _IsShown is set, OnGUI draws the mask and the window each frame,
 * and DrawComponents draws and handles the buttons. Both buttons call Hide, which clears both
 * flags, and only finish also notifies StoryHandler.
 */
using System;
using UnityEngine;
using GameError = Melvemex.GameError;

/// <summary>
/// エラーダイアログ
/// </summary>
public class ErrorDialog : MonoBehaviour
{
    // 他クラスから呼び出す用
    static ErrorDialog _Instance;

    /// <summary>
    /// The window is centred and covers half the screen each way; it is reassigned from
    /// GUI.ModalWindow so it keeps whatever position IMGUI returns.
    /// </summary>
    Rect _WindowRect;
    bool _IsShown;
    GameError.Item _Error;

    public GUISkin ErrorSkin;

    public static ErrorDialog Singleton()
    {
        // Caches the first instance found in the scene; if none exists, this returns null.
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (ErrorDialog)) as ErrorDialog;
        }

        return _Instance;
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// ゲーム エラーダイアログを表示。
    /// </summary>
    public void Show(GameError.Item error)
    {
        if (!_IsShown)
        {
            _IsShown = true;
        }

        // Recomputed on every Show using integer division: a 1920x1080 screen gives x 480, y 270,
        // width 960 and height 540.
        _WindowRect = new Rect(Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2);

        _Error = error;

        // NMaskDialog's Update reads this flag and activates its mask object on its next frame.
        NMaskDialog.IsShown = true;
    }

    /// <summary>
    /// ゲーム エラーダイアログを隠す。
    /// </summary>
    public void Hide()
    {
        if (_IsShown)
        {
            _IsShown = false;
        }

        NMaskDialog.IsShown = false;
    }

    void OnGUI()
    {
        if (!_IsShown) return;

        // 後ろを塗りつぶす

        GuiDrawBackMask();

        // ダイアログを描画

        _WindowRect = GUI.ModalWindow(0/* ID */, _WindowRect, DrawComponents, String.Empty, ErrorSkin.window);
    }

    /// <summary>
    /// ダイアログ内のコンポーネントを描画の描画
    /// </summary>
    /// <param name="wid">ID(ModalWindow )</param>
    void DrawComponents(int wid)
    {
        GuiConfig Config = GuiConfig.Singleton();
        int ButtonHeight = Config.ButtonHeight;
        int ButtonWidth = Config.ButtonWidth * 2;
        int Space = Config.Space;

        // Font sizes are written into the shared skin on every draw, so they follow the current
        // GuiConfig values.
        ErrorSkin.label.fontSize = Config.FontSize;
        ErrorSkin.button.fontSize = Config.MiniFontSize;

        // エラー メッセージ

        string ErrorMessage = _Error.ForJapanese;

        string RetryLabel = "リトライ";
        string FinishLabel = "終了";
        // Switches the message and both button labels to English when only ASCII text may be
        // shown.
        if (Debuggable.Singleton().IsAsciiCodeOnly)
        {
            ErrorMessage = _Error.ForEnglish;

            RetryLabel = "Retry";
            FinishLabel = "Finish";
        }


        // ストーリ ハンドラにメッセージを送信
        GuiCommunicator.ErrorMessage StoryMessage = new GuiCommunicator.ErrorMessage();

        // The message fills the middle of the window: a 960x540 window gives a label rect at x
        // 120, y 135, 720 wide and 270 high.
        GUI.Label(new Rect(_WindowRect.width / 8f, _WindowRect.height / 4f, _WindowRect.width * 3f / 4f, _WindowRect.height * 1f / 2f), ErrorMessage, ErrorSkin.label);

        // リトライ ボタン(左)

        if (_Error.IsEnableRetry())
        {
            if (GUI.Button(new Rect(Space, _WindowRect.height - Space - ButtonHeight, ButtonWidth, ButtonHeight), RetryLabel, ErrorSkin.button))
            {
                // Retry runs the error's retry action and closes the dialog without sending
                // StoryHandler anything.
                _Error.InvokeRetry();
                Hide();
            }
        }

        // 終了ボタン(右)

        if (GUI.Button(new Rect(_WindowRect.width - ButtonWidth - Space, _WindowRect.height - Space - ButtonHeight, ButtonWidth, ButtonHeight), FinishLabel, ErrorSkin.button))
        {
            _Error.InvokeFinish();
            // The dialog is hidden before the message is sent, so the dialog and mask flags are
            // already cleared when StoryHandler handles the finish.
            StoryMessage.IsFinishing = true;
            Hide();

            // ストーリハンドラにメッセージを送信
            StoryHandler.Singleton().OnReceiveMessage(this, StoryMessage);
        }
    }

    /// <summary>
    /// 背景を暗転
    /// </summary>
    public void GuiDrawBackMask()
    {
        Color OldColor = GUI.backgroundColor;
        // Gives the full-screen box a half-transparent black tint; the button's click result is
        // discarded.
        GUI.backgroundColor = new Color(0, 0, 0, 0.5f);

        // 背景の高さ、幅を取得
        float BackgroundWidth = Screen.width;
        float BackgroundHeight = Screen.height;

        // 後ろを暗転
        GUI.Button(new Rect(0, 0, BackgroundWidth, BackgroundHeight), String.Empty, ErrorSkin.box);

        // Restores the tint so the window drawn afterwards isn't darkened.
        GUI.backgroundColor = OldColor;
    }
}
