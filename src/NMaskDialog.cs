/*
 * Keeps a mask object's visibility in step with the static IsShown flag, which other code such as
 * ErrorDialog sets; Update applies changes each frame.
 */
using UnityEngine;

// マスク ダイアログ
class NMaskDialog : MonoBehaviour
{
    // 他クラスから呼び出す用
    static NMaskDialog _Instance;

    public GameObject NguiObject;
    public static bool IsShown = false;

    public static NMaskDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NMaskDialog)) as NMaskDialog;
        }

        return _Instance;
    }

    // 始めのメソッドコール
    public void Start()
    {
        Singleton();
        
        NguiObject.SetActive(false);
    }

    // フレーム動くたびに呼ぶ
    public void Update()
    {
        // SetActive runs only when the flag and the object's state differ.
        if (NguiObject.activeSelf != IsShown)
        {
            NguiObject.SetActive(IsShown);
        }
    }
}
