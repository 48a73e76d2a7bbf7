/*
 * Keeps one persistent AudioManager that owns five AudioSources on a "Music Player" object: two
 * music layers, one effects source and two looping turn-effect sources. A music request sets a
 * clip and the state, then starts MonitorSequence, which polls the clip's remaining time or the
 * StartFadeOut flag. When either one fires, the monitor runs FadeOut, which stops the player and
 * sets Stopped; with RepeatAll it then fades in another random track from Group. Effects are
 * looked up by Sfx and throttled per SfxGroup, and volumes and mute flags are stored in
 * GlobalsManager and scaled here. Awake must run before any other member is used, since it creates
 * the sources and lookup dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour 
{
    #region Instance, Destruction, Defintions

    // <summary>
    //		Instance
    // </summary>
    private static AudioManager _Instance = null;               // Since references are not allowed on monobehaviours, everyone references the _Instance

    /// <summary>
    /// Null until the first AudioManager's Awake runs and again after that instance is destroyed,
    /// so callers such as AudioKicker need one in the scene before they run.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            return _Instance;
        }
    }

    // <summary>
    //		Definitions
    // </summary>
    [Serializable]
    public enum AudioGroup
    {
        /// <summary>
        /// In this file tiers are only compared for equality, in GetRandomTrack, so the gaps
        /// between the values carry no meaning here.
        /// </summary>
        Menu = 0,
        Credits = 20,
        Tutorial = 50,
        Difficulty0 = 100,
        Difficulty1 = 110,
        Difficulty2 = 120,
        Difficulty3 = 130
    }

    /// <summary>
    /// Inspector entry that maps an Sfx to its clip and to the rate group that throttles it; Awake
    /// indexes these by SfxID, so each SfxID may appear only once.
    /// </summary>
    [Serializable]
    public class AudioSfx
    {
        public AudioClip SfxClip;
        public Sfx SfxID;
        public SfxGroup Group;
    }

    /// <summary>
    /// Two clips played together on the music and layer sources; only Play(AudioSegment, ...) reads
    /// it, and Tier is not read in this file.
    /// </summary>
    [Serializable]
    public class AudioSegment
    {
        public AudioGroup Tier;
        public string TrackName;
        public AudioClip Layer1;
        public AudioClip Layer2;
    }

    /// <summary>
    /// A clip tagged with a group; GetRandomTrack picks among the entries whose Tier equals the
    /// current Group.
    /// </summary>
    [Serializable]
    public class AudioTrack
    {
        public AudioGroup Tier;
        public AudioClip Track;
    }

    /// <summary>
    /// Throttle shared by every effect in one SfxGroup: PlaySfx drops a request if fewer than
    /// RateLimit real-time seconds have passed since LastPlayTime. Every group used by an effect
    /// must be listed, or PlaySfx's lookup throws.
    /// </summary>
    [Serializable]
    public class AudioRateGroup
    {
        public SfxGroup Group;
        public float RateLimit;
        /// <summary>
        /// Starts at 0, so a group's first effect plays once realtimeSinceStartup has reached
        /// RateLimit.
        /// </summary>
        [HideInInspector]
        public float LastPlayTime;
    }

    /// <summary>
    /// Created in Awake and kept across scene loads; the five sources below are all components on
    /// it.
    /// </summary>
    GameObject _MusicHost;
    AudioSource _MusicPlayer;
    AudioSource _LayerPlayer;
    /// <summary>
    /// The effects source serves both one-shot and controlled effects; the two turn sources hold
    /// looping clips whose volume their own coroutines ramp.
    /// </summary>
    AudioSource _EffectsPlayer;
    AudioSource _SphereTurnPlayer;
    AudioSource _EMTurnPlayer;

    // <summary>
    //		Data Members
    // </summary>
    public AudioTrack[] Tracks;                                 // Group selectable and random (AudioLevel, AudioStartLevel1, AudioStartLevel2...)
    public AudioSegment[] Segments;                             // Named segments (ie Starting Level, Midlevel, Ending Level...)
    /// <summary>
    /// Written by Awake, the play methods and the fade coroutines; each fade coroutine rechecks it
    /// to notice when another step has changed the state.
    /// </summary>
    AudioState _AudioState;
    public AudioRateGroup[] RateGroups;
    public AudioSfx[] Effects;
    /// <summary>
    /// Lookups built in Awake from the Effects and RateGroups arrays.
    /// </summary>
    Dictionary<Sfx, AudioSfx> _Effects;
    Dictionary<SfxGroup, AudioRateGroup> _RateGroup;

    /// <summary>
    /// When set, Start fades in a random track from Group without waiting for a PlayTrack call.
    /// </summary>
    public bool AutoStart;
    public bool CancelFade;
    /// <summary>
    /// Current music group; PlayTrack(AudioGroup) overwrites it, and GetRandomTrack filters Tracks
    /// by it, including the picks RepeatAll makes.
    /// </summary>
    public AudioGroup Group;
    /// <summary>
    /// Changed only through HalfMute, and only while not muted.
    /// </summary>
    bool _HalfMute;

    #endregion

    #region Fields

    // <summary>
    //		Runtime Properties
    // </summary>
    [HideInInspector]
    public bool IsLayered { get; private set; }

    // <summary>
    //		Lifecycle Properties
    // </summary>
    public bool IsStopped { get { return _AudioState == AudioState.Stopped; } }
    public bool IsPlaying { get { return _AudioState == AudioState.Playing; } }
    public bool IsFadingIn { get { return _AudioState == AudioState.FadingIn; } }
    public bool IsFadingOut { get { return _AudioState == AudioState.FadingOut; } }

    // <summary>
    //		Lifecycle and audio parameters
    // </summary>
    public float FadeInTimeStep = .2f;                          // How much longer the coroutine waits to play.
    public float FadeInRate = 0.1f;                             // How fast the player fades in / out.
    public KPBias FadeInBias = new KPBias();
    [HideInInspector]
    public float FadeInTime { get { return ((1.0f / FadeInRate) * FadeInTimeStep); } }

    public float FadeOutTimeStep = 0.2f;                        // How much longer the coroutine waits to play.
    public float FadeOutRate = 0.1f;
    public KPBias FadeOutBias = new KPBias();
    [HideInInspector]
    public float FadeOutTime { get { return ((1.0f / FadeOutRate) * FadeOutTimeStep); } }

    public float MonitorUpdateRate = 1.0f / 30.0f;              // How often the state machine updates.
    public bool RepeatAll = true;                               // True to select another random group song when this one is complete.

    public float AudioVolumeAdjust = 0.5f;                      // Bias for the level you want – 1.0 is top
    /// <summary>
    /// Reads return the stored setting already scaled by AudioVolumeAdjust, e.g. 0.8 * 0.5 = 0.4,
    /// while writes take the unscaled setting, so get and set are not symmetric.
    /// </summary>
    [HideInInspector]
    public float MasterVolume
    {
        get
        {
            return GlobalsManager.Instance.MusicVolume * AudioVolumeAdjust;
        }
        set
        {
            GlobalsManager.Instance.MusicVolume = value;
            _MusicPlayer.volume = value * AudioVolumeAdjust;
            _LayerPlayer.volume = value * AudioVolumeAdjust;
        }
    }

    public float SFXVolumeAdjust = 0.5f;
    /// <summary>
    /// Scaled by SFXVolumeAdjust like MasterVolume; the setter updates only the effects source,
    /// while the turn sources read this value on each ramp frame.
    /// </summary>
    [HideInInspector]
    public float EffectsVolume
    {
        get
        {
            return GlobalsManager.Instance.EffectsVolume * SFXVolumeAdjust;
        }
        set
        {
            GlobalsManager.Instance.EffectsVolume = value;
            _EffectsPlayer.volume = value * SFXVolumeAdjust;
        }
    }

    /// <summary>
    /// Stored globally; the setter also applies the flag to both music sources.
    /// </summary>
    [HideInInspector]
    public bool Mute
    {
        get
        {
            return GlobalsManager.Instance.Mute;
        }
        set
        {
            GlobalsManager.Instance.Mute = value;
            _MusicPlayer.mute = value;
            _LayerPlayer.mute = value;
        }
    }

    /// <summary>
    /// Applied to the effects source only; the turn effects instead check it when a turn starts.
    /// </summary>
    [HideInInspector]
    public bool MuteSFX
    {
        get
        {
            return GlobalsManager.Instance.MuteSFX;
        }
        set
        {
            GlobalsManager.Instance.MuteSFX = value;
            _EffectsPlayer.mute = value;
        }
    }

    /// <summary>
    /// Ignored entirely while Mute is on. Both branches hand a target to the ducking coroutine,
    /// which steps the music and layer volumes toward it.
    /// </summary>
    [HideInInspector]
    public bool HalfMute
    {
        get
        {
            return _HalfMute;
        }
        set
        {
            if (!Mute)
            {
                _HalfMute = value;
                if (value) 
                {
                    // Ducks from the music's volume to half, e.g. 0.5 becomes 0.25.
                    currentMasterVolume = _MusicPlayer.volume;
                    targetMasterVolume = MasterVolume / 2.0f;
                    StartAudioDucking();
                }
                else 
                {
                    // Ramps back toward the full scaled volume from wherever the last ducking step
                    // left currentMasterVolume.
                    targetMasterVolume = MasterVolume;
                    StartAudioDucking();
                }
            }
        }
    }

    public bool IsDucking { get; private set; }
    /// <summary>
    /// Ducking moves the volume by 0.1 every 0.1 s, so going from 0.5 to 0.25 takes three steps:
    /// 0.4, 0.3, then 0.25 after clamping.
    /// </summary>
    private float duckingUpdateRate = 0.1f;
    private float duckingRate = 0.1f;

    // <summary>
    //		Audio effect parameters
    // </summary>
    public float SphereRampTime = 0.5f;
    public float SpherePlayTime = 1.0f;
    public float EMRampTime = 0.5f;
    public float EMUnrampTime = 0.2f;
    public float EMPlayTime = 0.25f;

    // <summary>
    //		Control Data
    // </summary>
    float targetMasterVolume;
    float currentMasterVolume;
    /// <summary>
    /// Set by FadeOutTrack and consumed by MonitorSequence on its next tick, so a fade-out request
    /// takes effect within one MonitorUpdateRate.
    /// </summary>
    bool StartFadeOut;
    /// <summary>
    /// The Turning flags mean "still requested": each Start call renews them and the hold loop
    /// clears them. The Rotating flags record that a ramp-up is active, so repeated Start calls do
    /// not restart it.
    /// </summary>
    bool IsSphereTurning;
    bool IsRotating;
    bool IsEMTurning;
    bool IsEMRotating;

    #endregion

    // <sumamry>
    //		Transient Audio Ducking Tech
    // </summary>
    private void StartAudioDucking()
    {
        // Stopping by name before starting keeps at most one ducking loop running; a string-based
        // StopCoroutine only affects coroutines started with the same string, which is why both
        // calls use the name.
        StopCoroutine("DoAudioDucking");
        StartCoroutine("DoAudioDucking");
    }
    private IEnumerator DoAudioDucking()
    {
        // The exact float comparison ends the loop because each step is clamped onto the target
        // once it would pass it.
        while (currentMasterVolume != targetMasterVolume)
        {
            float duckingDirection = Mathf.Sign(targetMasterVolume - currentMasterVolume);
            currentMasterVolume += duckingDirection * duckingRate;
            if (duckingDirection < 0.0f)
            {
                // clamp against target.
                currentMasterVolume = Mathf.Max(currentMasterVolume, targetMasterVolume);
            }
            if (duckingDirection > 0.0f)
            {
                // clamp against target.
                currentMasterVolume = Mathf.Min(currentMasterVolume, targetMasterVolume);
            }
            // Writes straight to the sources rather than through the MasterVolume setter, so
            // ducking does not change the stored setting.
            _MusicPlayer.volume = currentMasterVolume;
            _LayerPlayer.volume = currentMasterVolume;
            yield return new WaitForSeconds(duckingUpdateRate);
        }
    }
    // <summary>
    //		Monobehaviour Overrides
    // </summary>
    void Awake()
    {
        IsLayered = false;

        // A second manager, such as one placed in a later scene, destroys itself so the first
        // instance and its sources stay in use.
        if (_Instance != null && _Instance != this)
        {

            Destroy(gameObject);
            return;
        }

        if (_Instance == null)
        {
            _Instance = this;
            // This object and the host of the sources both survive scene loads, matching the
            // static instance's lifetime.
            DontDestroyOnLoad(gameObject);

            _MusicHost = new GameObject("Music Player");
            DontDestroyOnLoad(_MusicHost);

            _MusicPlayer = (AudioSource)_MusicHost.AddComponent(typeof(AudioSource));
            _LayerPlayer = (AudioSource)_MusicHost.AddComponent(typeof(AudioSource));
            _EffectsPlayer = (AudioSource)_MusicHost.AddComponent(typeof(AudioSource));
            _SphereTurnPlayer = (AudioSource)_MusicHost.AddComponent(typeof(AudioSource));
            _EMTurnPlayer = (AudioSource)_MusicHost.AddComponent(typeof(AudioSource));

            _MusicPlayer.playOnAwake = false;
            _LayerPlayer.playOnAwake = false;
            gameObject.transform.position = Vector3.zero;
            _MusicPlayer.transform.position = Vector3.zero;
            _MusicHost.transform.position = Vector3.zero;
            _AudioState = AudioState.Stopped;

            // Set up Effects dictionary
            _Effects = new Dictionary<Sfx, AudioSfx>();
            // Dictionary.Add throws on a repeated key, so SfxIDs and rate groups must each be
            // unique in the inspector arrays.
            foreach (AudioSfx sfx in Effects)
            {
                _Effects.Add(sfx.SfxID, sfx);
            }

            _RateGroup = new Dictionary<SfxGroup, AudioRateGroup>();
            foreach (AudioRateGroup group in RateGroups)
            {
                _RateGroup.Add(group.Group, group);
            }

            // Subscribes this object to GameUtility messages; OnDestroy undoes this for the live
            // instance.
            GameUtility.SubscribeToMessages(gameObject);
        }
    }

    // Begin playing a track
	void Start () 
    {
        if (AutoStart)
        {
            AudioClip a = GetRandomTrack();
            FadeInTrack(a);
        }
        _MusicPlayer.volume = MasterVolume;
        _LayerPlayer.volume = MasterVolume;
        _EffectsPlayer.volume = EffectsVolume;
        _SphereTurnPlayer.volume = EffectsVolume;
        _EMTurnPlayer.volume = EffectsVolume;

        // Self-assignment runs the setters, pushing the stored mute flags onto the sources created
        // in Awake.
        Mute = Mute;
        MuteSFX = MuteSFX;
    }

    protected void OnDestroy()
    {
        // Only the live instance clears the static reference, so a duplicate destroyed in Awake
        // leaves it untouched.
        if (_Instance == this)
        {
            if (_SphereTurnPlayer.isPlaying)
            {
                _SphereTurnPlayer.Stop();
            }
            _Instance = null;

            GameUtility.UnsubscribeFromMessages(gameObject);
        }
    }

    #region Control Functions
    // <summary>
    //		Control Functions
    // </summary>
    // Fade and play a track
    public void FadeInTrack(AudioClip _track)
    {
        // Accepted only from Stopped; otherwise it just logs an error. The clip starts at once,
        // FadeIn raises its volume, and MonitorSequence watches for the end.
        if (IsStopped)
        {
            Debug.Log("Request to fade in track " + _track.name);
            _MusicPlayer.clip = _track;
            _MusicPlayer.Play();
            _AudioState = AudioState.FadingIn;
            StartCoroutine(FadeIn(FadeInRate, FadeInTimeStep));
            StartCoroutine(MonitorSequence());
        }
        else
        {
            Debug.LogError("Resume playback or play while playing not yet implemented");
        }
    }

    public void PlayTrack(AudioGroup _group)
    {
        // Group is updated even while music plays, so a new group takes effect at the next
        // RepeatAll pick, not immediately.
        Group = _group;
        if (IsStopped)
        {
            AudioClip _track = GetRandomTrack();
            FadeInTrack(_track);
        }
    }

    // Play a track at the master volume
    public void PlayTrack(AudioClip _track)
    {
        // Unlike FadeInTrack, this goes straight to Playing at full scaled volume; MonitorSequence
        // still fades it out near the end.
        if (IsStopped)
        {
            Debug.Log("Request to play in track " + _track.name);
            _MusicPlayer.clip = _track;
            _MusicPlayer.volume = MasterVolume;
            if (Mute)
            {
                _MusicPlayer.mute = true;
            }
            _MusicPlayer.Play();
            _AudioState = AudioState.Playing;
            StartCoroutine(MonitorSequence());
        }
        else
        {
            Debug.LogError("Resume playback or play while playing not yet implemented");
        }
    }

    public void PlaySfx(Sfx sfx)
    {
        // Unknown effects are ignored silently. Real time is used, so throttling holds even when
        // Time.timeScale changes.
        if (_Effects.ContainsKey(sfx))
        {
            AudioSfx tempEffect = _Effects[sfx];
            AudioRateGroup tempGroup = _RateGroup[tempEffect.Group];
            // With RateLimit 0.25, a request at 10.1 s following one at 10.0 s is dropped, and
            // LastPlayTime stays at 10.0.
            if (Time.realtimeSinceStartup - tempGroup.LastPlayTime >= tempGroup.RateLimit)
            {
                _EffectsPlayer.PlayOneShot(_Effects[sfx].SfxClip);
                tempGroup.LastPlayTime = Time.realtimeSinceStartup;
            }
        }
    }

    /// <summary>
    /// Assigns the clip to the effects source so StopEffect can stop it later; skips rate groups,
    /// and is ignored while that source is already playing.
    /// </summary>
    public void PlaySfxWithController(Sfx sfx)
    {
        if (!_EffectsPlayer.isPlaying)
        {
            _EffectsPlayer.clip = _Effects[sfx].SfxClip;
            _EffectsPlayer.loop = false;
            _EffectsPlayer.Play();
        }
    }

    // Stop playing the loop
    public void FadeOutTrack()
    {
        // Only sets a flag, which MonitorSequence acts on at its next tick; calls while stopped or
        // already fading out do nothing.
        if (IsPlaying || IsFadingIn)
        {
            StartFadeOut = true;
        }
    }

    public void StopEffect(Sfx sfx)
    {
        // Stops only when the source's assigned clip is this effect's clip, as after
        // PlaySfxWithController.
        if (_EffectsPlayer.isPlaying && _EffectsPlayer.clip == _Effects[sfx].SfxClip)
        {
            _EffectsPlayer.Stop();
        }
    }

    public void StopEffect()
    {
        if (_EffectsPlayer.isPlaying)
        {
            _EffectsPlayer.Stop();
        }
    }

    // The master play function that handles both cases -- where Layer2 == null, and where Layer2 != null.
    public void Play(AudioSegment segment, float volume1 = 1.0f, float volume2 = 0.0f)
    {
        // Starts both layers together with no fade; volume1 and volume2 are fractions of
        // MasterVolume, so the defaults give a full Layer1 and a silent Layer2. Ignored unless
        // stopped.
        if (IsStopped)
        {
            Debug.Log(string.Format("Requested to play audio segment {0} volumes {1},{2}", segment.TrackName, volume1, volume2));
            _MusicPlayer.clip = segment.Layer1;
            _LayerPlayer.clip = segment.Layer2;
            _MusicPlayer.volume = volume1 * MasterVolume;
            _LayerPlayer.volume = volume2 * MasterVolume;
            if (Mute)
            {
                _MusicPlayer.mute = true;
                _LayerPlayer.mute = true;
            }

            _MusicPlayer.Play();
            _LayerPlayer.Play();
            _AudioState = AudioState.Playing;

            StartCoroutine(MonitorSequence());
            return;
        }
    }

    // Get another track that isn't exactly the same as the previous track
    AudioClip GetRandomTrack(AudioClip _currentTrack = null)
    {
        // Collects the clips of the current Group, then redraws until the pick differs from
        // _currentTrack, unless only one clip is available. The integer Random.Range excludes its
        // upper bound, so r is a valid index.
        List<AudioClip> _subset = new List<AudioClip>();
        foreach (AudioTrack track in Tracks)
        {
            if (track.Tier == Group)
            {
                _subset.Add(track.Track);
            }
        }

        int r;
        do
        {
            r = UnityEngine.Random.Range(0, _subset.Count);
            Debug.Log("Selecting new audio track index " + r);
        } while (_subset.Count > 1 && _subset[r] == _currentTrack);

        return _subset[r];
    }
    #endregion

    // <summary>
    //		State Machine for timing fade in and fade out & repeatAll monitoring (play order).
    // </summary>
    private IEnumerator MonitorSequence()
    {
        // One monitor runs per started track. It returns only after FadeOut has set Stopped, then
        // chains the next track when RepeatAll is set, so playback cycles through the group.
        do
        {
            float timeRemaining = _MusicPlayer.clip.length - _MusicPlayer.time;
            // Because of the IsPlaying check, an automatic fade never interrupts a fade-in, but a
            // requested one does, and FadeIn then exits when its state check fails. For a 60 s
            // clip with FadeOutTime 2, the automatic fade starts once time passes 58 s.
            if ((IsPlaying && timeRemaining < FadeOutTime) || StartFadeOut)
            {
                // start fading out
                StartFadeOut = false;
                _AudioState = AudioState.FadingOut;
                StartCoroutine(FadeOut(FadeOutRate, FadeOutTimeStep));
            }
            yield return new WaitForSeconds(MonitorUpdateRate);
        } while (!IsStopped);

        // At this point, the audio is stopped.
        if (RepeatAll)
        {
            Debug.Log("Start queueing another song");
            // Passing the finished clip keeps it from being picked again straight away.
            AudioClip _track = GetRandomTrack(_MusicPlayer.clip);
            FadeInTrack(_track);
        }
    }

	// <summary>
    //		Fade In and Fade Out functions
	// </summary>
    private IEnumerator FadeIn(float fadeInRate, float fadeInTimeStep)
    {
        // Steps a blend up from 0 by fadeInRate every fadeInTimeStep and maps it through
        // FadeInBias onto both music sources; the blend stays frozen while Mute or HalfMute is on.
        // It ends when the volume reaches the target, the clip is cleared, or the state leaves
        // FadingIn.
        Debug.Log(string.Format("Start fade in rate:{0}, ts:{1}", fadeInRate, fadeInTimeStep));
        float currentBlend = 0.0f;
        // Captured once, so volume changes made during the fade apply only after it ends.
        float targetVolume = MasterVolume;
        _MusicPlayer.volume = 0.0f;
        do
        {
            if (!Mute && !HalfMute)
            {
                currentBlend = Mathf.Clamp(currentBlend + fadeInRate, 0.0f, 1.0f);
                _MusicPlayer.volume = Mathf.Clamp((FadeInBias.GetValue(currentBlend) * targetVolume), 0.0f, targetVolume);
                _LayerPlayer.volume = Mathf.Clamp((FadeInBias.GetValue(currentBlend) * targetVolume), 0.0f, targetVolume);
            }
            yield return new WaitForSeconds(fadeInTimeStep);
        } while (_MusicPlayer.volume < targetVolume && _MusicPlayer.clip != null && IsFadingIn);
        if (IsFadingIn)
        {
            _AudioState = AudioState.Playing;    // We weren't interrupted, still fading in.
        }
    }

    private IEnumerator FadeOut(float fadeOutRate, float fadeOutTimeStep)
    {
        // Mirrors FadeIn, stepping the blend down from 1, with results clamped between 0 and the
        // starting volume. Only if the state is still FadingOut at the end does it stop the clip
        // and set Stopped, which lets MonitorSequence finish.
        Debug.Log(string.Format("Start fade out rate:{0}, ts:{1}", fadeOutRate, fadeOutTimeStep));
        float masterVolume = MasterVolume;
        float targetVolume = 0.0f;
        float currentBlend = 1.0f;
        _MusicPlayer.volume = MasterVolume;
        do
        {
            if (!Mute & !HalfMute)
            {
                currentBlend = Mathf.Clamp(currentBlend - fadeOutRate, 0.0f, 1.0f);
                _MusicPlayer.volume = Mathf.Clamp((FadeOutBias.GetValue(currentBlend) * MasterVolume), targetVolume, masterVolume);
                _LayerPlayer.volume = Mathf.Clamp((FadeOutBias.GetValue(currentBlend) * MasterVolume), targetVolume, masterVolume);
            }
            yield return new WaitForSeconds(fadeOutTimeStep);
        } while (_MusicPlayer.volume > targetVolume && ((_MusicPlayer.clip != null) && (IsFadingOut)));
        if (IsFadingOut)
        {
            _MusicPlayer.Stop();
            // Restores the level so a later PlayTrack or Play starts audible; FadeIn sets it back
            // to zero itself.
            _MusicPlayer.volume = masterVolume;
            _AudioState = AudioState.Stopped;
        }
    }

    // <summary>
    //		Audio effects handlers
    // </summary>
    #region Sphere and EM Turn
    public void SetSphereTurnEffect(Sfx sfx)
    {
        // Prepares the looping clip silently, and must run before StartSphereTurn, since the start
        // coroutine plays whatever clip is set. Clearing IsRotating lets the next StartSphereTurn
        // ramp up again.
        IsRotating = false;
        _SphereTurnPlayer.clip = _Effects[sfx].SfxClip;
        _SphereTurnPlayer.volume = 0.0f;
        _SphereTurnPlayer.loop = true;
    }
    public void StartSphereTurn()
    {
        // Meant to be called repeatedly while turning: each call renews IsSphereTurning, and only
        // the first call after a stop starts a ramp, cancelling any ramp-down in progress.
        IsSphereTurning = true;
        if (!IsRotating && !MuteSFX)
        {
            IsRotating = true;
            StopCoroutine("DoStopSphereTurn");
            StartCoroutine("DoStartSphereTurn");
        }
    }
    public void StopSphereTurn()
    {
        if (IsRotating)
        {
            IsRotating = false;
            StopCoroutine("DoStartSphereTurn");
            StartCoroutine("DoStopSphereTurn");
        }
    }
    private IEnumerator DoStartSphereTurn()
    {
        // Ramps the volume from 0 to EffectsVolume over SphereRampTime using frame time, e.g.
        // about 30 frames for 0.5 s at 60 fps.
        float progress = 0.0f;
        float rate = 1.0f / SphereRampTime;
        _SphereTurnPlayer.Play();
        while (progress < 1.0f)
        {
            yield return null;
            progress += (rate * Time.deltaTime);
            _SphereTurnPlayer.volume = Mathf.Clamp01(progress) * EffectsVolume;
        }
        // Each SpherePlayTime wait ends with a check of the flag, so the sound holds while
        // StartSphereTurn keeps being called within each wait, then ramps down.
        while (IsSphereTurning)
        {
            IsSphereTurning = false;
            yield return new WaitForSeconds(SpherePlayTime);
        }
        StopSphereTurn();
    }

    private IEnumerator DoStopSphereTurn()
    {
        // Ramps down over SphereRampTime, then pauses the source.
        float progress = 1.0f;
        float rate = 1.0f / SphereRampTime;
        while (progress > 0.0f)
        {
            yield return null;
            progress -= (rate * Time.deltaTime);
            _SphereTurnPlayer.volume = Mathf.Clamp01(progress) * EffectsVolume;
        }
        _SphereTurnPlayer.Pause();
    }

    public void SetEMTurnEffect(Sfx sfx)
    {
        // Uses the same scheme as the sphere turn, with its own source and timings.
        IsEMRotating = false;
        _EMTurnPlayer.clip = _Effects[sfx].SfxClip;
        _EMTurnPlayer.volume = 0.0f;
        _EMTurnPlayer.loop = true;
    }
    public void StartEMTurn()
    {
        IsEMTurning = true;
        if (!IsEMRotating && !MuteSFX)
        {
            IsEMRotating = true;
            StopCoroutine("DoStopEMTurn");
            StartCoroutine("DoStartEMTurn");
        }
    }
    public void StopEMTurn()
    {
        if (IsEMRotating)
        {
            IsEMRotating = false;
            StopCoroutine("DoStartEMTurn");
            StartCoroutine("DoStopEMTurn");
        }
    }
    private IEnumerator DoStartEMTurn()
    {
        float progress = 0.0f;
        float rate = 1.0f / EMRampTime;
        _EMTurnPlayer.Play();
        while (progress < 1.0f)
        {
            yield return null;
            progress += (rate * Time.deltaTime);
            _EMTurnPlayer.volume = Mathf.Clamp01(progress) * EffectsVolume;
        }
        while (IsEMTurning)
        {
            IsEMTurning = false;
            yield return new WaitForSeconds(EMPlayTime);
        }
        StopEMTurn();
    }

    private IEnumerator DoStopEMTurn()
    {
        float progress = 1.0f;
        // Ramping down uses EMUnrampTime; 0.2 gives a rate of 5, so the fade takes about 12 frames
        // at 60 fps.
        float rate = 1.0f / EMUnrampTime;
        while (progress > 0.0f)
        {
            yield return null;
            progress -= (rate * Time.deltaTime);
            _EMTurnPlayer.volume = Mathf.Clamp01(progress) * EffectsVolume;
        }
        _EMTurnPlayer.Pause();
    }
    #endregion

    void OnRequestPauseEvent(OnRequestPauseEventHandler eventArgs)
    {
        // Only effects stop on pause; the music and turn sources are left as they are.
        if (eventArgs.Pause)
        {
            _EffectsPlayer.Stop();
        }
    }

    void OnGameEndingEvent(OnGameEndingEventHandler eventArgs)
    {
        // At game end only the sphere turn source is stopped.
        if (_SphereTurnPlayer.isPlaying)
        {
            _SphereTurnPlayer.Stop();
        }
    }
}
