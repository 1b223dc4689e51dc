using UnityEngine;

/// <summary>
/// Menu BGM: the scenes' common start plays it, the story scene pauses it.
/// </summary>
public class TinySoundPlayer : MonoBehaviour
{
	private const string BGM_NAME = "bgm_menu";

	private static TinySoundPlayer _Instance;

	/// <summary>
	/// A scene without one gets a new object with its own AudioSource.
	/// </summary>
	public static TinySoundPlayer Singleton()
	{
		if (_Instance == null) {
			_Instance = (TinySoundPlayer)FindObjectOfType(typeof(TinySoundPlayer));
		}
		if (_Instance == null) {
			GameObject o = new GameObject("TinySoundPlayer");
			o.AddComponent<AudioSource>();
			_Instance = o.AddComponent<TinySoundPlayer>();
		}

		return _Instance;
	}

	/// <summary>
	/// Loops the menu BGM from Resources; keeps playing if it already is, silent with BGM off.
	/// </summary>
	public void Play()
	{
		if (!VLUserPrefs.IsBgmFlag) {
			return;
		}

		AudioSource source = this.audio;
		if (source.clip == null) {
			source.clip = Resources.Load(BGM_NAME) as AudioClip;
			source.loop = true;
		}
		if (!source.isPlaying) {
			source.Play();
		}
	}

	public void Pause()
	{
		this.audio.Pause();
	}
}
