/*
 * Plays sound effects, music and voice lines through inspector-assigned AudioSources from one
 * persistent instance. Effects rotate through the sounds sources, so a new clip can start while
 * earlier ones finish. Music either cuts over directly or crossfades in a coroutine that remembers
 * the volume to return to. voices[0] carries dialog and emotion lines, while the other voice
 * sources rotate for speech. Effect and music clips are found by key in the two container lists;
 * voice clips come from voiceData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {
    private static SoundManager instance = null;
    public static SoundManager Instance {
        get { return instance; }
        private set { }
    }

    [Header("<Sources>")]
    public List<AudioSource> sounds;
    public AudioSource music;
    public List<AudioSource> voices;

    public List<AudioClipContainer> soundClips;
    public List<AudioClipContainer> musicClips;
    [System.Serializable]
    public class AudioClipContainer
    {
        public string key;
        public AudioClip clip;
    }
    public VoiceData voiceData;

    /// <summary>
    /// Indexes 0, 1 and 2 hold the sound, music and voice defaults read by SetDefalutVolume.
    /// </summary>
    public List<float> defaultVolumes;


    int soundIndex;

    void Awake() {
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    #region SFX
    /// <summary>
    /// If the current source already holds this clip, it is restarted. Otherwise the next source in
    /// the cycle 0..4 takes the clip (4 wraps to 0), so sounds needs at least five entries. An
    /// unknown key gives a null clip.
    /// </summary>
    public void PlaySound(string key) {
        AudioClip clip = ReturnAudioClip(key, true);
        if (sounds[soundIndex].clip != clip) {
            soundIndex++;
            if (soundIndex > 4) {  // sounds 구성
                soundIndex = 0;
            }
            sounds[soundIndex].clip = clip;
        }
        sounds[soundIndex].Play();
    }

    public void PlaySound(AudioClip sound) {
        if (sounds[soundIndex].clip != sound) {
            soundIndex++;
            if (soundIndex > 4) {  // sounds 구성
                soundIndex = 0;
            }
            sounds[soundIndex].clip = sound;
        }
        sounds[soundIndex].Play();
    }
    #endregion To Change Key as AudioClip

    #region Music
    Coroutine musicPlaying;

    /// <summary>
    /// Builds the key from the flow name. Dungeon appends the quest region, as
    /// Dungeon_&lt;region&gt;. Battle against a boss event monster appends Last for OMEGA or
    /// Enyalius and Boss otherwise. Unlike the string overload, this cuts over with no fade.
    /// </summary>
    public void PlayMusic(GameFlow flow) {
        string key = flow.ToString();
        switch (flow) {
            case GameFlow.Title:
                break;
            case GameFlow.Town:
                break;
            case GameFlow.Dungeon:
                key += "_" + GameManager.Instance.playingQuest.region.ToString();
                break;
            case GameFlow.Battle:
                if (GameManager.Instance.eventMonster != null) {
                    CharacterData chaData = GameManager.Instance.eventMonster.GetBossChaDB();
                    if (chaData.isBoss) {
                        if (chaData.name == "OMEGA" || chaData.name == "Enyalius")
                            key += "Last";
                        else
                            key += "Boss";
                    }
                }
                break;
            case GameFlow.Arena:
                break;
            default:
                break;
        }

        // A stopped crossfade may have left the volume partly lowered, so the volume saved when it
        // started is put back.
        if (musicPlaying != null) {
            StopCoroutine(musicPlaying);
            music.volume = beforeVolume;
        }
        music.clip = ReturnAudioClip(key, false);
        music.Play();
    }

    public void PlayMusic(string key) {
        if (musicPlaying != null) {
            StopCoroutine(musicPlaying);
            music.volume = beforeVolume;
        }
        musicPlaying = StartCoroutine(IE_PlayMusic(key));
    }

    float beforeVolume;
    /// <summary>
    /// Each step is beforeVolume*2 per second, so fading out or in takes about half a second at any
    /// level; e.g. 0.8 changes by 1.6 per second. The fade-out is skipped when nothing is playing
    /// or the clip is unchanged. The final assignment removes overshoot from the last step.
    /// </summary>
    IEnumerator IE_PlayMusic(string key) {
        AudioClip newMusic = ReturnAudioClip(key, false);
        beforeVolume = music.volume;

        if (music.isPlaying && music.clip != newMusic) {
            while (music.volume > 0) {
                music.volume -= Time.deltaTime * (beforeVolume * 2);
                yield return null;
            }
        }

        music.clip = newMusic;
        music.Play();
        while (music.volume < beforeVolume) {
            music.volume += Time.deltaTime * (beforeVolume * 2);
            yield return null;
        }
        music.volume = beforeVolume;
        // Clearing the handle tells both PlayMusic overloads there is no fade left to stop.
        musicPlaying = null;
    }
    #endregion

    #region Volume
    public void SetVolumeSound(float volume) {
        for (int i = 0; i < sounds.Count; i++) {
            sounds[i].volume = volume;
        }
    }

    public void SetVolumeMusic(float volume) {
        music.volume = volume;
    }

    public void SetVolumeVoice(float volume) {
        for (int i = 0; i < voices.Count; i++) {
            voices[i].volume = volume;
        }
    }

    public void SetDefalutVolume() {
        SetVolumeSound(defaultVolumes[0]);
        SetVolumeMusic(defaultVolumes[1]);
        SetVolumeVoice(defaultVolumes[2]);
    }
    #endregion

    #region General
    /// <summary>
    /// Returns the first container whose key is equal, or null when none matches.
    /// </summary>
    AudioClip ReturnAudioClip(string key, bool isSound) {
        List<AudioClipContainer> key_Clips;
        if (isSound) key_Clips = soundClips; else key_Clips = musicClips;

        for (int i = 0; i < key_Clips.Count; i++) {
            if (key_Clips[i].key == key)
                return key_Clips[i].clip;
        }

        return null;
    }
    #endregion Common


    #region NGUI
    public void NGUI_PlaySound(AudioClip clip) {
        PlaySound(clip);
    }
    #endregion NGUI Call


    #region Voice
    /// <summary>
    /// Starts at 1 and wraps back to 1, so speech never uses voices[0], which is kept for dialog.
    /// </summary>
    int voiceIndex = 1; // Dynamic Voice

    /// <summary>
    /// The prefix up to and including the first underscore groups lines of one speaker. If a
    /// rotating source already holds a clip whose name contains it, the last such source is reused;
    /// otherwise the rotation continues. The index advances only when a clip was found.
    /// </summary>
    public void PlaySpeechVoice(string key) {
        string newKey = key.Substring(0, key.IndexOf("_") + 1);
        for (int i = 1; i < voices.Count; i++) {
            if (voices[i].clip != null && voices[i].clip.name.Contains(newKey)) {
                voiceIndex = i;
            }
        }

        AudioClip speech = voiceData.GetSpeech(key);
        if (speech != null) {
            voices[voiceIndex].clip = speech;
            voices[voiceIndex].Play();
            voiceIndex++;
            if (voiceIndex >= voices.Count) {  // voices 구성
                voiceIndex = 1;
            }
        }
    }

    public bool isFadingOut;
    /// <summary>
    /// isFadingOut blocks a second fade. Setting it false elsewhere ends the loop early, and the
    /// source is still stopped with its volume restored.
    /// </summary>
    public void FadeOutDialogVoice() {
        if (isFadingOut) return;

        StartCoroutine(IE_FadeOutDialogVoice());
    }

    IEnumerator IE_FadeOutDialogVoice() {
        isFadingOut = true;

        beforeVoiceVolume = voices[0].volume;
        while (voices[0].volume > 0 && isFadingOut) {
            voices[0].volume -= Time.deltaTime * (beforeVoiceVolume * 2);
            yield return null;
        }
        voices[0].Stop();
        voices[0].volume = beforeVoiceVolume;

        isFadingOut = false;
    }

    float beforeVoiceVolume;
    /// <summary>
    /// Prefers a clip registered for this dialog name and talk index. Without one, an emotion clip
    /// is chosen only for the first line or when speaker, emotion or position changed. Returns true
    /// only for a registered clip. When no clip results, every voice source is stopped, so an
    /// unchanged speaker line silences the previous voice.
    /// </summary>
    public bool PlayDialogVoice(DialogData log, int i) {
        AudioClip clip = voiceData.GetDialog(log.name + "_" + log.talk[i].index);   // 직접 부여된 음성
        bool isIndividualVoice = false;
        if (clip == null) { // 직접 부여된 음성이 없을 때
            if (i == 0 || log.talk[i].chaName != log.talk[i - 1].chaName ||
                log.talk[i].emotion != log.talk[i - 1].emotion || log.talk[i].chaPosition != log.talk[i - 1].chaPosition) {    // 이전과 대사 NPC, 감정, 위치 중 하나가 다를 때
                clip = voiceData.GetEmotion(log.talk[i].chaName, log.talk[i].emotion, log.talk[i].voice);   // 지목된 음성 할당
            }
        }
        else isIndividualVoice = true;

        if (clip == null) {
            StopPlayingAllVoices();

            return false;
        }

        voices[0].clip = clip;
        voices[0].Play();

        return isIndividualVoice;
    }

    public void PlayDialogVoice(string key) {
        AudioClip clip = voiceData.GetDialog(key);   // 직접 부여된 음성

        if (clip != null) {
            voices[0].clip = clip;
            voices[0].Play();
        }
    }

    /// <summary>
    /// The current voice keeps playing when voiceData returns no clip.
    /// </summary>
    public void PlayEmotionVoice(string chaName, Emotion emotion, int voiceIndex) {
        AudioClip clip = voiceData.GetEmotion(chaName, emotion, voiceIndex);   // 지목된 음성

        if (clip != null) {
            voices[0].clip = clip;
            voices[0].Play();
        }
    }

    public void StopPlayingAllVoices() {
        for (int i = 0; i < voices.Count; i++) {
            voices[i].Stop();
        }
    }
    #endregion
}
