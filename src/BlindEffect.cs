using UnityEngine;

/// <summary>
/// Screen blind: two black halves that fade or slide shut (OUT) or open (IN).
/// </summary>
class BlindEffect : MonoBehaviour
{
	public enum TypeCode
	{
		NONE,
		SHUTTER_IN,
		SHUTTER_OUT,
		FADE_IN,
		FADE_OUT,
	}

	/// <summary>
	/// Seconds one transition takes.
	/// </summary>
	private const float DURATION = 0.8f;

	private static BlindEffect _Instance;

	private TypeCode _Type;

	private float _Time;

	/// <summary>
	/// Upper half of the screen
	/// </summary>
	public GUITexture Upper;

	/// <summary>
	/// Lower half of the screen
	/// </summary>
	public GUITexture Lower;

	public static BlindEffect Singleton()
	{
		if (_Instance == null) {
			_Instance = (BlindEffect)FindObjectOfType(typeof(BlindEffect));
		}

		return _Instance;
	}

	public void Start()
	{
		Singleton();
		Off();
	}

	/// <summary>
	/// Starts the transition over again; after an OUT the screen stays black until Off.
	/// </summary>
	public void On(TypeCode type)
	{
		_Type = type;
		_Time = 0.0f;
		Upper.enabled = true;
		Lower.enabled = true;
		Apply();
	}

	public void Off()
	{
		_Type = TypeCode.NONE;
		Upper.enabled = false;
		Lower.enabled = false;
	}

	public bool IsActive()
	{
		return _Type != TypeCode.NONE && _Time < DURATION;
	}

	private bool IsOpening()
	{
		return _Type == TypeCode.SHUTTER_IN || _Type == TypeCode.FADE_IN;
	}

	private void Update()
	{
		if (_Type == TypeCode.NONE) {
			return;
		}

		_Time += Time.deltaTime;
		Apply();

		// Opened: nothing left to cover.
		if (!IsActive() && IsOpening()) {
			Off();
		}
	}

	private void Apply()
	{
		// 1 covers the whole screen, 0 nothing.
		float rate = Mathf.Clamp01(_Time / DURATION);
		float cover = IsOpening() ? 1.0f - rate : rate;

		float height = Screen.height / 2.0f;
		float alpha = cover;
		if (_Type == TypeCode.SHUTTER_IN || _Type == TypeCode.SHUTTER_OUT) {
			height *= cover;
			alpha = 1.0f;
		}

		Upper.pixelInset = new Rect(0.0f, Screen.height - height, Screen.width, height);
		Lower.pixelInset = new Rect(0.0f, 0.0f, Screen.width, height);
		Upper.color = new Color(0.0f, 0.0f, 0.0f, alpha);
		Lower.color = new Color(0.0f, 0.0f, 0.0f, alpha);
	}
}
