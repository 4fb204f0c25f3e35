/*
 * Plays bus-upgrade cues on one GUI source through the shared SoundManager. A flag picks the mount
 * or unmount clip, and spraying has its own clip.
 */
using UnityEngine;

public class SoundsBusUpgrade : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;

    [SerializeField] private AudioClip soundPartMount;
    [SerializeField] private AudioClip soundPartUnmount;
    [SerializeField] private AudioClip soundSpray;

    private SoundManager Manager => SoundManager.Instance;

    public void PlayBusPartMount(bool isMounted)
    {
        Manager.PlaySound(sourceGui, isMounted ? soundPartMount : soundPartUnmount);
    }

    public void PlayBusSpray() { Manager.PlaySound(sourceGui, soundSpray); }
}
