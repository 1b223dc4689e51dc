/*
 * Pages through a list of history texts one at a time, drawing the current text with IMGUI over an
 * NGUI panel. Show starts at the last entry. The previous and next buttons, or a horizontal drag,
 * move the index through UpdateText. UpdateText clamps the index, toggles the arrow buttons at
 * either end and sets _Current for OnGUI. A press on the panel closes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 履歴ダイアログ
class NHistoryDialog : MonoBehaviour
{
    // 他クラスから呼び出す用
    static NHistoryDialog _Instance;
    List<string> _Texts;
    int _TextsIndex;
    string _Current;

    /// <summary>
    /// ダイアログの NGUI オブジェクト
    /// </summary>
    public GameObject NguiObject;

    /// <summary>
    /// ◀ ボタン
    /// </summary>
    public GameObject NguiPrevious;

    /// <summary>
    /// ▶ ボタン
    /// </summary>
    public GameObject NguiNext;

    /// <summary>
    /// ラベルのコンポーネント
    /// </summary>
    public UILabel LabelComponent;

    /// <summary>
    /// フォントのスタイル
    /// </summary>
    public GUIStyle FontStyle;

    // OnGUI で表示するラベルの領域
    private Rect _LabelRect;
    /// <summary>
    /// Set by the first drag of a press and cleared on release, so each press turns at most one
    /// page.
    /// </summary>
    private bool _IsSwiped = false;

    private float _Y
    {
        set
        {
            Vector3 Local = NguiObject.transform.localPosition;
            Local.y = value;
            NguiObject.transform.localPosition = Local;
        }
    }

    public static NHistoryDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NHistoryDialog)) as NHistoryDialog;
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
    void Start()
    {
        // 自身返す
        Singleton();

        // 隠しておく
        Hide();

        FontStyle.font = GuiConfig.Singleton().DefaultFont;
        
        LabelComponent.text = String.Empty;
    }

    /// <summary>
    /// ダイアログを表示
    /// </summary>
    public void Show(List<string> texts)
    {
        _Y = 0;

        // 表示
        NguiObject.SetActive(true);

        _Texts = texts;
        // Opens on the last entry; texts must not be null.
        UpdateText(texts.Count - 1);
    }

    /// <summary>
    /// ダイアログを隠す
    /// </summary>
    public void Hide()
    {
        // 隠す
        NguiObject.SetActive(false);
    }

    /// <summary>
    /// テキストを更新
    /// </summary>
    private void UpdateText(int index)
    {
        // 範囲指定

        if (index < 0) index = 0;
        // Clamps the index: with 5 texts, 7 becomes 4 and -1 becomes 0. On an empty list the index
        // ends at -1, the lookup below throws, and the catch leaves _Current empty.
        if (index >= _Texts.Count) index = _Texts.Count - 1;

        _TextsIndex = index;

        // 前へボタンを隠す

        if (_TextsIndex == 0)
        {
            NguiPrevious.SetActive(false);
        }
        else
        {
            NguiPrevious.SetActive(true);
        }

        // 次へボタンを隠す

        if (_TextsIndex == _Texts.Count - 1)
        {
            NguiNext.SetActive(false);
        }
        else
        {
            NguiNext.SetActive(true);
        }

        // 指定された要素を返す

        try
        {
            _Current = _Texts[index];
        }
        catch
        {
            _Current = String.Empty;
        }
    }

    /// <summary>
    /// 前へ
    /// </summary>
    public void OnPrevious()
    {
        // Relies on UpdateText clamping, so stepping past either end just shows the same entry
        // again.
        UpdateText(_TextsIndex - 1);
    }

    /// <summary>
    /// 次へ
    /// </summary>
    public void OnNext()
    {
        UpdateText(_TextsIndex + 1);
    }

    /// <summary>
    /// ダイアログを閉じる
    /// </summary>
    public void OnClose()
    {
        Hide();
    }

    // フォント描画用
    void OnGUI()
    {
        if (NguiObject.activeSelf == false) return;

        // ラベルのサイズを取得

        if (_LabelRect.width == 0)
        {
            // 描画要素のスクリーン座標を取得
            Camera nguiCamera = GuiConfig.Singleton().NguiCamera;
            // The label area is measured once, on the first draw while shown, from the screen
            // positions of the label and arrow buttons, and is then reused.
            Vector3 LabelScreenPoint = nguiCamera.WorldToScreenPoint(this.LabelComponent.gameObject.transform.position);
            Vector3 PreviousScreenPoint = nguiCamera.WorldToScreenPoint(this.NguiPrevious.transform.position);
            Vector3 NextScreenPoint = nguiCamera.WorldToScreenPoint(this.NguiNext.transform.position);

            // 描画要素のスクリーン座標をもとに描画サイズを決定
            float LabelWidth = (NextScreenPoint.x - PreviousScreenPoint.x) * 0.85f;
            // Width is 85% of the gap between ◀ and ▶, and height is twice the label's height
            // above ◀. Font size is height divided by 12, so a height of 240 pixels gives 20.
            float LabelHeight = (LabelScreenPoint.y - PreviousScreenPoint.y) * 2f;

            _LabelRect = new Rect(LabelScreenPoint.x, LabelScreenPoint.y - LabelHeight, LabelWidth, LabelHeight);
            FontStyle.fontSize = (int) (LabelHeight / 12);
        }

        // ラベルを描画
        VGuiLabel.Show(_LabelRect, _Current, FontStyle);
    }

    /// <summary>
    /// タッチされた
    /// </summary>
    /// <remarks>NGUIからのコール</remarks>
    void OnPress(bool isDown)
    {
        // Press-down closes the dialog; release lets the next drag turn a page again.
        if (isDown)
        {
            OnClose();
        }
        else
        {
            // 次のドラッグでまためくれる
            _IsSwiped = false;
        }
    }

    /// <summary>
    /// ドラッグされた
    /// </summary>
    /// <remarks>セットされたコライダーが認識可能</remarks>
    public void OnDrag(Vector2 delta)
    {
        // Only the first drag event after a release counts, even if its delta is too small to turn
        // a page: a first delta of 3 uses up the swipe and does nothing.
        if (_IsSwiped) return;

        _IsSwiped = true;

        // 前と次へ
        if (delta.x > 5.0f) OnPrevious();
        // A rightward drag of more than 5 units goes back, and a leftward one goes forward.
        if (delta.x < -5.0f) OnNext();
    }
}
