/*
 * Plays one clip from a configured list through one of the AudioSource components on the same
 * GameObject, drawing clips from a shuffle bag so that each clip plays once per round. Init must
 * run first: it gathers the sources, stores the callback that starts playback, and fills the bag.
 * PlaySound picks a free source, or applies the overflow rule when all are busy. It then draws a
 * clip unless one is passed in, may randomize pitch, and hands the source and clip to the
 * callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

public class SoundList : MonoBehaviour
{
	enum OverflowBehaviour
	{
		IgnoreRequest = 0,
		UseRandom     = 1,
		UseWithMaxTime     = 2,
	}

    [SerializeField]
	private List<AudioClip>     clips;
	[SerializeField]
	private OverflowBehaviour   overflowBehaviour;
	[SerializeField]
	private bool                randomPitch;
	[SerializeField]
	private float               minPitch;
	[SerializeField]
	private float               maxPitch;

    private List<AudioSource>   sources;

    Action<AudioSource, AudioClip, bool> playCallback;

    /// <summary>
    /// Shuffle bag holding the clips not yet drawn in the current round; a drawn clip stays out
    /// until the bag is refilled.
    /// </summary>
    List<AudioClip> availableClips;
    AudioClip lastPlayedClip;
    AudioClip availableClipToRestore;  // Last played clip, which we did not return to available after empty list

    bool ShowDebugTextInBattle => !Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn && GameController.Instance != null;


    /// <summary>
    /// Playsound Method must be asigned in Start() or Awake()
    /// </summary>
    public void Init(Action<AudioSource, AudioClip, bool> playSoundCallback)
    {
		// Throwing here makes a GameObject with no clips or no AudioSource components fail at Init
		// rather than at the first PlaySound.
		if (clips == null || clips.Count < 1)
			throw new Exception("Haven't audio clips. GameObject: " + gameObject.name);

		sources = new List<AudioSource>();
		GetComponents<AudioSource>(sources);
		if (sources == null || sources.Count < 1)
			throw new Exception("Haven't audio sources. GameObject: " + gameObject.name);

        playCallback = playSoundCallback;

        availableClips = new List<AudioClip>();
        ResetAvailable();
    }

    /// <summary>
    /// Refills the bag with every clip, holding out the previous clip when there is more than one,
    /// so a new round cannot start with the clip that ended the last one; with a single clip
    /// nothing is held out.
    /// </summary>
    void ResetAvailable()
    {
        availableClips.AddRange(clips);
        if (lastPlayedClip != null && availableClips.Count > 1)
        {
            availableClipToRestore = lastPlayedClip;
            availableClips.Remove(availableClipToRestore);
        }
    }

    public void PlaySound(AudioClip overrideClip = null)
	{
		AudioSource source = sources.FirstOrDefault((s) => !s.isPlaying);

		if(source == null)
		{
			switch(overflowBehaviour)
			{
				case OverflowBehaviour.IgnoreRequest:
                    return;

                case OverflowBehaviour.UseRandom:
					source = sources[UnityEngine.Random.Range(0, sources.Count)];
                    break;

                case OverflowBehaviour.UseWithMaxTime:
                    // Takes the busy source furthest into its current clip, the one with the
                    // largest time.
                    source = sources.OrderByDescending(c => c.time).First();
					break;

				default:
                    throw new NotImplementedException("OverflowBehaviour not implemented: " + overflowBehaviour);
			}
		}

        // A passed-in clip bypasses the bag entirely but still becomes lastPlayedClip, which the
        // next refill holds out.
        AudioClip clip = overrideClip;
        bool resetWithoutLast = false;
        if (clip == null)
        {
            // Example with clips A, B, C: after all three play, the bag is empty; the reset adds
            // them and holds C, so this draw picks A or B, then C is put back for later draws.
            if (availableClips.Count < 1)
            {
                ResetAvailable();
                resetWithoutLast = true;
            }

            int cAvailableIndex = Random.Range(0, availableClips.Count);
            clip = availableClips[cAvailableIndex];
            availableClips.RemoveAt(cAvailableIndex);

            if (resetWithoutLast && availableClipToRestore != null)
            {
                availableClips.Add(availableClipToRestore);
                availableClipToRestore = null;
            }
        }

        if (randomPitch)
			source.pitch = UnityEngine.Random.Range(minPitch, maxPitch);

		lastPlayedClip = clip;
        // Builds one symbol per configured clip: P for the clip just chosen, + for clips still in
        // the bag, and - for clips already used this round.
        if (ShowDebugTextInBattle)
        {
            string log = string.Empty;
            for (int clipIndex = 0; clipIndex < clips.Count; clipIndex++)
            {
                if (clip == clips[clipIndex])
                    log += "P ";
                else if (availableClips.Contains(clips[clipIndex]))
                    log += "+ ";
                else
                    log += "- ";
            }

            DebugTextInBattle(source, log);
        }

        playCallback(source, clip, false);
    }

    private void DebugTextInBattle(AudioSource source, string msg)
    {
        if (!ShowDebugTextInBattle) return;

        FxDamageText dmg = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        Vector3 sourcePos = source.transform.position;
        dmg.transform.position = new Vector3(sourcePos.x - 50, sourcePos.y, sourcePos.z - 0.02f);
        dmg.Init(msg, true);
    }
}
