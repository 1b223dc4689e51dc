/*
 * A spinning loading indicator: while its object is active, Update turns the image in 45-degree
 * steps.
 */
using UnityEngine;

// ローディング ダイアログ
class NLoadingDialog : MonoBehaviour
{
    const int ANGLE_LIMIT = 360; // 各フレームの終わりの角度

    // 他クラスから呼び出す用
    static NLoadingDialog _Instance;

    public GameObject NguiObject;
    public UISprite Image;

    /// <summary>
    /// 角度
    /// </summary>
    int _Angle;

    public static NLoadingDialog Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof (NLoadingDialog)) as NLoadingDialog;
        }

        return _Instance;
    }

    // 始めのメソッドコール
    void Start()
    {
        //隠す
        Hide();
    }

    // 表示
    public void Show()
    {
        NguiObject.SetActive(true);
    }

    public void Hide()
    {
        NguiObject.SetActive(false);
    }

    // フレーム動くたびに呼ぶ
    void Update()
    {
        if (NguiObject.activeSelf == false) return;

        _Angle += 9;
        // Advances 9 degrees a frame and wraps at 360.
        _Angle = _Angle % ANGLE_LIMIT;
        
        // Keeps the image's x and y rotation.
        Vector3 Rotation = Image.transform.localRotation.eulerAngles;
        // Integer division snaps the angle to 45-degree steps: 99 gives 90, so each of the 8
        // positions holds for 5 frames.
        Rotation.z = _Angle / 45 * 45;
        
        Image.transform.localRotation = Quaternion.Euler(Rotation);
    }
}
