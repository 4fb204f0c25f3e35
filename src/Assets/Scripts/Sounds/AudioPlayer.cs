/*
 * Keeps one looping AudioSource on a lazily created object that survives scene loads. Each track's
 * clip is loaded from an asset-bundle loader keyed by the track enum. Switching tracks stops
 * playback and unloads the previous bundle before the new one loads. The current track is recorded
 * even while music is off, so ApplyMusicSettings can start it later. At most one volume fade runs,
 * because playing, stopping and fading each kill the running fade first.
 */
using DG.Tweening;
using Sound;
using UnityEngine;

// Plays the music: one track at a time from the "music" bundles, with fades, pause and resume; silent while the music
// setting is off.
public class AudioPlayer : MonoBehaviour
{
    public enum MusicTrack
    {
        None,
        Menu,
        Battle,
        FinalWave,
        PVPStart,
        PVP
    }

    public class FadeSettings
    {
        public FadeSettings(float duration, float fromVolume, float toVolume)
        {
            Duration = duration;
            FromVolume = fromVolume;
            ToVolume = toVolume;
        }

        public float Duration { get; private set; }
        public float FromVolume { get; private set; }
        public float ToVolume { get; private set; }
    }

    private static AudioPlayer instance;

    public static AudioPlayer Instance
    {
        get
        {
            // Awake runs during AddComponent, so the source and the bundle loader exist before the
            // first caller gets the instance.
            if (instance == null)
            {
                var go = new GameObject("AudioPlayer");
                instance = go.AddComponent<AudioPlayer>();
                DontDestroyOnLoad(go);
            }

            return instance;
        }
    }

    private AssetBundleLoader<MusicTrack, AudioClip> musicBundles;
    private AudioSource source;
    private Tween fadeTween;
    private MusicTrack currentTrack = MusicTrack.None;

    private bool IsMusicOn { get { return Settings.Instance.LocalSave.IsMusicOn; } }

    public float MusicVolume
    {
        get { return source.volume; }
    }

    private void Awake()
    {
        musicBundles = new AssetBundleLoader<MusicTrack, AudioClip>("music");
        source = gameObject.AddComponent<AudioSource>();
        source.loop = true;
    }

    private void OnDestroy()
    {
        KillFade();
        musicBundles.UnloadAll();
    }

    public void PlayMusic(MusicTrack track, FadeSettings fade = null)
    {
        KillFade();

        // For the same track the bundle is kept, and the code below assigns the clip again and
        // calls Play, which restarts it from the beginning.
        if (track != currentTrack && currentTrack != MusicTrack.None)
        {
            source.Stop();
            musicBundles.UnloadBundle(currentTrack, true);
        }

        currentTrack = track;

        if (!IsMusicOn)
            return;

        source.clip = musicBundles.LoadBundle(track);
        // Without fade settings the volume is reset to full; with them it starts at FromVolume and
        // FadeMusic tweens it onward.
        source.volume = fade != null ? fade.FromVolume : 1f;
        source.Play();

        if (fade != null)
            FadeMusic(fade);
    }

    public void StopMusic()
    {
        KillFade();
        source.Stop();

        if (currentTrack != MusicTrack.None)
            musicBundles.UnloadBundle(currentTrack, true);

        currentTrack = MusicTrack.None;
    }

    public void PauseMusic()
    {
        source.Pause();
    }

    public void ResumeMusic()
    {
        if (IsMusicOn && source.clip != null)
            source.UnPause();
    }

    public void FadeMusic(FadeSettings fade)
    {
        KillFade();
        source.volume = fade.FromVolume;
        // SetUpdate(true) runs the fade on unscaled time, so it continues while the time scale is
        // zero. OnKill also fires when the tween completes and clears the field, so KillFade skips
        // finished tweens.
        fadeTween = source.DOVolume(fade.ToVolume, fade.Duration)
            .SetUpdate(true)
            .OnKill(() => fadeTween = null);
    }

    public void ApplyMusicSettings(MusicTrack track)
    {
        if (IsMusicOn)
        {
            // A paused source counts as not playing, so turning music on restarts the track from
            // its start.
            if (currentTrack != track || !source.isPlaying)
                PlayMusic(track);
        }
        else
        {
            // Turning music off stops the source but keeps the current track and its bundle
            // loaded.
            KillFade();
            source.Stop();
        }
    }

    private void KillFade()
    {
        if (fadeTween != null)
            fadeTween.Kill();
    }
}
