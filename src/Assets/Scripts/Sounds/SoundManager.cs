/*
 * Keeps one persistent sound service that loads sound bundles on demand, routes audio sources to
 * the Battle or Master mixer groups, and starts clips only while sound is enabled and not
 * suspended. Bundle prefabs are instantiated as children and cached both in typed fields and in
 * bundleToInstance, so repeated requests reuse them until they are unloaded. Battle audio is
 * controlled by the BattleVolume mixer parameter together with per-source checker callbacks.
 * ResetBattleSounds must run before any checker is added or battle audio is paused or resumed,
 * because it creates the checker dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Mixer values are in decibels: -80 is the Unity mixer floor (silence), 0 is unattenuated, and
    /// a fade lowers Battle to -24 over 5 seconds.
    /// </summary>
    private const float MixerMuteVolume = -80f;
    private const float MixerNormalVolume = 0f;
    private const string BattleVolumeParam = "BattleVolume";
    private const float BattleFadeVolume = -24f;
    private const float BattleSoundFadeTime = 5f;
        
    private AssetBundleLoader<SoundBundle, GameObject> SoundBundles { get; set; }

    public static SoundManager Instance { get; private set; }

    /// <summary>
    /// Read on every call, so changing the setting takes effect without notifying this class.
    /// </summary>
    private bool IsSoundOn { get { return Settings.Instance.LocalSave.IsSoundOn; } }

    public bool CommonGuiAdditPlaying
    {
        // Is false while the common bundle is not loaded.
        get { return instanceCommon != null && instanceCommon.SourceGuiAddit.isPlaying; }
    }

    public enum SoundBundle
    {
        None,
        SoundsBattle,
        SoundsBusUpgrade,
        SoundsCommon,
        SoundsMap,
        SoundsRoulette,
        SoundsZombiepedia,
        SoundsRain,
        SoundsSandstorm
    }

    private Dictionary<SoundBundle, MonoBehaviour> bundleToInstance = new Dictionary<SoundBundle, MonoBehaviour>();
    private SoundsBattle instanceBattle;
    private SoundsMap instanceMap;
    private SoundsCommon instanceCommon;
    private SoundsBusUpgrade instanceBusUpgrade;
    private SoundsRoulette instanceRoulette;
    private SoundsZombiepedia instanceZombiepedia;
    private SoundsRain instanceRain;
    private SoundsSandstorm instanceSandstorm;

    [SerializeField]
    private AudioMixer mainAudioMixer;
    private AudioMixerGroup masterSoundGroup;
    private AudioMixerGroup battleSoundGroup;
    private AudioSource musicAudioSource;
    private Sequence battleFadeTween;
    private float resumeBattleVolume;
    /// <summary>
    /// Stays null until ResetBattleSounds creates it.
    /// </summary>
    private Dictionary<AudioSource, BattleAudioCheckerDelegate> battleAudioCheckers;

    private List<int> possibleSounds = new List<int>();

    /// <summary>
    /// Nested suspend requests; sound may play only while this is zero.
    /// </summary>
    private int suspendSoundsCounter;

    private void Awake()
    {
        // A duplicate arriving with a later scene is destroyed, so the first instance stays the
        // singleton across scene loads.
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // An empty path matches every group; First throws if the Battle or Master group is missing
        // from the mixer.
        var groups = mainAudioMixer.FindMatchingGroups(string.Empty);
        battleSoundGroup = groups.First((x) => "Battle".Equals(x.name));
        masterSoundGroup = groups.First((x) => "Master".Equals(x.name));
        
        SoundBundles = new AssetBundleLoader<SoundBundle, GameObject>("sounds");
    }

    public void Init()
    {
        gameObject.SetActive(true);

        if (IsSoundOn)
        {
            Load(SoundBundle.SoundsCommon, ref instanceCommon);
        }
    }

    /// <summary>
    /// Only warns when sound cannot play and still loads; callers such as TryGetSoundManager check
    /// CanPlaySound themselves. The ref field serves as the cache, so a second call with a live
    /// instance returns it without touching the loader.
    /// </summary>
    private T Load<T>(SoundBundle bundle, ref T instance) where T : MonoBehaviour
    {
        if (!CanPlaySound())
        {
            Debug.LogWarning("Loading sound bundle but can't play sound now: " + bundle);
        }

        if (instance == null)
        {
            var component = SoundBundles.LoadBundle(bundle).GetComponent<T>();
            instance = Instantiate(component, transform, false);
            instance.gameObject.AddComponent<SoundStorageDestroy>().Init(bundle, bundleToInstance, SoundBundles);
            bundleToInstance.Add(bundle, instance);
        }

        return instance;
    }

    public void UnLoad(SoundBundle bundle)
    {
        MonoBehaviour instance;

        if (!bundleToInstance.TryGetValue(bundle, out instance))
        {
            return;
        }

        // Only destroys the instance; this method does not edit bundleToInstance itself.
        Destroy(instance.gameObject);
    }

    public void UnloadAll()
    {
        // Keys are copied into a list so the dictionary is not enumerated while unloading.
        var unloadBundles = bundleToInstance.Select((c) => c.Key).ToList();

        foreach (var bundle in unloadBundles)
        {
            UnLoad(bundle);
        }
    }

    public void StopPlaying(AudioSource source)
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
    }

    public void SetBattleMixerGroupToSource(AudioSource source)
    {
        source.outputAudioMixerGroup = battleSoundGroup;
    }

    public void SetMasterMixerGroupToSource(AudioSource source)
    {
        source.outputAudioMixerGroup = masterSoundGroup;
    }

    /// <summary>
    /// Puts battle audio back to full volume, stops any fade and discards all registered checkers,
    /// which makes a clean start for a new battle.
    /// </summary>
    public void ResetBattleSounds()
    {
        if (battleFadeTween != null)
        {
            battleFadeTween.Kill();
        }

        mainAudioMixer.SetFloat(BattleVolumeParam, MixerNormalVolume);
        resumeBattleVolume = MixerNormalVolume;
        battleAudioCheckers = new Dictionary<AudioSource, BattleAudioCheckerDelegate>();
    }

    /// <summary>
    /// Each source may have only one checker; a second registration throws instead of replacing it.
    /// </summary>
    public void AddBattleAudioChecker(AudioSource source, BattleAudioCheckerDelegate checker)
    {
        if (battleAudioCheckers.ContainsKey(source))
        {
            throw new Exception("Already have checker for audioSource");
        }

        battleAudioCheckers.Add(source, checker);
    }

    public void ResumeBattleSounds()
    {
        AudioPlayer.Instance.ResumeMusic();

        if (battleFadeTween != null)
        {
            battleFadeTween.Kill();
        }

        mainAudioMixer.SetFloat(BattleVolumeParam, resumeBattleVolume);
        UpdateBattleSources(false);
    }

    public void PauseBattleSounds()
    {
        AudioPlayer.Instance.PauseMusic();

        // If a fade is still running when pausing, resume returns to the faded -24 dB level
        // instead of jumping to 0.
        if (battleFadeTween != null)
        {
            battleFadeTween.Kill();
            resumeBattleVolume = BattleFadeVolume;
        }

        // Music is paused and the Battle group muted before each source is paused or resumed
        // according to its checker.
        mainAudioMixer.SetFloat(BattleVolumeParam, MixerMuteVolume);
        UpdateBattleSources(true);
    }

    private void UpdateBattleSources(bool pause)
    {
        //линк – ленивый, массив будет перечитывятся каждый раз, по дороге убираем все NULL-ы
        foreach (var key in battleAudioCheckers.Where(pair => pair.Key == null).Select(c => c.Key).ToArray())
        {
            battleAudioCheckers.Remove(key);
        }

        //Логика проигрывания абсолютно одинаковая, поэтому ее можно не прокидывать, просто решаем надо ли переподключить трек и все

        foreach (var pair in battleAudioCheckers)
        {
            var source = pair.Key;
            // The checker receives the pause flag and returns whether its source should play;
            // sources already in that state are left alone, and Pause/UnPause keep the playback
            // position.
            var shouldBePlaying = pair.Value(pause);

            if (shouldBePlaying == source.isPlaying)
            {
                continue;
            }

            if (!shouldBePlaying)
            {
                source.Pause();
            }
            else
            {
                source.UnPause();
            }
        }
    }

    private float GetBattleVolume()
    {
        float result;
        mainAudioMixer.GetFloat(BattleVolumeParam, out result);
        return result;
    }

    private void SetBattleVolume(float v)
    {
        mainAudioMixer.SetFloat(BattleVolumeParam, v);
    }

    public void FadeBattleSounds()
    {
        // Only one fade runs at a time; OnKill clears the field, so after the tween is killed a
        // new fade can start.
        if (battleFadeTween != null)
        {
            return;
        }

        battleFadeTween = DOTween.Sequence()
            .OnKill(() => battleFadeTween = null);

        // Tweens from the current mixer value to -24 dB over 5 seconds, reading and writing the
        // parameter through the two accessors.
        battleFadeTween.Append(DOTween.To(GetBattleVolume, SetBattleVolume, BattleFadeVolume, BattleSoundFadeTime));
    }

    private bool CanPlaySound()
    {
        return IsSoundOn && !(suspendSoundsCounter > 0);
    }

    public void PlaySound(AudioSource source, AudioClip clip, bool loop = false)
    {
        if (!CanPlaySound())
        {
            return;
        }

        // The clip still plays without a group; the warning only reports that it bypasses the
        // Battle and Master routing.
        if (source.outputAudioMixerGroup == null || string.IsNullOrEmpty(source.outputAudioMixerGroup.name))
        {
            Debug.LogWarning("Source haven't outputAudioMixerGroup! Source name: " + source.name);
        }

        source.clip = clip;
        // Volume is reset to 1 on each play, overwriting any earlier per-source volume.
        source.volume = 1f;
        source.loop = loop;
        source.Play();
    }

    /// <summary>
    /// Returns null when sound is off or suspended, or when T is not one of the eight bundle types;
    /// otherwise loads that bundle on first use and returns the cached instance afterwards.
    /// </summary>
    public T TryGetSoundManager<T>() where T : MonoBehaviour
    {
        if (!CanPlaySound())
        {
            return null;
        }

        if (typeof(T) == typeof(SoundsBattle))
        {
            return Load(SoundBundle.SoundsBattle, ref instanceBattle) as T;
        }

        if (typeof(T) == typeof(SoundsMap))
        {
            return Load(SoundBundle.SoundsMap, ref instanceMap) as T;
        }

        if (typeof(T) == typeof(SoundsCommon))
        {
            return Load(SoundBundle.SoundsCommon, ref instanceCommon) as T;
        }

        if (typeof(T) == typeof(SoundsBusUpgrade))
        {
            return Load(SoundBundle.SoundsBusUpgrade, ref instanceBusUpgrade) as T;
        }

        if (typeof(T) == typeof(SoundsRoulette))
        {
            return Load(SoundBundle.SoundsRoulette, ref instanceRoulette) as T;
        }

        if (typeof(T) == typeof(SoundsZombiepedia))
        {
            return Load(SoundBundle.SoundsZombiepedia, ref instanceZombiepedia) as T;
        }

        if (typeof(T) == typeof(SoundsRain))
        {
            return Load(SoundBundle.SoundsRain, ref instanceRain) as T;
        }

        if (typeof(T) == typeof(SoundsSandstorm))
        {
            return Load(SoundBundle.SoundsSandstorm, ref instanceSandstorm) as T;
        }

        return null;
    }

    /// <summary>
    /// Lets callers write sound code that is silently skipped whenever the bundle cannot be
    /// provided.
    /// </summary>
    public void TryPlayOn<T>(Action<T> playAction) where T : MonoBehaviour
    {
        var instance = TryGetSoundManager<T>();

        if (instance != null)
        {
            playAction(instance);
        }
    }

    public void IncreaseSuspendSoundsCounter()
    {
        suspendSoundsCounter += 1;
    }

    public void DecreaseSuspendSoundsCounter()
    {
        // Throws rather than going negative, so each decrease must follow a matching increase.
        if (suspendSoundsCounter == 0)
        {
            throw new InvalidOperationException("SoundManager, suspendSoundsCounter is 0");
        }

        suspendSoundsCounter -= 1;
    }

    /// <summary>
    /// Avoids repeating the last clip: with 3 clips and last index 1 the candidates are 0 and 2.
    /// With one clip the filtered list is empty and is refilled, so index 0 repeats.
    /// </summary>
    public AudioClip GetRandomArrayElement(List<AudioClip> soundList, ref int lastPlayedSoundIndex)
    {
        int lastSound = lastPlayedSoundIndex;
        possibleSounds.Clear();
        possibleSounds.AddRange(Enumerable.Range(0, soundList.Count).Where(x => x != lastSound));

        if (possibleSounds.Count == 0)
        {
            possibleSounds.AddRange(Enumerable.Range(0, soundList.Count));
        }

        lastPlayedSoundIndex = possibleSounds[UnityEngine.Random.Range(0, possibleSounds.Count)];
        return soundList[lastPlayedSoundIndex];
    }

    public void PlayOnFreeAudioSource(List<AudioSource> audioSources, AudioClip audioClip, bool forcePlaying = false)
    {
        // Takes the first idle source; if every source is busy and forcePlaying is set, the clip
        // on the first source is replaced.
        AudioSource freeAudioSource = audioSources.FirstOrDefault((x) => !x.isPlaying);

        if (freeAudioSource != null)
        {
            PlaySound(freeAudioSource, audioClip);
        }
        else if (forcePlaying)
        {
            PlaySound(audioSources[0], audioClip);
        }
    }

    /// <summary>
    /// Lazily creates one child music source routed to Master and reuses it, so each call replaces
    /// the current track. It does not check CanPlaySound.
    /// </summary>
    public AudioSource PlayWWWMusic(AudioClip musicClip, bool loop, float volume = 1)
    {
        if (musicAudioSource == null)
        {
            var newObj = new GameObject("musicAudioSource");
            newObj.transform.SetParent(transform, false);
            musicAudioSource = newObj.AddComponent<AudioSource>();
            SetMasterMixerGroupToSource(musicAudioSource);
        }

        musicAudioSource.clip = musicClip;
        musicAudioSource.volume = volume;
        musicAudioSource.loop = loop;
        musicAudioSource.Play();
        return musicAudioSource;
    }

    /// <summary>
    /// isGamePaused is the flag passed to UpdateBattleSources; the result says whether the source
    /// should be playing.
    /// </summary>
    public delegate bool BattleAudioCheckerDelegate(bool isGamePaused);
}
