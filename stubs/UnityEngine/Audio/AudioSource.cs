// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine): nothing is heard; a source plays its
// clip for the clip's length (or for ever when it loops), its time running with the engine's unscaled time and its pitch.
// A clip with no data is blank: length 0, so a blank clip that does not loop has ended as soon as it is played.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        int sampleCount;
        int channelCount;
        int sampleRate;
        float[] sampleData;

        // A blank clip (the engine's placeholder for art with no data).
        AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length, channels and frequency must be greater than 0.");
            var clip = new AudioClip { sampleCount = lengthSamples, channelCount = channels, sampleRate = frequency };
            clip.name = name;
            return clip;
        }

        public float length
        {
            get { return sampleRate > 0 ? (float)sampleCount / sampleRate : 0f; }
        }

        public int samples
        {
            get { return sampleCount; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return sampleRate; }
        }

        public AudioDataLoadState loadState
        {
            // Always Loaded in this stub; Unity reports the clip's real state, which can be
            // Unloaded or Loading.
            get { return AudioDataLoadState.Loaded; }
        }

        public bool preloadAudioData
        {
            get { return true; }
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            if (sampleData == null) return true;
            var start = offsetSamples * channelCount;
            Array.Copy(sampleData, Math.Min(start, sampleData.Length), data, 0, Math.Max(0, Math.Min(data.Length, sampleData.Length - start)));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (sampleData == null) sampleData = new float[sampleCount * channelCount];
            var start = offsetSamples * channelCount;
            Array.Copy(data, 0, sampleData, Math.Min(start, sampleData.Length), Math.Max(0, Math.Min(data.Length, sampleData.Length - start)));
            return true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> live = new List<AudioSource>();

        [SerializeField] AudioClip clipValue;
        [SerializeField] float volumeValue = 1f;
        [SerializeField] float pitchValue = 1f;
        [SerializeField] bool loopValue;
        [SerializeField] bool muteValue;
        [SerializeField] bool playOnAwakeValue = true;
        [SerializeField] AudioMixerGroup outputGroup;
        [SerializeField] int priorityValue = 128;
        [SerializeField] float spatialBlendValue;
        [SerializeField] bool ignorePause;

        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] float playTime;
        [NonSerialized] float delay;
        // Seconds left of each PlayOneShot sound.
        [NonSerialized] List<float> oneShots = new List<float>();

        static AudioSource()
        {
            EngineLoop.EngineUpdate += UpdateAll;
        }

        AudioSource()
        {
            live.Add(this);
        }

        static void UpdateAll()
        {
            live.RemoveAll(s => s == null);
            foreach (var s in live.ToArray())
            {
                if (!s.Active) continue;
                if (AudioListener.pause && !s.ignorePause) continue;
                s.Advance(Time.unscaledDeltaTime);
            }
        }

        void Advance(float dt)
        {
            if (playing && !paused)
            {
                if (delay > 0f)
                {
                    var wait = Math.Min(delay, dt);
                    delay -= wait;
                    dt -= wait;
                }
                // Math.Abs makes a negative pitch count forward here; in Unity a negative pitch
                // plays the clip backwards.
                playTime += dt * Math.Abs(pitchValue);
                var length = clipValue == null ? 0f : clipValue.length;
                if (loopValue && length > 0f) playTime %= length;
                else if (!loopValue && playTime >= length && delay <= 0f) Stop();
            }
            for (var i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= dt * Math.Abs(pitchValue);
                if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
            }
        }

        bool Active
        {
            get { return !isDestroyed && enabledFlag && go != null && !go.isPrefabAsset && go.activeInHierarchy; }
        }

        void OnEnable()
        {
            if (playOnAwakeValue && clipValue != null) Play();
        }

        void OnDisable()
        {
            Stop();
        }

        public AudioClip clip
        {
            get { return clipValue; }
            set { clipValue = value; }
        }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchValue; }
            set { pitchValue = value; }
        }

        public bool loop
        {
            get { return loopValue; }
            set { loopValue = value; }
        }

        public bool mute
        {
            get { return muteValue; }
            set { muteValue = value; }
        }

        public bool playOnAwake
        {
            get { return playOnAwakeValue; }
            set { playOnAwakeValue = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return outputGroup; }
            set { outputGroup = value; }
        }

        public int priority
        {
            get { return priorityValue; }
            set { priorityValue = value; }
        }

        public float spatialBlend
        {
            get { return spatialBlendValue; }
            set { spatialBlendValue = value; }
        }

        public bool ignoreListenerPause
        {
            get { return ignorePause; }
            set { ignorePause = value; }
        }

        // Playing: the clip has not reached its end (a looping clip never does), or a one-shot sound is still on.
        public bool isPlaying
        {
            get
            {
                if (oneShots.Count > 0 && !paused) return true;
                if (!playing || paused || clipValue == null) return false;
                return loopValue || delay > 0f || playTime < clipValue.length;
            }
        }

        public float time
        {
            get { return playTime; }
            set { playTime = Math.Max(0f, value); }
        }

        public void Play()
        {
            PlayAfter(0f);
        }

        public void Play(ulong delaySamples)
        {
            // The delay is counted at the clip's own frequency here, while Unity counts it at
            // 44100 Hz; for example, 44100 samples on a 22050 Hz clip wait 2 s here but 1 s in
            // Unity.
            PlayAfter(clipValue == null || clipValue.frequency == 0 ? 0f : (float)delaySamples / clipValue.frequency);
        }

        public void PlayDelayed(float delaySeconds)
        {
            PlayAfter(delaySeconds);
        }

        void PlayAfter(float delaySeconds)
        {
            if (!Active)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = clipValue != null;
            paused = false;
            playTime = 0f;
            delay = Math.Max(0f, delaySeconds);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored here; in Unity it scales the loudness of the one-shot sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!Active)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip.length > 0f) oneShots.Add(clip.length);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            playTime = 0f;
            delay = 0f;
            oneShots.Clear();
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }
    }
}
