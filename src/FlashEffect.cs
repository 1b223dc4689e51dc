using UnityEngine;

/// <summary>
/// White flash over the screen that fades out, on the object's GUITexture.
/// </summary>
class FlashEffect : MonoBehaviour
{
	/// <summary>
	/// Seconds the flash takes to fade.
	/// </summary>
	private const float FLASH_TIME = 0.3f;

	private static FlashEffect _Instance;

	private float _Time;

	public static FlashEffect Singleton()
	{
		if (_Instance == null) {
			_Instance = (FlashEffect)FindObjectOfType(typeof(FlashEffect));
		}

		return _Instance;
	}

	public void Start()
	{
		Singleton();
		Off();
	}

	public void On()
	{
		_Time = 0.0f;
		guiTexture.enabled = true;
		Apply();
	}

	public void Off()
	{
		guiTexture.enabled = false;
	}

	private void Update()
	{
		if (!guiTexture.enabled) {
			return;
		}

		_Time += Time.deltaTime;
		Apply();
		if (_Time >= FLASH_TIME) {
			Off();
		}
	}

	private void Apply()
	{
		float alpha = 1.0f - Mathf.Clamp01(_Time / FLASH_TIME);
		guiTexture.pixelInset = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
		guiTexture.color = new Color(1.0f, 1.0f, 1.0f, alpha);
	}
}
