using UnityEngine;

/// <summary>
/// シークレット ダイアログ: the clear image, then the secret image, each closed by a tap.
/// </summary>
class NSecretDialog : MonoBehaviour
{
	/// <summary>
	/// Sprite names are the prefix and the dialog type, e.g. clear_dialog_1.
	/// </summary>
	private const string CLEAR_SPRITE = "clear_dialog_";
	private const string SECRET_SPRITE = "secret_dialog_";

	private static NSecretDialog _Instance;

	/// <summary>
	/// Secret type waiting behind the clear image; 0 for none.
	/// </summary>
	private int _Secret;

	/// <summary>
	/// ダイアログの NGUI オブジェクト
	/// </summary>
	public GameObject NguiObject;

	public UISprite Image;

	public static NSecretDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NSecretDialog)FindObjectOfType(typeof(NSecretDialog));
		}

		return _Instance;
	}

	public bool IsShowing()
	{
		return NguiObject.activeSelf;
	}

	public void Start()
	{
		Singleton();
		Hide();
	}

	/// <summary>
	/// Type 0 means none; with both 0 nothing is shown.
	/// </summary>
	public void Show(int clear, int secret)
	{
		if (clear > 0) {
			_Secret = secret;
			ShowImage(CLEAR_SPRITE + clear);
		} else if (secret > 0) {
			_Secret = 0;
			ShowImage(SECRET_SPRITE + secret);
		}
	}

	private void ShowImage(string spriteName)
	{
		Image.spriteName = spriteName;
		NguiObject.SetActive(true);
	}

	private void Hide()
	{
		NguiObject.SetActive(false);
	}

	/// <summary>
	/// タッチした: the next image, or close.
	/// </summary>
	/// <remarks>NGUIからのコール</remarks>
	public void OnPress(bool isDown)
	{
		if (!isDown) {
			return;
		}

		if (_Secret > 0) {
			ShowImage(SECRET_SPRITE + _Secret);
			_Secret = 0;
			return;
		}

		Hide();
	}
}
