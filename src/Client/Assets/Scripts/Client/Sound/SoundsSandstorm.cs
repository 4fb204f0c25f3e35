/*
 * Plays the looping sandstorm sound through SoundManager. Its source is registered with a battle
 * audio check that allows it only while the game is not paused and the sand effect is active.
 */
using UnityEngine;

public class SoundsSandstorm : MonoBehaviour
{
    [SerializeField]
    AudioClip soundSandstorm;

    [SerializeField]
    AudioSource sourceSandstorm;

    private SoundManager Manager { get { return SoundManager.Instance; } }

    void Awake()
    {
        Manager.AddBattleAudioChecker(sourceSandstorm, paused => !paused && SandEffect.Active);
    }

    public void PlayStorm()
    {
        Manager.PlaySound(sourceSandstorm, soundSandstorm, true);
    }
}
