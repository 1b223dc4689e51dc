using UnityEngine;

/// <summary>
/// Black mask over the scene: Open fades it out at the scene's start, Close fades it in before
/// leaving.
/// </summary>
class MaskingTransitionPlayer : MonoBehaviour
{
	/// <summary>
	/// Seconds of one fade; shorter than the 0.3 s StoryHandler waits after Close.
	/// </summary>
	private const float FADE_TIME = 0.25f;

	private static MaskingTransitionPlayer _Instance;

	/// <summary>
	/// The scene starts covered.
	/// </summary>
	private float _Alpha = 1.0f;

	private float _Target = 1.0f;

	/// <summary>
	/// マスクの NGUI オブジェクト
	/// </summary>
	public GameObject NguiObject;

	public UISprite Mask;

	public static MaskingTransitionPlayer Singleton()
	{
		if (_Instance == null) {
			_Instance = (MaskingTransitionPlayer)FindObjectOfType(typeof(MaskingTransitionPlayer));
		}

		return _Instance;
	}

	public void Open()
	{
		_Target = 0.0f;
		NguiObject.SetActive(true);
	}

	public void Close()
	{
		_Target = 1.0f;
		NguiObject.SetActive(true);
	}

	private void Update()
	{
		if (!NguiObject.activeSelf) {
			return;
		}

		_Alpha = Mathf.MoveTowards(_Alpha, _Target, Time.deltaTime / FADE_TIME);
		Mask.color = new Color(0.0f, 0.0f, 0.0f, _Alpha);

		// Opened: the mask no longer takes taps.
		if (_Alpha <= 0.0f) {
			NguiObject.SetActive(false);
		}
	}
}
