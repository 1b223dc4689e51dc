/*
 * Relays a press on the dialog to subscribers of OnPressDialog, and is found through a cached
 * scene lookup.
 */
using UnityEngine;

// ゲーム内容 ダイアログ
class NGameDialog : MonoBehaviour
{
    public delegate void PressHandler();
    public event PressHandler OnPressDialog;

    // 他クラスから呼び出す用
    static NGameDialog _Instance;

    public static NGameDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NGameDialog)) as NGameDialog;
        }

        return _Instance;
    }

    // Use this for initialization
    void Start()
    {
    }

    // ウィンドウのボタンを押した時に呼ぶ
    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            // Fires on press-down only; a release does nothing.
            OnPressDialog();
        }
    }
}
