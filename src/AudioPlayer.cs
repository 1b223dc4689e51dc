/*
 * Plays one background music clip at a time, with timed fade-in and fade-out driven by
 * FixedUpdate. Play reads the fade request from the sound's ActEffect and calls Load. Load looks
 * the clip up in Resources, then in the "BGM.unity3d" and "SE.unity3d" bundles cached by
 * AssetBundleManager, then through Download. FixedUpdate attaches whichever clip becomes ready,
 * starts it, then moves the volume one step per physics tick. Unload returns everything to the
 * idle state.
 */
using System.IO;
using UnityEngine;
using Melvemex;
using Cyvanor;

public class AudioPlayer : MonoBehaviour
{
    private enum StepStatus { None, Pause, FadingIn, FadingOut, Play, }
    private StepStatus _Step;
    private float _FixedFrame = 30f;
    private float _DeltaVolumeIn = 0.05f;
    private float _DeltaVolumeOut = 0.05f;
    private GameConfig _Config;
    private AudioSource _Audio;

    private AudioClip _FileClip;
    private AudioClip _ResClip;
    private string[] _Assets = { "BGM.unity3d", "SE.unity3d" };
    public AudioDownload Download;
    private Log _Log = Log.Singleton();

    /// <summary>
    /// Fade length in seconds, stored as a per-tick volume step. At 50 ticks per second, SecIn = 4
    /// gives a step of 1 / (50 * 4) = 0.005, so going from 0 to 1 takes 200 ticks.
    /// </summary>
    public float SecIn
    {
        get { return 1f / (_FixedFrame * _DeltaVolumeIn); }
        set { _DeltaVolumeIn = 1f / (_FixedFrame * value); }
    }
    public float SecOut
    {
        get { return 1f / (_FixedFrame * _DeltaVolumeOut); }
        set { _DeltaVolumeOut = 1f / (_FixedFrame * value); }
    }
    public void SetConfig(GameConfig config)
    {
        _Config = config;
    }
	void Start ()
    {
        // The tick rate is set first because the SecIn and SecOut setters divide by it.
        _FixedFrame = 1f / Time.fixedDeltaTime;
        _Audio = this.audio;
        SecIn = 4f;
        SecOut = 5f;
	}
    public void Play(ArticleSound sound)
    {
        try
        {
            if (!_Config.IsReady || _Config.EnableBgm != GameConfig.Tribool.TRUE)
            {
                return;
            }

            if (sound == null)
            {
                Unload();
                return;
            }
            bool isNew = Load(sound);
            ActEffect act = sound.Search<ActEffect>() as ActEffect;
            if (act != null)
            {
                if (_Step != StepStatus.FadingIn && act.Sound == SoundEffectType.FADE_IN)
                {
                    _Step = StepStatus.FadingIn;
                    // A repeated fade-in on a clip that is already loaded keeps its current volume
                    // instead of dropping to silence.
                    if (isNew) { _Audio.volume = 0f; }
                }
                else if (_Step != StepStatus.FadingOut && act.Sound == SoundEffectType.FADE_OUT)
                {
                    _Step = StepStatus.FadingOut;
                }
            }
            else
            {
                // Without an effect the clip plays at full volume. An effect that is neither fade
                // leaves the step unchanged.
                _Audio.volume = 1f;
                _Step = StepStatus.Play;
            }
        }
        catch (System.Exception e)
        {
            _Log.Error = "AudioPlayer.Play(): " + e.Message + "@ " + e.StackTrace;
        }
    }
    public void Unload()
    {
        _Audio.Stop();
        _FileClip = null;
        if (_ResClip != null)
        {
            Resources.UnloadAsset(_ResClip);
        }
        _ResClip = null;
        _Audio.clip = null;
        _Step = StepStatus.None;
    }
    private bool Load(ArticleSound sound)
    {
        if (sound == null) { return false; }
        string name = Path.GetFileNameWithoutExtension(sound.Name);
        // Example: "bgm/theme.ogg" becomes "theme". _Audio.clip stays null until FixedUpdate
        // attaches a clip, so a repeat request before then loads the clip again.
        if (_Audio.clip != null && _Audio.clip.name == name)
        {
            return false;
        }
        Unload();

        // Resources is tried first; the bundles are searched only when it has no such clip.
        _ResClip = Resources.Load(name) as AudioClip;
        foreach (var asset in _Assets)
        {
            _ResClip = _ResClip ?? AssetBundleManager.Singleton().Get(asset, name) as AudioClip;
            if (_ResClip != null)
            {
                break;
            }
        }
        if (_ResClip != null)
        {
            // The clip is renamed to the bare name so that the check above matches on the next
            // request.
            _ResClip.name = name;
        }
        if (_ResClip == null && Download != null)
        {
            _FileClip = Download.Load(sound.Name);
            if (_FileClip != null)
            {
                _FileClip.name = name;
            }
        }
        return true;
    }
	void FixedUpdate()
    {
        if (_Step == StepStatus.None) { return ;}

        if (_Audio.clip == null)
        {
            // The Resources or bundle clip is preferred over the downloaded one. Nothing plays
            // until a clip reports isReadyToPlay, and no fade step runs on the tick that starts
            // playback.
            if (_ResClip != null && _ResClip.isReadyToPlay)
            {
                _Audio.clip = _ResClip;
            }
            else if (_FileClip != null && _FileClip.isReadyToPlay)
            {
                _Audio.clip = _FileClip;
            }
            if (_Audio.clip != null)
            {
                _Audio.Play();
            }
            return;
        }
        if (_Step == StepStatus.FadingOut)
        {
            _Audio.volume -= _DeltaVolumeOut;
            if (_Audio.volume <= 0f)
            {
                Unload();
            }
        }
        else if (_Step == StepStatus.FadingIn)
        {
            _Audio.volume += _DeltaVolumeIn;
            if (_Audio.volume >= 1f)
            {
                _Step = StepStatus.Play;
            }
        }
	}
}
