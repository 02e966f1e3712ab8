/*
 * Plays a character's or object's sounds on three channels: voices on one AudioSource, effects on
 * two layered sources, and looping ambient clips that each get an AudioSource added when they
 * start. Start reuses or adds the voice and effect sources according to which clip lists are
 * filled, and registers the component with the world. Voices and effects run through coroutines
 * that wait out a delay and then call PlayOneShot. The VoiceVolume and EffectVolume properties act
 * as caps that drop to zero when the player is not in this object's field. The stop methods end
 * the playing sources and, through flags such as _VoiceStop, voices still waiting on their delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class js5Sound : MonoBehaviour
{
    private js5World _world;
    private AudioSource _VoiceSource;
    /// <summary>
    /// Effect layer 0; PauseEffect, ResumeEffect and CanvelEffect act only on this source.
    /// </summary>
    private AudioSource _EffectSource_0;
    /// <summary>
    /// Effect layer 1, used for any layer argument other than 0, and always added fresh in Start.
    /// </summary>
    private AudioSource _EffectSource_1;

    /// <summary>
    /// One entry per clip. Being a struct, an entry read from a list is a copy, so changes to its
    /// fields must be written back to the list.
    /// </summary>
    [System.Serializable]
    public struct ClipListInfo
    {
        public string name;
        public AudioClip clip;
        /// <summary>
        /// For voices and effects played at volume 0, this is used instead, and a 0 here means full
        /// volume 1; for ambient clips it is only the starting volume, before EnvVolume rescales
        /// it.
        /// </summary>
        public float defalutVolume;
        /// <summary>
        /// Read only for ambient clips, as the top of the EnvVolume scale.
        /// </summary>
        public float maxVolume;
        /// <summary>
        /// Set only on entries in _ActiveEnvClips, to the source czPlayEnv adds.
        /// </summary>
        public AudioSource audio;
    }

    [SerializeField]
    private List<ClipListInfo> _VoiceClips = new List<ClipListInfo>();
    /// <summary>
    /// Lets Start create a voice source even when _VoiceClips is empty.
    /// </summary>
    [SerializeField]
    private bool _VoiceUseRes = false;

    /// <summary>
    /// Update clears this once the voice source stops playing; while it is set, a new voice stops
    /// the old one first.
    /// </summary>
    private AudioClip _CurrentVoiceClip = null;

    [SerializeField]
    private List<ClipListInfo> _EffectClips = new List<ClipListInfo>();
    [SerializeField]
    private bool _EffectUseRes = false;

    private List<AudioClip> _ActiveEffectClips = new List<AudioClip>();

    js5LiveMgr _Live;
    js5ObjectPositioner _ObjPos;
    #region "GameField"
    js5World.GameField _GameField;
    public js5World.GameField GameField
    {
        get { return _GameField;  }
        set { _GameField = value; }
    }
    #endregion


    [SerializeField]
    private List<ClipListInfo> _EnvClips = new List<ClipListInfo>();
    /// <summary>
    /// Ambient clips now playing, each holding its own AudioSource; PlayEnv refuses a clip that is
    /// already here.
    /// </summary>
    private List<ClipListInfo> _ActiveEnvClips = new List<ClipListInfo>();

    /// <summary>
    /// Set by PauseEffect and read by CanvelEffect, which stops layer 0 only while it is paused.
    /// </summary>
    private bool _PauseEffect = false;

    /// <summary>
    /// Blend factor for ambient volume: each active clip plays at Lerp(0, maxVolume, _EnvVolume),
    /// and Mathf.Lerp clamps the factor to 0..1.
    /// </summary>
    [SerializeField]
    private float _EnvVolume = 0f;

    private void Start()
    {
        _world = GameObject.Find("GameWorld").GetComponent<js5World>();
        _Live = GetComponent<js5LiveMgr>();
        _ObjPos = GetComponent<js5ObjectPositioner>();

        // One existing AudioSource goes to the first channel that needs it: voices if they have
        // clips, otherwise effect layer 0. _src is cleared after use, so the other channel adds
        // its own.
        AudioSource _src = GetComponent<AudioSource>();
        if(_VoiceClips.Count > 0 || _VoiceUseRes ) {
            if( _src != null ) {
                _VoiceSource = _src;
            } else {
                _VoiceSource = this.gameObject.AddComponent<AudioSource>();
            }
            _src = null;

            _world.RegisterVoice( this, true );

            if(_Live != null) {
                // Shifts the pitch once by personality; for example, a value of 0.5 adds 0.03.
                AddPitch(_Live.PersonalityValue);
            }
        }

        if(_EffectClips.Count > 0 || _EffectUseRes ) {
            if( _src != null ) {
                _EffectSource_0 = _src;
            } else {
                _EffectSource_0 = this.gameObject.AddComponent<AudioSource>();
            }
            _src = null;
            _EffectSource_1 = this.gameObject.AddComponent<AudioSource>();

            _world.RegisterSE( this, true );
        }

        // Every instance registers for ambient sound, even one with no voice or effect source.
        _world.RegisterEnv( this, true );
    }

    /// <summary>
    /// Start runs only once, so voice clips added later can play only if Start already made a voice
    /// source.
    /// </summary>
    public void AddVoiceClip( string name, AudioClip clip, float defVolume = 0f, float maxVolume = 0f )
    {
        _VoiceClips.Add(new ClipListInfo
            {
                name = name,
                clip = clip,
                defalutVolume = defVolume,
                maxVolume = maxVolume,
            });
    }

    public void AddEffectClip( string name, AudioClip clip, float defVolume = 0f, float maxVolume = 0f )
    {
        _EffectClips.Add( new ClipListInfo
            {
                name = name,
                clip = clip,
                defalutVolume = defVolume,
                maxVolume = maxVolume,
            } );
    }

    public void AddEnvClip( string name, AudioClip clip, float defVolume = 0f, float maxVolume = 0f )
    {
        _EnvClips.Add( new ClipListInfo
            {
                name = name,
                clip = clip,
                defalutVolume = defVolume,
                maxVolume = maxVolume,
                audio = null,
            } );
    }

    public void PauseEffect()
    {
        _EffectSource_0.Pause();
        _PauseEffect = true;
    }

    public void ResumeEffect()
    {
        _EffectSource_0.UnPause();
        _PauseEffect = false;
    }

    /// <summary>
    /// Stops layer 0 only if it was paused; otherwise it just clears the paused flag and leaves the
    /// sound playing.
    /// </summary>
    public void CanvelEffect()
    {
        if( _PauseEffect) {
            _EffectSource_0.Stop();
        }
        _PauseEffect = false;
    }

    /// <summary>
    /// Adds to the current pitch, so calls stack. Mathf.Lerp clamps pitch to 0..1, giving an offset
    /// from -0.02 (at 0) to 0.08 (at 1).
    /// </summary>
    public void AddPitch( float pitch )
    {
        _VoiceSource.pitch += Mathf.Lerp(-0.02f,0.08f, pitch);
    }

    public void SetPitch( float pitch )
    {
        // Sets an absolute pitch instead: 0.5 gives 1.0 + 0.03 = 1.03.
        _VoiceSource.pitch = 1.0f + Mathf.Lerp(-0.02f, 0.08f, pitch);
    }

    //--------------------
    // Getter/Setter
    //--------------------
    public float VoiceVolume
    {
        get { return _VoiceSource.volume; }
        // The stored volume is also the cap czPlayVoice clamps each voice to, so setting it while
        // the player is elsewhere silences later voices; the field check runs only when the value
        // is set.
        set 
        {
            if( IsPlayerSameField() ) {
                _VoiceSource.volume = value;
            } else {
                _VoiceSource.volume = 0f;
            }
        }
    }

    public float EffectVolume
    {
        get { return _EffectSource_0.volume;  }
        // Sets both layers alike, while the getter reads only layer 0, which czPlayEffect uses as
        // the cap for either layer.
        set
        {
            if( IsPlayerSameField() ) {
                _EffectSource_0.volume = value;
                _EffectSource_1.volume = value;
            } else {
                _EffectSource_0.volume = 0f;
                _EffectSource_1.volume = 0f;
            }
        }
    }

    public float EnvVolume
    {
        get { return _EnvVolume; }
        // Unlike the voice and effect volumes, this is not gated by the player's field.
        set 
        {
            _EnvVolume = value;
            //--------- ここはProperty使わなくても、フィールドの変更はOk
            for( int i = 0; i < _ActiveEnvClips.Count; i++ ) {
                _ActiveEnvClips[i].audio.volume = Mathf.Lerp( 0f, _ActiveEnvClips[i].maxVolume, _EnvVolume);
            }
        }
    }

    /// <summary>
    /// idx counts the active ambient clips in the order they started, not _EnvClips; an index past
    /// the end returns 0.
    /// </summary>
    public float GetMaxVolume(int idx)
    {
        if(idx >= _ActiveEnvClips.Count) { return 0f; }
        return _ActiveEnvClips[idx].maxVolume;
    }

    /// <summary>
    /// The struct copy is written back, but the playing source keeps its volume until EnvVolume is
    /// next set.
    /// </summary>
    public void SetMaxVolume(int idx, float volume)
    {
        if( idx >= _ActiveEnvClips.Count ) { return; }
        ClipListInfo _info = _ActiveEnvClips[idx];
        _info.maxVolume = volume;
        _ActiveEnvClips[idx] = _info;
    }

    /// <summary>
    /// Takes the field from the first source present: the live manager's field, then the
    /// positioner's area, then the GameField property.
    /// </summary>
    private bool IsPlayerSameField()
    {
        if(_Live) {
            return _world.IsPlayerSameRoom( _Live.GetMyField(true) );
        }

        if(_ObjPos) {
            return _world.IsPlayerSameRoom( _ObjPos.MyArea );
        }

        return _world.IsPlayerSameRoom( GameField );
    }

    //----------------
    // Voice
    //----------------


    IEnumerator _PlayVoice = null;
    bool _VoiceOn = false;
    bool _VoiceStop = false;

    /// <summary>
    /// An index past the list ends the coroutine at once, while a negative index waits out the
    /// delay and then plays nothing.
    /// </summary>
    IEnumerator czPlayVoice( int idx, float vol, float delay)
    {
        if( idx >= _VoiceClips.Count) { yield break; }
        if( _VoiceOn ) { yield break; }
        yield return new WaitForSeconds( delay );

        if( idx < 0 ) { yield break; }
        // A StopVoice during the delay cancels this one voice and resets the flag for the next
        // one.
        if(_VoiceStop) { _VoiceStop = false; yield break; }

        _VoiceOn = true;

        // A voice still sounding is cut off, so voices do not overlap.
        if(_CurrentVoiceClip != null ) {
            _VoiceSource.Stop();
        }


        // PlayVoice swaps 0 for 0.2, so 0 arrives here only from a 0 entry in a loop's vols; the
        // clip's default is then used, or 1 if that is 0.
        if(vol == 0f) {
            vol = _VoiceClips[idx].defalutVolume == 0f ? 1f : _VoiceClips[idx].defalutVolume;
        }
        // Example: a vol of 0.2 with VoiceVolume 0.5 plays at 0.2, while with VoiceVolume 0 it is
        // silent.
        vol = Mathf.Clamp( vol, 0f, this.VoiceVolume );
        _VoiceSource.PlayOneShot( _VoiceClips[idx].clip, vol );
        _CurrentVoiceClip = _VoiceClips[idx].clip;
        _VoiceOn = false;
    }

    /// <summary>
    /// Used whenever a caller passes 0 or no vols array.
    /// </summary>
    private float _DefaultVoiceVol = 0.2f;

    public float PlayVoice( js5SndMap.VoiceMap idx, float vol = 0f, float delay = 0f, bool must = false)
    {
        // A live character that is not awake ignores voices unless must is set; 0.1 is
        // still returned as a nominal length.
        if(_Live != null && must == false 
            && _Live.LiveStatValue != js5LiveMgr.LiveStat.awake) { 
            return 0.1f; 
        }
        // Clears a stop left by an earlier StopVoice, so it does not cancel this new voice.
        _VoiceStop = false;

        if(vol == 0f) { vol = _DefaultVoiceVol; }
        // Only the latest coroutine is kept, so StopVoice can stop only this one.
        _PlayVoice = czPlayVoice( (int)idx, vol, delay);
        StartCoroutine( _PlayVoice );

        if( (int)idx < 0 || (int)idx >= _VoiceClips.Count) { return 0.1f; }
        // Returns the clip length so callers can time their next step; an index with no clip
        // returns 0.1 without playing anything.
        return _VoiceClips[(int)idx].clip.length;
    }

    public float PlayVoiceMust( js5SndMap.VoiceMap idx, float vol = 0f, float delay = 0f  )
    {
        if( vol == 0f ) { vol = _DefaultVoiceVol;}
        return PlayVoice( idx, vol, delay, true );
    }

    /// <summary>
    /// The int overload of Random.Range excludes the maximum, so r lies in 0..idxs.Length-1; idxs
    /// must be non-empty, and vols, if given, at least as long.
    /// </summary>
    public float PlayVoiceRandom( js5SndMap.VoiceMap[] idxs, float[] vols = null, float delay = 0f, bool must = false)
    {
        int r = UnityEngine.Random.Range( 0, idxs.Length );
        if( vols == null ) {
            return PlayVoice( idxs[r], _DefaultVoiceVol, delay, must);
        }
        return PlayVoice( idxs[r], vols[r], delay, must);
    }

    /// <summary>
    /// Same as PlayVoiceRandom with must forced on; a null vols falls back to 0.2.
    /// </summary>
    public float PlayVoiceRandomMust( js5SndMap.VoiceMap[] idxs, float[] vols, float delay = 0f )
    {
        int r = UnityEngine.Random.Range( 0, idxs.Length );
        if( vols == null ) {
            return PlayVoice( idxs[r], _DefaultVoiceVol, delay, true );
        }
        return PlayVoice( idxs[r], vols[r], delay, true );
    }

    IEnumerator _czPVL = null;
    bool _PlayingVoiceLoop = false;

    /// <summary>
    /// A live character that is not awake starts no loop, and a loop already running keeps going.
    /// </summary>
    public void PlayVoiceLoop( int loop, js5SndMap.VoiceMap[] idxs, float[] vols, float[] delay )
    {
        if(_Live != null && _Live.LiveStatValue != js5LiveMgr.LiveStat.awake) { return; }
        if(_PlayingVoiceLoop) { StopVoiceLoop(); }
        // Cleared even when StopVoiceLoop returned early, so the new coroutine's own guard lets it
        // start.
        _PlayingVoiceLoop = false;
        _czPVL = czPlayVoiceLoop( loop, idxs, vols, delay );
        StartCoroutine(_czPVL);
    }

    public void PlayVoiceLoopMust( int loop, js5SndMap.VoiceMap[] idxs, float[] vols, float[] delay )
    {
        if( _PlayingVoiceLoop ) { StopVoiceLoop(); }
        _PlayingVoiceLoop = false;
        _czPVL = czPlayVoiceLoop( loop, idxs, vols, delay );
        StartCoroutine(_czPVL);
    }

    /// <summary>
    /// loop counts passes over idxs, with 0 meaning int.MaxValue passes. delay needs an entry per
    /// idx, and vols may be null for 0.2. Example: delays of 0.5 and 1 with clips of 2 s and 3 s
    /// make one pass of about 6.5 s plus a frame.
    /// </summary>
    IEnumerator czPlayVoiceLoop( int loop, js5SndMap.VoiceMap[] idxs, float[] vols, float[] delay )
    {
        if (_PlayingVoiceLoop) { yield break; }

        _PlayingVoiceLoop = true;
        if( loop == 0) { loop = int.MaxValue; }

        while( loop > 0 ) {
            for( int i = 0; i < idxs.Length; i++ ) {
                // Clears a stop left by an earlier line, so only a stop that arrives during this
                // line's delay cancels it.
                _VoiceStop = false;
                if( vols == null ) {
                    yield return StartCoroutine( czPlayVoice((int)idxs[i], _DefaultVoiceVol, delay[i] ));
                } else {
                    yield return StartCoroutine( czPlayVoice( (int)idxs[i], vols[i], delay[i] ));
                }
                // Waits for the clip length on top of the coroutine's own delay, so lines never
                // overlap; an index with no clip adds no wait.
                if( (int)idxs[i] >= 0 && (int)idxs[i] < _VoiceClips.Count ) {
                    yield return new WaitForSeconds( _VoiceClips[(int)idxs[i]].clip.length );
                }
            }
            yield return null;
            loop--;
        }

        _PlayingVoiceLoop = false;

        yield break;
    }

    void StopVoiceLoop()
    {
        // Does nothing unless a loop is marked running and its coroutine is held.
        if(_PlayingVoiceLoop == false) { return; }
        if (_czPVL == null) { return; }

        StopCoroutine( _czPVL );
        _czPVL = null;
        _PlayingVoiceLoop = false;
    }

    //----------------
    //　Effect
    //---------------

    bool _EffectOn = false;

    IEnumerator czPlayEffect( int layer, int idx, float vol, float delay)
    {
        yield return new WaitForSeconds( delay );

        if( idx < 0 ) { yield break; }
        // _EffectStop is only ever set false, so this branch takes effect only if something sets
        // it true.
        if(_EffectStop) { _EffectStop = false; yield break; }

        // Same volume rule as voices, but capped by EffectVolume.
        if(vol == 0f) {
            vol = _EffectClips[idx].defalutVolume == 0f ? 1f : _EffectClips[idx].defalutVolume;
        }
        vol = Mathf.Clamp( vol, 0f, this.EffectVolume);

        // Layer 0 goes to the first source, and every other value to the second.
        if( layer == 0 ) {
            _EffectSource_0.PlayOneShot( _EffectClips[idx].clip, vol );
        } else {
            _EffectSource_1.PlayOneShot( _EffectClips[idx].clip, vol );
        }
    }

    /// <summary>
    /// Returns the clip length for timing, or 0 without playing for an index past the list. There
    /// is no awake check, and effects may overlap, since PlayOneShot does not stop other one-shots.
    /// </summary>
    public float PlayEffect( int layer, js5SndMap.EffectMap idx, float vol = 0f, float delay = 0f )
    {
        _EffectStop = false;
        if( (int)idx >= _EffectClips.Count) { return 0f;}
        StartCoroutine( czPlayEffect( layer, (int)idx, vol, delay ) );
        return _EffectClips[(int)idx].clip.length;
    }

    /// <summary>
    /// vols is indexed with r, so it must be non-null and as long as idxs; a 0 entry picks the
    /// clip's default.
    /// </summary>
    public float PlayEffectRandom( int layer, js5SndMap.EffectMap[] idxs, float[] vols, float delay = 0f )
    {
        int r = UnityEngine.Random.Range( 0, idxs.Length );
        return PlayEffect( layer, idxs[r], vols[r], delay );
    }

    public float GetEffectClipLength( int idx )
    {
        if(idx >= _EffectClips.Count) { return 0f; }
        return _EffectClips[idx].clip.length;
    }

    /// <summary>
    /// Skipped when the index is past _EnvClips or its clip already plays. vol becomes the new
    /// EnvVolume for every ambient clip, not just this one.
    /// </summary>
    public void PlayEnv( int idx, float vol = 1f, bool loop = true )
    {
        if( idx >= _EnvClips.Count ) { return; }

        for( int i = 0; i < _ActiveEnvClips.Count; i++ ) {
            if(_ActiveEnvClips[i].clip == _EnvClips[idx].clip ) {
                return;
            }
        }

        StartCoroutine( czPlayEnv( idx, vol, loop ) );
    }

    IEnumerator czPlayEnv( int idx, float vol, bool loop = true )
    {
        // One frame passes before the source is added, so two PlayEnv calls in the same frame both
        // pass the duplicate check; it is made again here, and the later one stops.
        yield return null;
        if( _ActiveEnvClips.Exists( c => c.clip == _EnvClips[idx].clip ) ) { yield break; }

        // The copy gets its own AudioSource and is stored, so StopEnv can find and destroy it.
        ClipListInfo _info = _EnvClips[idx];
        _info.audio = this.gameObject.AddComponent<AudioSource>();
        _info.audio.clip = _EnvClips[idx].clip;
        // This volume lasts only until EnvVolume is set below.
        _info.audio.volume = _EnvClips[idx].defalutVolume;
        _info.audio.loop = loop;
        _info.audio.Play();
        _ActiveEnvClips.Add( _info );
        // Rescales every active clip; for example, a maxVolume of 0.6 with vol 0.5 gives 0.3.
        this.EnvVolume = vol;
    }

    //--------------
    // Stop
    //--------------
    public void StopVoice()
    {
        // A loop's voice still waiting on its delay runs on its own, so it is told to stop too.
        _VoiceStop = true;
        _VoiceSource.Stop();
        if( _PlayVoice != null) {
            StopCoroutine(_PlayVoice);
        }
        _PlayVoice = null;
        StopVoiceLoop();
    }

    bool _EffectStop = false;
    /// <summary>
    /// Stops the whole source for the layer; effects still waiting on a delay play when the delay
    /// ends.
    /// </summary>
    public void StopEffect(int layer)
    {
        if(layer == 0) {
            _EffectSource_0.Stop();
        } else {
            _EffectSource_1.Stop();
        }
    }

    public void StopEnv()
    {
        // Walks backwards so RemoveAt does not shift unvisited entries; the AudioSource that
        // PlayEnv added goes with its entry.
        for( int i = _ActiveEnvClips.Count - 1; i >= 0; i-- ) {
            _ActiveEnvClips[i].audio.Stop();
            Destroy( _ActiveEnvClips[i].audio );
            _ActiveEnvClips.RemoveAt(i);
        }
    }

    private void Update()
    {
        // Keys 9 and 0 play fixed effects on layer 0, and the zero volumes pick each clip's
        // default.
        if(Input.GetKeyDown(KeyCode.Alpha9)) {
            PlayEffectRandom( 0, new js5SndMap.EffectMap[]{
                js5SndMap.EffectMap.SE00_step,
                js5SndMap.EffectMap.SE05_gepu,
                js5SndMap.EffectMap.SE17_ベリッ,
            }, new float[3]{0,0,0}, 0f );
        }

        if(Input.GetKeyDown(KeyCode.Alpha0)) {
            PlayEffect( 0, js5SndMap.EffectMap.SE21_スリッ, 0f, 0f );
        }

        // Clearing the clip here lets czPlayVoice skip the Stop call once a voice has ended.
        if(_VoiceSource != null) {
            if(!_VoiceSource.isPlaying) {
                _CurrentVoiceClip = null;
            }
        }
    }
}
