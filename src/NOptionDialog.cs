using UnityEngine;

/// <summary>
/// オプション ダイアログ: edits a copy of the option and hands it to the handler on closing.
/// </summary>
class NOptionDialog : MonoBehaviour
{
	private static NOptionDialog _Instance;

	/// <summary>
	/// Text board opacities; the colour button steps through them.
	/// </summary>
	private static readonly float[] BOARD_ALPHAS = { 0.0f, 0.25f, 0.5f, 0.75f };

	private GuiCommunicator.OptionMessage _Option;

	/// <summary>
	/// ダイアログの NGUI オブジェクト
	/// </summary>
	public GameObject NguiObject;

	/// <summary>
	/// Mark shown while vibration is on.
	/// </summary>
	public GameObject VibrateCheck;

	/// <summary>
	/// Sample of the text board colour.
	/// </summary>
	public UISprite BoardSample;

	public static NOptionDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NOptionDialog)FindObjectOfType(typeof(NOptionDialog));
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

	public void Show(GuiCommunicator.OptionMessage option)
	{
		_Option = option.Clone();
		NguiObject.SetActive(true);
		UpdateView();
	}

	public void Hide()
	{
		NguiObject.SetActive(false);
	}

	/// <summary>
	/// オート: starts at once, so the dialog closes.
	/// </summary>
	public void OnAuto()
	{
		_Option.ChangeManual2Auto();
		OnClose();
	}

	/// <summary>
	/// スキップ
	/// </summary>
	public void OnSkip()
	{
		_Option.CurrentSpeed = GuiCommunicator.Speed.Skip;
		OnClose();
	}

	/// <summary>
	/// 巻き戻し
	/// </summary>
	public void OnBack()
	{
		_Option.Change2Back();
		OnClose();
	}

	/// <summary>
	/// バイブ オン/オフ
	/// </summary>
	public void OnVibrate()
	{
		_Option.EnableVibrate = !_Option.EnableVibrate;
		UpdateView();
	}

	/// <summary>
	/// Steps the text board to the next opacity, back to the first after the last.
	/// </summary>
	public void OnBoardColor()
	{
		int index = 0;
		for (int i = 0; i < BOARD_ALPHAS.Length; ++i) {
			if (_Option.BackBoardColor.a >= BOARD_ALPHAS[i]) {
				index = (i + 1) % BOARD_ALPHAS.Length;
			}
		}

		_Option.BackBoardColor = new Color(0.0f, 0.0f, 0.0f, BOARD_ALPHAS[index]);
		UpdateView();
	}

	/// <summary>
	/// 閉じる: saves the option and sends it to the handler.
	/// </summary>
	public void OnClose()
	{
		Hide();
		_Option.Save();
		StoryHandler.Singleton().OnReceiveMessage(this, _Option);
	}

	private void UpdateView()
	{
		VibrateCheck.SetActive(_Option.EnableVibrate);
		BoardSample.color = _Option.BackBoardColor;
	}
}
