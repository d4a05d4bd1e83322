/*
 * Manages the game's music and ship sound effects from one object that persists across scene
 * loads. Start claims the static instance if it is free and starts four music sources together at
 * zero volume. Once LoadAssets.Loaded is true, it subscribes handlers to GameEvents for station,
 * warp, cockpit, popup, notification and fire events. Each frame, once input is assigned,
 * AudioSwitch crossfades the music toward one source chosen from station, warp and threat state,
 * and CruiseMode drives the cruise sounds. The station and warp handlers set the flags AudioSwitch
 * reads and move the mixer between snapshot sets, and leaving a warp also moves every music source
 * to the next clip set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioController : MonoBehaviour
{
    /// <summary>
    /// Set by the first AudioController whose Start runs; a later one leaves it unchanged but still
    /// runs the rest of Start.
    /// </summary>
    public static AudioController instance;
    /// <summary>
    /// Assigned from outside the inspector; while it is null, Update skips both the music crossfade
    /// and the cruise sounds.
    /// </summary>
    [System.NonSerialized] public InputObject input;
    [Header("FX Mixer Snapshots")]
    public AudioMixer mixer;
    /// <summary>
    /// Each snapshot array is passed to TransitionToSnapshots with the shared weights array, so an
    /// entry in weights weighs the snapshot at the same index in whichever set is chosen.
    /// </summary>
    public AudioMixerSnapshot[] noSoundSnapshot;
    public AudioMixerSnapshot[] inStationSnapshot;
    public AudioMixerSnapshot[] outStationSnapshot;
    public AudioMixerSnapshot[] warpSnapshot;
    public float[] weights;
    [HideInInspector] public bool ship;

    [Header("Generic Music Tracks")]
    public List<AudioClip> ambientClips;
    public List<AudioClip> suspenseClips;
    public List<AudioClip> actionClips;
    [Header("Specific Music Tracks")]
    public FixedSceneAudioTracks[] specificSceneAudioTracks;
    public FixedStationAudioTracks[] specificStationAudioTracks;
    [System.Serializable]
    public class FixedSceneAudioTracks
    {
        public string helperDescription;
        public AudioClip ambientClip;
        public AudioClip suspenseClip;
        public AudioClip actionClip;
        public int sceneId;
    }
    [System.Serializable]
    public class FixedStationAudioTracks
    {
        public string helperDescription;
        public AudioClip stationClip;
        public int sceneId;
    }

    [Header("Music Settings")]
    public AudioSource ambientSrc;
    public AudioSource suspenseSrc;
    public AudioSource actionSrc;
    public AudioSource stationSrc;
    /// <summary>
    /// Index of the current generic clip set; it starts at 0 and advances by one on each warp exit.
    /// </summary>
    int musicIndex;
    public float threatMusicTimer;
    /// <summary>
    /// switchSpd times switchSpdMult is the volume change per second applied to every music source;
    /// with switchSpd 1 and a multiplier of 0.2, a full fade from 1 to 0 takes five seconds.
    /// </summary>
    public float switchSpd = 1f;
    public float switchSpdMult = 1f;
    public float nmeThreat;
    public float combatThreatTresh = 25f;
    public float hzrdThreat;
    public float suspenseThreatTresh = 1f;
    /// <summary>
    /// Set on any frame with enemies or hazards outside station and warp, so every later ambient
    /// frame fades at the slow 0.2 multiplier until a station or warp frame clears it.
    /// </summary>
    bool hadThreat;
    /// <summary>
    /// Chosen anew each frame: 0 ambient, 1 suspense, 2 action, 3 warp with all music fading out, 4
    /// station.
    /// </summary>
    int profile;
    int currentScene;

    [Header("Cruisemode")]
    public AudioSource cruiseCharge;
    public AudioSource chargeDone;
    public AudioSource inCruise;
    public AudioSource exitCruise;
    public AudioReverbZone reverbZone;
    public float cruiseVolumeCap = 0.5f;
    /// <summary>
    /// cPlay marks that the charge clip was started in the current charge, and cruising marks that
    /// the cruise-enter sounds already fired, so each of those sounds plays only on a mode change.
    /// </summary>
    float cVolume;
    bool cPlay;
    bool cruising;

    [Header("Fire Alarm")]
    public AudioSource fireAlarm;

    [Header("On Interact Cockpit")]
    public AudioSource enterCockpit;

    [Header("Popups and notifications")]
    public AudioSource popup;
    public AudioSource notification;

    [Header("NPC voice clips")]

    public AudioSource voiceSrc;
    public AudioClip[] male_1_h;
    public AudioClip[] male_1_n;
    public AudioClip[] male_1_a;
    public AudioClip[] male_1_s;
    public AudioClip[] male_2_h;
    public AudioClip[] male_2_n;
    public AudioClip[] male_2_a;
    public AudioClip[] male_2_s;
    public AudioClip[] male_3_h;
    public AudioClip[] male_3_n;
    public AudioClip[] male_3_a;
    public AudioClip[] male_3_s;
    public AudioClip[] male_4_h;
    public AudioClip[] male_4_n;
    public AudioClip[] male_4_a;
    public AudioClip[] male_4_s;
    public AudioClip[] male_5_h;
    public AudioClip[] male_5_n;
    public AudioClip[] male_5_a;
    public AudioClip[] male_5_s;
    public AudioClip[] male_6_h;
    public AudioClip[] male_6_n;
    public AudioClip[] male_6_a;
    public AudioClip[] male_6_s;
    public AudioClip[] female_1_h;
    public AudioClip[] female_1_n;
    public AudioClip[] female_1_a;
    public AudioClip[] female_1_s;
    public AudioClip[] female_2_h;
    public AudioClip[] female_2_n;
    public AudioClip[] female_2_a;
    public AudioClip[] female_2_s;
    public AudioClip[] female_3_h;
    public AudioClip[] female_3_n;
    public AudioClip[] female_3_a;
    public AudioClip[] female_3_s;
    public AudioClip[] computer_1;
    public AudioClip[] computer_2;

    /// <summary>
    /// Set by WarpEnter and WarpExit and read by AudioSwitch; playStationMusic, set by the station
    /// handlers, takes priority over it.
    /// </summary>
    bool warp;
    bool playStationMusic;

    void Start ()
    {
        // Only the first instance claims the static field and survives scene loads; every instance
        // still runs the setup below.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
            
        // Applies the out-of-station snapshots over two seconds and clears the station flag before
        // any events can arrive.
        ExitStation();

        ambientSrc.clip = ambientClips[0];
        suspenseSrc.clip = suspenseClips[0];
        actionSrc.clip = actionClips[0];
        // The station source reuses the ambient clip unless CheckIfSpecificMusic finds a station
        // track for the current sector.
        stationSrc.clip = ambientClips[0];
        
        // Must follow the generic assignments, so sector-specific clips replace them instead of
        // being overwritten.
        CheckIfSpecificMusic();

        // All four sources start together at zero volume and keep playing; AudioSwitch only fades
        // their volumes, so a profile change never restarts a track.
        ambientSrc.volume = 0;
        suspenseSrc.volume = 0;
        actionSrc.volume = 0;
        stationSrc.volume = 0;
        ambientSrc.Play();
        suspenseSrc.Play();
        actionSrc.Play();
        stationSrc.Play();
        fireAlarm.volume = 0f;

        StartCoroutine(DelaydStart());
    }

    IEnumerator DelaydStart()
    {
        // Polls once per frame until assets report loaded, so no GameEvents handler is registered
        // before then.
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }

        GameEvents.AddListner(GameEvents.EventType.ShipOnFire, FireAlarmPlay);
        GameEvents.AddListner(GameEvents.EventType.ShipNotOnFire, FireAlarmStop);
        GameEvents.AddListner(GameEvents.EventType.OnWarpEnter, WarpEnter);
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, WarpExit);
        GameEvents.AddListner(GameEvents.EventType.OnEnterCockpit, GetInCockpit);
        GameEvents.AddListner(GameEvents.EventType.OnExitCockpit, GetOutCockpit);
        GameEvents.AddListner(GameEvents.EventType.OnPopupDialog, Popup);
        GameEvents.AddListner(GameEvents.EventType.OnNotification, Notification);
        GameEvents.AddListner(GameEvents.EventType.OnEnterStation, EnterStation);
        GameEvents.AddListner(GameEvents.EventType.OnExitStation, ExitStation);
    }
    void ExitStation()
    {
        mixer.TransitionToSnapshots(outStationSnapshot, weights, 2f);
        playStationMusic = false;
    }

    void EnterStation()
    {
        mixer.TransitionToSnapshots(inStationSnapshot, weights, 2f);
        playStationMusic = true;
    }

    void Popup()
    {
        // The isPlaying check keeps a burst of popups from restarting the sound; requests that
        // arrive while it plays are dropped.
        if(!popup.isPlaying)
            popup.Play();
    }

    void Notification()
    {
        if(!notification.isPlaying)
            notification.Play();
    }

    void GetInCockpit()
    {
        enterCockpit.Play();
    }

    void GetOutCockpit()
    {
        enterCockpit.Play();
    }

    void WarpEnter()
    {
        // The warp flag makes AudioSwitch fade all four music sources down while the mixer moves
        // to the warp snapshots over one second.
        warp = true;
        mixer.TransitionToSnapshots(warpSnapshot, weights, 1f);
    }

    void WarpExit()
    {
        // Advances to the next generic clip set, wrapping on the ambient list's count; with three
        // ambient clips the index runs 0, 1, 2, 0.
        musicIndex++;
        if (musicIndex == ambientClips.Count)
            musicIndex = 0;

        ambientSrc.clip = ambientClips[musicIndex];
        suspenseSrc.clip = suspenseClips[musicIndex];
        actionSrc.clip = actionClips[musicIndex];
        stationSrc.clip = ambientClips[musicIndex];

        CheckIfSpecificMusic();

        // Play restarts each source from the start of its new clip with its volume untouched, and
        // AudioSwitch fades the chosen one back in once the warp flag clears below.
        ambientSrc.Play();
        suspenseSrc.Play();
        actionSrc.Play();
        stationSrc.Play();

        mixer.TransitionToSnapshots(outStationSnapshot, weights, 1.5f);
        warp = false;
    }

    void FireAlarmPlay()
    {
        
    }

    void FireAlarmStop()
    {
        
    }

    void FireAlarmVolume()
    {
        // Holds the alarm at zero volume every frame, so anything that raises it is undone on the
        // next Update.
        fireAlarm.volume = 0;
    }

    void CheckIfSpecificMusic()
    {
        // Each loop stops at the first entry whose sceneId equals the current sector; with no
        // match, the clips already set stay in place.
        currentScene = PlayerData.SectorID;
        for (int i = 0; i < specificSceneAudioTracks.Length; i++)
        {
            if (specificSceneAudioTracks[i].sceneId == currentScene)
            {
                ambientSrc.clip = specificSceneAudioTracks[i].ambientClip;
                suspenseSrc.clip = specificSceneAudioTracks[i].suspenseClip;
                actionSrc.clip = specificSceneAudioTracks[i].actionClip;
                break;
            }
        }
        for (int i = 0; i < specificStationAudioTracks.Length; i++)
        {
            if (specificStationAudioTracks[i].sceneId == currentScene)
            {
                stationSrc.clip = specificStationAudioTracks[i].stationClip;
                break;
            }
        }
    }

    void Update ()
    {
        FireAlarmVolume();

        if(input != null)
        {
            AudioSwitch();
            CruiseMode();
        }
	}

    void AudioSwitch()
    {
        // Priority runs station, then warp, then threat, then ambient; only the last two depend on
        // enemy and hazard counts.
        if(playStationMusic)
        {
            profile = 4;
            switchSpdMult = 1f;
            hadThreat = false;
        }
        else if (warp)
        {
            profile = 3;
            switchSpdMult = 1f;
            hadThreat = false;
        }
        else
        {
            if (PlayerData.currentEnemys > 0 || PlayerData.currentHazerds > 0)
            {
                if (input.currentMode == InputObject.ShipMode.Combat)
                {
                    profile = 2;
                    // Example: two enemies and one hazard in combat give 0.5 + 0.2 + 0.1 = 0.8, so
                    // with switchSpd 1 the action track rises by 0.8 per second; five or more
                    // threats push the sum past 1, and the clamp below caps it.
                    switchSpdMult = 0.5f + PlayerData.currentHazerds * 0.1f + PlayerData.currentEnemys * 0.1f;
                    hadThreat = true;
                }
                else
                {
                    profile = 1;
                    // Outside combat the base is 0.2, so the same two enemies and one hazard give
                    // 0.5, which makes a two-second suspense fade-in.
                    switchSpdMult = 0.2f + PlayerData.currentHazerds * 0.1f + PlayerData.currentEnemys * 0.1f;
                    hadThreat = true;
                }
            }
            else
            {
                profile = 0;
                if (hadThreat)
                    switchSpdMult = 0.2f;
                else
                    switchSpdMult = 1f;
            }
        }
        // Keeps the multiplier in 0..1, so switchSpd alone sets the fastest fade rate.
        switchSpdMult = Mathf.Clamp01(switchSpdMult);

        // Each profile raises one source and lowers the other three by the same step; profile 3
        // lowers all four, so the music goes silent during warp.
        switch (profile)
        {
            case 0://Ambient
                ambientSrc.volume += Time.deltaTime * (switchSpd * switchSpdMult);
                suspenseSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                actionSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                stationSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                break;
            case 1://Suspense
                ambientSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                suspenseSrc.volume += Time.deltaTime * (switchSpd * switchSpdMult);
                actionSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                stationSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                break;
            case 2://Action
                ambientSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                suspenseSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                actionSrc.volume += Time.deltaTime * (switchSpd * switchSpdMult);
                stationSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                break;
            case 3://Cruising
                ambientSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                suspenseSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                actionSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                stationSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                break;
            case 4://Station
                ambientSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                suspenseSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                actionSrc.volume -= Time.deltaTime * (switchSpd * switchSpdMult);
                stationSrc.volume += Time.deltaTime * (switchSpd * switchSpdMult);
                break;
        }
        //Do not change!
        ambientSrc.volume = Mathf.Clamp01(ambientSrc.volume);
        suspenseSrc.volume = Mathf.Clamp01(suspenseSrc.volume);
        actionSrc.volume = Mathf.Clamp01(actionSrc.volume);
        stationSrc.volume = Mathf.Clamp01(stationSrc.volume);
    }

    void CruiseMode()
    {
        // Charge volume climbs at 1.5 per second while charging and falls at 2 per second
        // otherwise; with the default cap of 0.5, it tops out after about a third of a second.
        if(input.currentMode == InputObject.ShipMode.CruiseCharge)
        {
            cVolume += Time.deltaTime * 1.5f;
            // cPlay starts the charge clip once per charging stretch; it clears as soon as the
            // mode changes, so the next charge plays the clip again.
            if(!cPlay)
            {
                cruiseCharge.Play();
                cPlay = true;
            }
        }
        else
        {
            cVolume -= Time.deltaTime * 2f;
            cPlay = false;
        }

        cVolume = Mathf.Clamp(cVolume, 0f, cruiseVolumeCap);
        cruiseCharge.volume = cVolume;

        if (input.currentMode == InputObject.ShipMode.Cruise)
        {
            // This class only sets inCruise's volume: 0.6 while cruising and 0 otherwise.
            inCruise.volume = 0.6f;
            // The cruising flag turns the sounds and the reverb zone into edge events: chargeDone
            // fires on the first Cruise frame and exitCruise on the first frame after cruising
            // ends.
            if(!cruising)
            {
                cruising = true;
                chargeDone.Play();
                reverbZone.enabled = true;
            }
        }
        else
        {
            if(cruising)
            {
                exitCruise.Play();
                reverbZone.enabled = false;
            }
                
            inCruise.volume = 0;
            cruising = false;
        }
    }

    public void PlayVoice(NPC.VoiceType v)
    {
        // Falls back to the first clip of male_1_h for any type the switch does not list, so that
        // array must not be empty.
        AudioClip c = male_1_h[0];
        bool play = false;

        switch (v)
        {
            case NPC.VoiceType.Male_1_Happy:
                // Random.Range with int arguments excludes the upper bound, so every index falls
                // in 0..Length-1; an empty array for the requested type throws.
                c = male_1_h[Random.Range(0, male_1_h.Length)];
                break;
            case NPC.VoiceType.Male_1_Neutral:
                c = male_1_n[Random.Range(0, male_1_n.Length)];
                break;
            case NPC.VoiceType.Male_1_Angry:
                c = male_1_a[Random.Range(0, male_1_a.Length)];
                break;
            case NPC.VoiceType.Male_1_Soldier:
                c = male_1_s[Random.Range(0, male_1_s.Length)];
                break;
            case NPC.VoiceType.Male_2_Happy:
                c = male_2_h[Random.Range(0, male_2_h.Length)];
                break;
            case NPC.VoiceType.Male_2_Neutral:
                c = male_2_n[Random.Range(0, male_2_n.Length)];
                break;
            case NPC.VoiceType.Male_2_Angry:
                c = male_2_a[Random.Range(0, male_2_a.Length)];
                break;
            case NPC.VoiceType.Male_2_Soldier:
                c = male_2_s[Random.Range(0, male_2_s.Length)];
                break;
            case NPC.VoiceType.Male_3_Happy:
                c = male_3_h[Random.Range(0, male_3_h.Length)];
                break;
            case NPC.VoiceType.Male_3_Neutral:
                c = male_3_n[Random.Range(0, male_3_n.Length)];
                break;
            case NPC.VoiceType.Male_3_Angry:
                c = male_3_a[Random.Range(0, male_3_a.Length)];
                break;
            case NPC.VoiceType.Male_3_Soldier:
                c = male_3_s[Random.Range(0, male_3_s.Length)];
                break;
            case NPC.VoiceType.Male_4_Happy:
                c = male_4_h[Random.Range(0, male_4_h.Length)];
                break;
            case NPC.VoiceType.Male_4_Neutral:
                c = male_4_n[Random.Range(0, male_4_n.Length)];
                break;
            case NPC.VoiceType.Male_4_Angry:
                c = male_4_a[Random.Range(0, male_4_a.Length)];
                break;
            case NPC.VoiceType.Male_4_Soldier:
                c = male_4_s[Random.Range(0, male_4_s.Length)];
                break;
            case NPC.VoiceType.Male_5_Happy:
                c = male_5_h[Random.Range(0, male_5_h.Length)];
                break;
            case NPC.VoiceType.Male_5_Neutral:
                c = male_5_n[Random.Range(0, male_5_n.Length)];
                break;
            case NPC.VoiceType.Male_5_Angry:
                c = male_5_a[Random.Range(0, male_5_a.Length)];
                break;
            case NPC.VoiceType.Male_5_Soldier:
                c = male_5_s[Random.Range(0, male_5_s.Length)];
                break;
            case NPC.VoiceType.Male_6_Happy:
                c = male_6_h[Random.Range(0, male_6_h.Length)];
                break;
            case NPC.VoiceType.Male_6_Neutral:
                c = male_6_n[Random.Range(0, male_6_n.Length)];
                break;
            case NPC.VoiceType.Male_6_Angry:
                c = male_6_a[Random.Range(0, male_6_a.Length)];
                break;
            case NPC.VoiceType.Male_6_Soldier:
                c = male_6_s[Random.Range(0, male_6_s.Length)];
                break;
            case NPC.VoiceType.Female_1_Happy:
                c = female_1_h[Random.Range(0, female_1_h.Length)];
                break;
            case NPC.VoiceType.Female_1_Neutral:
                c = female_1_n[Random.Range(0, female_1_n.Length)];
                break;
            case NPC.VoiceType.Female_1_Angry:
                c = female_1_a[Random.Range(0, female_1_a.Length)];
                break;
            case NPC.VoiceType.Female_1_Soldier:
                c = female_1_s[Random.Range(0, female_1_s.Length)];
                break;
            case NPC.VoiceType.Female_2_Happy:
                c = female_2_h[Random.Range(0, female_2_h.Length)];
                break;
            case NPC.VoiceType.Female_2_Neutral:
                c = female_2_n[Random.Range(0, female_2_n.Length)];
                break;
            case NPC.VoiceType.Female_2_Angry:
                c = female_2_a[Random.Range(0, female_2_a.Length)];
                break;
            case NPC.VoiceType.Female_2_Soldier:
                c = female_2_s[Random.Range(0, female_2_s.Length)];
                break;
            case NPC.VoiceType.Female_3_Happy:
                c = female_3_h[Random.Range(0, female_3_h.Length)];
                break;
            case NPC.VoiceType.Female_3_Neutral:
                c = female_3_n[Random.Range(0, female_3_n.Length)];
                break;
            case NPC.VoiceType.Female_3_Angry:
                c = female_3_a[Random.Range(0, female_3_a.Length)];
                break;
            case NPC.VoiceType.Female_3_Soldier:
                c = female_3_s[Random.Range(0, female_3_s.Length)];
                break;
            case NPC.VoiceType.Computer_1:
                c = computer_1[Random.Range(0, computer_1.Length)];
                break;
            case NPC.VoiceType.Computer_2:
                c = computer_2[Random.Range(0, computer_2.Length)];
                break;
            case NPC.VoiceType.No_voice:
                // No_voice sets the flag that suppresses playback, so nothing is played.
                play = true;
                break;
        }
        // PlayOneShot lets a new line overlap one still playing on voiceSrc.
        if(!play)
            voiceSrc.PlayOneShot(c);
    }
}
