using UnityEngine;

/// <summary>
/// ラブ度 ダイアログ: the score against the branch score, closed by a tap.
/// </summary>
class NLoveDialog : MonoBehaviour
{
	private static NLoveDialog _Instance;

	/// <summary>
	/// ダイアログの NGUI オブジェクト
	/// </summary>
	public GameObject NguiObject;

	public UILabel ScoreLabel;

	public static NLoveDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NLoveDialog)FindObjectOfType(typeof(NLoveDialog));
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
	/// int.MinValue is the config's "no score", so nothing is shown.
	/// </summary>
	public void Show(int score, int branch)
	{
		if (score == int.MinValue) {
			return;
		}

		ScoreLabel.text = score + " / " + branch;
		NguiObject.SetActive(true);
	}

	private void Hide()
	{
		NguiObject.SetActive(false);
	}

	/// <summary>
	/// タッチした
	/// </summary>
	/// <remarks>NGUIからのコール</remarks>
	public void OnPress(bool isDown)
	{
		if (isDown) {
			Hide();
		}
	}
}
