/*
 * Plays rain and thunder clips through two audio sources using the shared SoundManager, and
 * registers the rain source with a check that ties it to pause state and RainEffect.Active.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundsRain : MonoBehaviour
{
    [SerializeField] private AudioClip soundRain;
    [SerializeField] private List<AudioClip> soundsThunder;

    [SerializeField] private AudioSource sourceRain;
    [SerializeField] private AudioSource sourceThunder;

    private SoundManager Manager => SoundManager.Instance;

    /// <summary>
    /// Starts at -1 and is passed by ref, so each thunder pick can read and update it between
    /// calls.
    /// </summary>
    private int lastThunderSoundPlayed = -1;


    private void Awake()
    {
        // The check allows rain audio only while not paused and RainEffect.Active is true.
        Manager.AddBattleAudioChecker(sourceRain, (paused) => { return !paused && RainEffect.Active; });
    }

    public void PlayRain()
    {
        Manager.PlaySound(sourceRain, soundRain, true);
    }

    public void PlayThunder()
    {
        Manager.PlaySound(sourceThunder, Manager.GetRandomArrayElement(soundsThunder, ref lastThunderSoundPlayed), false);
    }
}
