using UnityEngine;

/// <summary>
/// メニュー ダイアログ: opens the history, option and finish dialogs.
/// </summary>
class NMenuDialog : MonoBehaviour
{
	private static NMenuDialog _Instance;

	/// <summary>
	/// ダイアログの NGUI オブジェクト
	/// </summary>
	public GameObject NguiObject;

	public static NMenuDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NMenuDialog)FindObjectOfType(typeof(NMenuDialog));
		}

		return _Instance;
	}

	public bool IsShown()
	{
		return NguiObject.activeSelf;
	}

	public void Start()
	{
		Singleton();
		Hide();
	}

	/// <summary>
	/// The menu button calls this; the handler leaves auto, skip and rewind on the message.
	/// </summary>
	public void Show()
	{
		NguiObject.SetActive(true);

		GuiCommunicator.MenuMessage message = new GuiCommunicator.MenuMessage();
		message.IsShown = true;
		StoryHandler.Singleton().OnReceiveMessage(this, message);
	}

	public void Hide()
	{
		NguiObject.SetActive(false);
	}

	/// <summary>
	/// 履歴
	/// </summary>
	public void OnHistory()
	{
		Hide();
		NHistoryDialog.Singleton().Show(StoryHandler.Singleton().PlayerHistory);
	}

	/// <summary>
	/// オプション
	/// </summary>
	public void OnOption()
	{
		Hide();
		NOptionDialog.Singleton().Show(StoryHandler.Singleton().Option);
	}

	/// <summary>
	/// 終了
	/// </summary>
	public void OnFinish()
	{
		Hide();
		NFinishDialog.Singleton().Show();
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void OnClose()
	{
		Hide();
	}
}
