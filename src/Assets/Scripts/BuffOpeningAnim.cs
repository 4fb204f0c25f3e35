/*
 * Starts or stops an Animator on demand, leaving it frozen on the first frame of the HashMain
 * state when stopped.
 */
using UnityEngine;

public class BuffOpeningAnim : MonoBehaviour
{
#pragma warning disable 0649
	[SerializeField] private Animator guyAnimator;
#pragma warning restore 0649
	private bool isPlaying = true;

	public bool IsPlaying {
		get {
			return isPlaying;
		}
		set {
			SetPlaying(value);
		}
	}

	private void SetPlaying(bool value)
	{
		// Setting the current value again does nothing, so it never restarts a clip already
		// playing.
		if (isPlaying == value)
			return;

		isPlaying = value;
		if (value) {
			guyAnimator.enabled = true;
			guyAnimator.Play(ClipData.HashMain, 0, 0);
		} else {
			guyAnimator.Play(ClipData.HashMain, 0, 0);
			// Update(0) applies the frame-zero pose before disabling, so the pose is visible while
			// stopped.
			guyAnimator.Update(0);
			guyAnimator.enabled = false;
		}
	}
}
