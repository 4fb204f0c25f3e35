/*
 * Plays roulette cues through the shared SoundManager. The roll sound has its own source, and the
 * start, lever, light and win cues share the GUI source.
 */
using UnityEngine;

public class SoundsRoulette : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;
    [SerializeField] private AudioSource sourceRoll;

    [SerializeField] private AudioClip soundRouletteStart;
    [SerializeField] private AudioClip soundRouletteRoll;
    [SerializeField] private AudioClip soundRouletteLeverClick;
    [SerializeField] private AudioClip soundRouletteLight;
    [SerializeField] private AudioClip soundRouletteWin;

    private SoundManager Manager => SoundManager.Instance;

    public void PlayRouletteStart() { Manager.PlaySound(sourceGui, soundRouletteStart); }
    /// <summary>
    /// Played on the roll source without the loop flag, so each call plays the clip once.
    /// </summary>
    public void PlayRouletteRoll() { Manager.PlaySound(sourceRoll, soundRouletteRoll); }
    public void PlayRouletteLeverClick() { Manager.PlaySound(sourceGui, soundRouletteLeverClick); }
    public void PlayRouletteLight() { Manager.PlaySound(sourceGui, soundRouletteLight); }
    public void PlayRouletteWin() { Manager.PlaySound(sourceGui, soundRouletteWin); }
}
