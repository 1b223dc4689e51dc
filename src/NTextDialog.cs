/*
 * Shows a speaker line and message as text that streams in character by character, drawn through
 * VGuiLabel with a one-pixel black outline. Effect units in the text can enlarge the font or start
 * a decaying horizontal shake. _TextCount drives the streaming. IsFullTextShown and ShowFullText
 * let callers skip ahead, or wait StreamWait extra characters' worth of time. Hide fades out over
 * STEP_LIMIT frames before HideSoon deactivates the object, and drawing is suppressed while any of
 * the listed other dialogs is shown.
 */
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Cyvanor;
using Debug = UnityEngine.Debug;

class NTextDialog : MonoBehaviour
{
	/// <summary>
	/// Frame-counted shake whose horizontal offset is read through Delta; On only starts from Off,
	/// and after the shake ends the state stays Done until Off is called.
	/// </summary>
	private class VibratingEffect
	{
		private enum StepType
		{
			Off,
			On,
			Done,
		}

		private const int STEP_MAX = 45;

		private StepType _Step;

		private int _StepCount;

		public VibratingEffect()
		{
		}

		public Rect Delta { get; private set; }

		public void On()
		{
			if (_Step != StepType.Off) {
				return;
			}

			_Step = StepType.On;
			_StepCount = 0;
		}

		public void Off()
		{
			if (_Step == StepType.Off) {
				return;
			}

			_Step = StepType.Off;
		}

		private void Done()
		{
			if (_Step != StepType.On) {
				return;
			}

			_Step = StepType.Done;
		}

		public void Update()
		{
			if (_Step == StepType.On) {
				_StepCount++;
				float t = _StepCount / (float)STEP_MAX;
				// The offset is 2% of screen width times sin(t·8π), damped by 1 − t², so there are
				// four swings that die out as t reaches 1 after 45 frames.
				float dx = Screen.width * 0.02f * Mathf.Sin(t * Mathf.PI * 2 * 4) * (1.0f - (t * t));
				Delta = new Rect(dx, 0.0f, 0.0f, 0.0f);
				if (_StepCount > STEP_MAX) {
					Done();
				}
			}
		}
	}

	private enum StepType
	{
		Hidden,
		Shown,
		Hiding,
	};

	private const float STEP_LIMIT = 5.0f;

	private static NTextDialog _Instance;

	private StepType _Step;

	private float _StepCount;

	private StringBuilder _Text = new StringBuilder();

	private float _TextCount = 0.0f;

	private StringBuilder _WholeText = new StringBuilder();

	private bool _IsStreamDone;

	public UISprite TextBackground;

	public Rect TextAreaOrigin;

	public GUIStyle FontStyle;

	public float StreamWait = 1.0f;

	public float StreamSpeed = 25.0f;

	/// <summary>
	/// Eight (x, y) pairs that offset the shadow by one pixel in each direction around the text.
	/// </summary>
	private int[] _Biases;

	private VibratingEffect _Vibrating = new VibratingEffect();

	public static NTextDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NTextDialog)FindObjectOfType(typeof(NTextDialog));
		}

		return _Instance;
	}

	public bool IsFullTextShown()
	{
		// True once _TextCount has passed the text length by StreamWait, so the full text has
		// stayed up for that extra margin.
		return _TextCount >= _WholeText.Length + StreamWait;
	}

	public bool IsShown()
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// The first call jumps straight to the full text; later calls keep advancing the count. The
	/// return value reflects the state before this call: with 30 characters and StreamWait 1, it
	/// turns true on the first call made after the count reaches 31.
	/// </summary>
	public bool ShowFullText()
	{
		bool isWaitOver = _TextCount >= _WholeText.Length + StreamWait;
		if (_TextCount < _WholeText.Length) {
			_TextCount = _WholeText.Length;
		} else {
			_TextCount += Time.deltaTime * StreamSpeed;
		}

		_Text.Length = 0;
		_Text.Append(_WholeText);
		return isWaitOver;
	}

	private void Start()
	{
		Singleton();
		Hide();
		Write(string.Empty);
		FontStyle.font = GuiConfig.Singleton().DefaultFont;
		_Biases = new int[]{
			1, 0,
			1, 1,
			0, 1,
			-1, 1,
			-1, 0,
			-1, -1,
			0, -1,
			1, -1
		};
	}

	public void SetBackgroundColor(Color color)
	{
		TextBackground.color = color;
	}

	public void Write(string text)
	{
		_WholeText.Length = 0;
		_WholeText.Append(text);
		_Text.Length = 0;
		// Starting the count at the full length makes the next Update show the whole text at once,
		// with no streaming.
		_TextCount = _WholeText.Length;
		_IsStreamDone = false;
	}

	private void WriteByStreaming(string text, float offset)
	{
		// One-byte text is word-wrapped here first, because VGuiLabel draws it as one label
		// without its own per-character wrapping.
		if (VGuiLabel.AreOneByteCharacters) {
			text = VGuiLabel.AddNewLine(TextAreaOrigin, text, FontStyle);
		}

		_WholeText.Length = 0;
		_WholeText.Append(text);
		_Text.Length = 0;
		// Passing the speaker's length as the offset makes the speaker name appear at once, with
		// the message streaming after it.
		_TextCount = offset;
		_IsStreamDone = false;
	}

	private void SetBigFont(bool enable)
	{
		GuiConfig config = GuiConfig.Singleton();

		if (enable) {
			FontStyle.fontSize = config.BigFontSize;
		} else {
			FontStyle.fontSize = config.FontSize;
		}
	}

	private void InvokeVibrating(bool enable)
	{
		if (enable) {
			_Vibrating.On();
		} else {
			_Vibrating.Off();
		}
	}

	public void Show(ArticleText text)
	{
		if (text == null) {
			HideSoon();
			return;
		}

		bool fontUp = false;
		bool doVibrate = false;
		foreach (Unit unit in text.Units) {
			ActEffect effectUnit = unit as ActEffect;
			if (effectUnit == null) {
				continue;
			}

			if (effectUnit.Text == TextEffectType.BIG) {
				fontUp = true;
			} else if (effectUnit.Text == TextEffectType.VIBRATION) {
				doVibrate = true;
			}
		}

		SetBigFont(fontUp);
		InvokeVibrating(doVibrate);
		WriteByStreaming(text.Speaker + Environment.NewLine + text.Message, text.Speaker.Length);

		// Running Update here fills _Text before the first OnGUI, so the dialog does not flash
		// empty.
		Update();

		gameObject.SetActive(true);
		_Step = StepType.Shown;
		// A full count gives alpha 1 in OnGUI while the dialog is shown.
		_StepCount = STEP_LIMIT;
	}

	public void Hide()
	{
		_Step = StepType.Hiding;
		_StepCount = STEP_LIMIT;
	}

	public void HideSoon()
	{
		gameObject.SetActive(false);
		_Step = StepType.Hidden;
		_StepCount = 0.0f;
	}

	private void Update()
	{
		// The step is capped at 1, so at most one character is revealed per frame however long the
		// frame took.
		_TextCount += Mathf.Min(StreamSpeed * Time.deltaTime, 1.0f);

		if (_Step == StepType.Hiding) {
			// Fades over 5 frames: alpha in OnGUI goes 0.8, 0.6 and so on, and HideSoon runs when
			// the count reaches 0.
			_StepCount -= 1.0f;
			if (_StepCount <= 0.0f) {
				HideSoon();
			}
		}

		if (!_IsStreamDone) {
			_Text.Length = 0;
			if (_TextCount < _WholeText.Length) {
				_Text.Append(_WholeText.ToString().Substring(0, (int)_TextCount));
			} else {
				_Text.Append(_WholeText);
				// Once the stream is done, _Text is no longer rebuilt until a new write clears the
				// flag.
				_IsStreamDone = true;
			}
		}

		_Vibrating.Update();
	}

	private void OnGUI()
	{
		if (!gameObject.activeSelf) {
			return;
		}

		if (NMenuDialog.Singleton().IsShown()
				|| NHistoryDialog.Singleton().IsShown()
				|| NOptionDialog.Singleton().IsShown()
				|| NSelectorDialog.Singleton().IsShown()
				|| NFinishDialog.Singleton().IsShown()) {
			return;
		}

		// Alpha is 1 while shown and falls toward 0 during Hiding; the shake offset moves both
		// sides of the area so the width is kept.
		float alpha = _StepCount / STEP_LIMIT;
		Rect area = new Rect(TextAreaOrigin);
		area.xMin += _Vibrating.Delta.x;
		area.xMax += _Vibrating.Delta.x;

		// shadow
		GUIStyle shadowStyle = new GUIStyle(FontStyle);
		shadowStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, alpha);
		for (int i = 0; i < _Biases.Length; i += 2) {
			Rect newArea = area;
			int x = _Biases[i];
			int y = _Biases[i + 1];
			newArea.xMin += x;
			newArea.yMin += y;
			newArea.xMax += x;
			newArea.yMax += y;
			VGuiLabel.Show(newArea, _Text.ToString(), shadowStyle);
		}

		// text
		GUIStyle textStyle = new GUIStyle(FontStyle);
		textStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, alpha);
		VGuiLabel.Show(area, _Text.ToString(), textStyle);
	}
}
