/*
 * Plays Zombiepedia page-flip sounds on its GUI source through SoundManager; isFast selects the
 * quicker flip clip.
 */
using UnityEngine;

public class SoundsZombiepedia : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;

    [SerializeField] private AudioClip soundPageFlip;
    [SerializeField] private AudioClip soundPageFlipFast;

    private SoundManager Manager => SoundManager.Instance;

    public void PlayZombiepediaPageFlip(bool isFast)
    {
        Manager.PlaySound(sourceGui, isFast ? soundPageFlipFast : soundPageFlip);
    }
}
