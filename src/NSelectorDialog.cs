/*
 * Presents a list of up to seven choices as NGUI buttons stacked around a centre line, with each
 * button's text drawn on top in OnGUI. Show lays out and activates one row per list entry. The
 * first button press records its index and starts a frame-counted animation in Update: the chosen
 * button blinks while the others and the text fade out. When the animation ends, the chosen index
 * goes to StoryHandler as a SelectMessage, and HideNow deactivates the dialog and clears the
 * cached label rects.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

class NSelectorDialog : MonoBehaviour
{
	/// <summary>
	/// Shown lasts from Show until a choice is made, Hiding covers the blink-and-fade animation in
	/// Update, and Hidden follows HideNow.
	/// </summary>
	private enum StepStatus
	{
		Hidden,
		Shown,
		Hiding,
	};

	private const int BUTTON_COUNT = 7;
	private const float ROW_HEIGHT = 80.0f;
	/// <summary>
	/// Length of the hide animation in Update calls, counted per frame rather than by time.
	/// </summary>
	private const float STEP_LIMIT = 40.0f;
	private static NSelectorDialog _Instance;

	private StepStatus _Step;
	private float _StepCount;

	/// <summary>
	/// -1 means no choice yet; SelectChoice accepts a press only while it is -1, and only Show sets
	/// it back.
	/// </summary>
	private int _SelectedIndex = -1;
	private List<string> _Texts;
	/// <summary>
	/// Screen rects for each row's label, measured lazily in OnGUI; a zero width means not yet
	/// measured.
	/// </summary>
	private Rect[] _TextRects = new Rect[BUTTON_COUNT];

	public GameObject NguiObject;
	public GUIStyle FontStyle;

	public GameObject[] ButtonObjects = new GameObject[BUTTON_COUNT];

	public static NSelectorDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NSelectorDialog)FindObjectOfType(typeof(NSelectorDialog));
		}

		return _Instance;
	}

	public bool IsShown()
	{
		return _Step != StepStatus.Hidden;
	}

	private void Start()
	{
		Singleton();
		NguiObject.SetActive(false);
		FontStyle.font = GuiConfig.Singleton().DefaultFont;
	}

	public void Show(List<string> list)
	{
		// A call made while the dialog is showing or hiding is ignored, and its list is discarded.
		if (_Step != StepStatus.Hidden) {
			return;
		}

		_Texts = list;

		int count = list.Count;
		// Rows are centred on y = 0: for 3 entries totalHeight is 160, so rows sit at 80, 0 and
		// -80, and rows 3 to 6 are deactivated.
		float totalHeight = ROW_HEIGHT * (count - 1);
		float y = totalHeight / 2;
		for (int i = 0; i < ButtonObjects.Length; ++i) {
			GameObject parent = ButtonObjects[i].transform.parent.gameObject;
			if (i < list.Count) {
				parent.SetActive(true);
				Vector3 position = parent.transform.localPosition;
				position.y = y;
				parent.transform.localPosition = position;
				UISprite sprite = ButtonObjects[i].GetComponent<UISprite>();
				sprite.color = Color.white;
			} else {
				parent.SetActive(false);
			}

			y -= ROW_HEIGHT;
		}

		FontStyle.normal.textColor = Color.black;

		NguiObject.SetActive(true);

		_Step = StepStatus.Shown;
		_SelectedIndex = -1;
	}

	public void Hide()
	{
		_Step = StepStatus.Hiding;
		_StepCount = 0.0f;
	}

	public void HideSoon()
	{
		HideNow();
	}

	private void HideNow()
	{
		// reset
		for (int i = 0; i < _TextRects.Length; ++i) {
			_TextRects[i].width = 0.0f;
		}

		_Step = StepStatus.Hidden;
		NguiObject.SetActive(false);
	}

	public void OnPress0()
	{
		SelectChoice(0);
	}

	public void OnPress1()
	{
		SelectChoice(1);
	}

	public void OnPress2()
	{
		SelectChoice(2);
	}

	public void OnPress3()
	{
		SelectChoice(3);
	}

	public void OnPress4()
	{
		SelectChoice(4);
	}

	public void OnPress5()
	{
		SelectChoice(5);
	}

	public void OnPress6()
	{
		SelectChoice(6);
	}

	/// <summary>
	/// Every OnPressN entry funnels here, so a second press during the hide animation changes
	/// nothing.
	/// </summary>
	private void SelectChoice(int index)
	{
		if (_SelectedIndex >= 0) {
			return;
		}

		_SelectedIndex = index;
		Hide();

		AudioEffectPlayer.Singleton().PlayOnSelect();
	}

	private void Update()
	{
		if (_Step != StepStatus.Hiding) {
			return;
		}

		// rate climbs from 0 toward 1; the selected sprite's alpha |sin(rate·4π)| pulses four
		// times, while the other sprites and the text fade linearly as 1 − rate.
		float rate = _StepCount / STEP_LIMIT;
		for (int i = 0; i < ButtonObjects.Length; ++i) {
			UISprite sprite = ButtonObjects[i].GetComponent<UISprite>();
			sprite.color =
				i == _SelectedIndex
				? new Color(1.0f, 1.0f, 1.0f, Mathf.Abs(Mathf.Sin(rate * Mathf.PI * 4.0f)))
				: new Color(1.0f, 1.0f, 1.0f, 1.0f - rate);
		}

		FontStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, 1.0f - rate);

		_StepCount += 1.0f;
		// The message goes out before HideNow so the handler sees this dialog still marked as
		// hiding.
		if (_StepCount > STEP_LIMIT) {
			StoryHandler handler = StoryHandler.Singleton();
			GuiCommunicator.SelectMessage sendMessage = new GuiCommunicator.SelectMessage();
			sendMessage.SelectedIndex = _SelectedIndex;
			handler.OnReceiveMessage(this, sendMessage);
			HideNow();
		}
	}

	private void OnGUI()
	{
		if (!NguiObject.activeSelf) {
			return;
		}

		for (int i = 0; i < ButtonObjects.Length; ++i) {
			GameObject parent = ButtonObjects[i].transform.parent.gameObject;
			if (!parent.activeSelf) {
				continue;
			}

			// A zero width marks a rect not yet measured; it is measured once from screen
			// positions and cached until HideNow.
			if (_TextRects[i].width == 0.0f) {
				Camera camera = GuiConfig.Singleton().NguiCamera;
				Vector3 buttonScreenPoint = camera.WorldToScreenPoint(ButtonObjects[i].transform.position);
				Vector3 textScreenPoint = camera.WorldToScreenPoint(parent.transform.position);
				// The label spans 1.9 times the screen distance from the button to its parent,
				// starts 5% of that width to the right, and is 1/25 of it tall; y is flipped
				// because screen points count from the bottom and GUI rects from the top.
				float width = (textScreenPoint.x - buttonScreenPoint.x) * 1.9f;
				float height = width / 25.0f;
				_TextRects[i] = new Rect(
					buttonScreenPoint.x + width * 0.05f,
					Screen.height - (textScreenPoint.y + height / 2.0f),
					width,
					height);
				// FontStyle is shared by all rows, so the size from the last measured row applies
				// to every label.
				FontStyle.fontSize = (int)height;
			}

			// _Texts[i] is in range because only rows with i < list.Count were activated in Show.
			VGuiLabel.Show(_TextRects[i], _Texts[i], FontStyle);
		}
	}
}
