/*
 * Plays the map screen's cues through the shared SoundManager. Every one-shot cue goes to the GUI
 * source. The holiday bells have their own source because they loop. StopXmasBells silences that
 * source alone.
 */
using UnityEngine;

public class SoundsMap : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;
    /// <summary>
    /// Kept apart from sourceGui, so stopping the bells leaves any GUI cue playing.
    /// </summary>
    [SerializeField] private AudioSource sourceXmasBells;

    [SerializeField] private AudioClip soundEnterTheMap;
    [SerializeField] private AudioClip soundStartMission;
    [SerializeField] private AudioClip soundUpgrade;
    [SerializeField] private AudioClip soundCraft;
    [SerializeField] private AudioClip soundGainRankOrUnit;
    [SerializeField] private AudioClip soundNewQuest;
    [SerializeField] private AudioClip soundChestFall;
    [SerializeField] private AudioClip soundWarning;
    [SerializeField] private AudioClip soundPVPStartButton;
    [SerializeField] private AudioClip soundPVPNextLeague;
    [SerializeField] private AudioClip soundXmasBells;

    private SoundManager Manager => SoundManager.Instance;

    public void EnterTheMap() { Manager.PlaySound(sourceGui, soundEnterTheMap); }
    public void StartMission() { Manager.PlaySound(sourceGui, soundStartMission); }
    public void Upgrade() { Manager.PlaySound(sourceGui, soundUpgrade); }
    public void Craft() { Manager.PlaySound(sourceGui, soundCraft); }
    public void GainRankOrUnit() { Manager.PlaySound(sourceGui, soundGainRankOrUnit); }
    public void NewQuest() { Manager.PlaySound(sourceGui, soundNewQuest); }
    public void PlayChestFall() { Manager.PlaySound(sourceGui, soundChestFall); }
    public void PlayWarning() { Manager.PlaySound(sourceGui, soundWarning); }
    public void PVPStartButton() { Manager.PlaySound(sourceGui, soundPVPStartButton); }
    public void PVPNextLeague() { Manager.PlaySound(sourceGui, soundPVPNextLeague); }
    /// <summary>
    /// The third argument requests looping, so the bells keep going until StopXmasBells stops their
    /// source.
    /// </summary>
    public void XmasBells() { Manager.PlaySound(sourceXmasBells, soundXmasBells, true); }
    public void StopXmasBells() { Manager.StopPlaying(sourceXmasBells); }
}
