/**
 * 
 * ダイアログシーン
 * 
 */
public interface IVLDialog
{
    //初期化
    void Show();
    //閉じた時の実行メソッドを指定
    void Show(string objectName, string methodName);
}
