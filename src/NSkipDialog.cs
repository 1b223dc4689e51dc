/*
 * Shows or hides an NGUI skip indicator and, while it is active, pulses its background grey
 * between 0.5 and 1.0 brightness.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

class NSkipDialog : MonoBehaviour
{
	private static NSkipDialog _Instance;
	private const int FRAME_LIMIT = 360;

	private int _Frame;

	public GameObject NguiObject;
	public UISprite NguiBackground;

	public static NSkipDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = (NSkipDialog)FindObjectOfType(typeof(NSkipDialog));
		}

		return _Instance;
	}

	public void Start()
	{
		Singleton();
		Hide();
	}

	public void Show()
	{
		NguiObject.SetActive(true);
	}

	public void Hide()
	{
		NguiObject.SetActive(false);
	}

	private void Update()
	{
		if (!NguiObject.activeSelf) {
			return;
		}

		// _Frame counts degrees, advancing 10 per frame and wrapping at 360, so one pulse takes 36
		// frames.
		float wave = Mathf.Sin(_Frame * Mathf.PI / 180.0f);
		float brightness = wave * 0.25f + 0.75f;
		NguiBackground.color = new Color(brightness, brightness, brightness);

		_Frame += 10;
		_Frame %= FRAME_LIMIT;
	}
}
