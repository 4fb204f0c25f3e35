/*
 * Plays common interface sounds through the shared SoundManager on two GUI sources. Reward
 * counting uses the additional source, which is exposed to callers, while the other cues share the
 * main one.
 */
using UnityEngine;

public class SoundsCommon : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;
    [SerializeField] private AudioSource sourceGuiAddit;

    [SerializeField] private AudioClip soundMenuShow;
    [SerializeField] private AudioClip soundBusDoorsOpen;
    [SerializeField] private AudioClip soundBusDoorsClose;
    [SerializeField] private AudioClip soundRewardMenuCounting;
    [SerializeField] private AudioClip soundRewardExplosion;
    [SerializeField] private AudioClip soundButtonClick;

    private SoundManager Manager => SoundManager.Instance;

    /// <summary>
    /// Exposed so other code can reach the source the counting sound plays on.
    /// </summary>
    public AudioSource SourceGuiAddit => sourceGuiAddit;

    public void MenuShow() { Manager.PlaySound(sourceGui, soundMenuShow); }
    public void PlayRewardMenuCounting() { Manager.PlaySound(sourceGuiAddit, soundRewardMenuCounting); }
    public void RewardExplosion() { Manager.PlaySound(sourceGui, soundRewardExplosion); }
    public void ButtonClick() { Manager.PlaySound(sourceGui, soundButtonClick); }

    public void PlayBusDoors(AudioSource source, bool isOpening = false)
    {
        // Plays on the caller's source. isOpening defaults to false, so a call without it plays
        // the closing clip.
        Manager.PlaySound(source, isOpening ? soundBusDoorsOpen : soundBusDoorsClose);
    }
}
