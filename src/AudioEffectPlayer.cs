/*
 * Plays three short sound effects on the AudioSource of the same object, each clip loaded from
 * Resources by a fixed name. Each plays only when the shared config is ready and has music
 * enabled. SetConfig has to come before any Play call made after Start, since that check reads the
 * config.
 */
using UnityEngine;
using Melvemex;

public class AudioEffectPlayer : MonoBehaviour
{
    private const string GO_NAME = "se_01";
    private const string BACK_NAME = "se_02";
    private const string SELECT_NAME = "se_03";
    private AudioSource _Audio;
    private AudioClip _ClipGo;
    private AudioClip _ClipBack;
    private AudioClip _ClipSelect;
    private GameConfig _Config;

    public void SetConfig(GameConfig config)
    {
        _Config = config;
    }
    /// <summary>
    /// False without an AudioSource, as for the fallback built by Singleton.
    /// </summary>
    private bool EnableBgm()
    {
        return _Audio != null && _Config.IsReady && _Config.EnableBgm == GameConfig.Tribool.TRUE;
    }
    void Start()
    {
        _Audio = this.audio;
        _ClipGo = Resources.Load(GO_NAME) as AudioClip;
        _ClipBack = Resources.Load(BACK_NAME) as AudioClip;
        _ClipSelect = Resources.Load(SELECT_NAME) as AudioClip;
    }
    /// <summary>
    /// Each Play method swaps the clip and restarts the source, so a new effect cuts off the one
    /// still playing.
    /// </summary>
    public void PlayOnGo()
    {
        if (!EnableBgm()) { return; }

        _Audio.clip = _ClipGo;
        _Audio.Play();
    }
    public void PlayOnBack()
    {
        if (!EnableBgm()) { return; }

        _Audio.clip = _ClipBack;
        _Audio.Play();
    }
    public void PlayOnSelect()
    {
        if (!EnableBgm()) { return; }

        _Audio.clip = _ClipSelect;
        _Audio.Play();
    }
    private static AudioEffectPlayer _Instance;
    public static AudioEffectPlayer Singleton()
    {
        if (_Instance == null)
        {
            // The first instance found in the scene is cached and reused on later calls.
            _Instance = GameObject.FindObjectOfType(typeof(AudioEffectPlayer)) as AudioEffectPlayer;
        }
        if (_Instance == null)
        {
            _Instance = new AudioEffectPlayer();
        }
        return _Instance;
    }
}
