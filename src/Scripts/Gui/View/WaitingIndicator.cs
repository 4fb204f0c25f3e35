/*
 * Toggles a waiting overlay: Show activates the fade image and the animator and plays a fixed
 * clip, and Hide deactivates both and stops playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitingIndicator : MonoBehaviour
{
	[SerializeField] private RawImage fadeFg;
	[SerializeField] private Animator animator;

	public void Show()
	{
		fadeFg.gameObject.SetActive(true);
		animator.gameObject.SetActive(true);
		animator.Play(ClipData.HashGreen);
	}

	public void Hide()
	{
		fadeFg.gameObject.SetActive(false);
		animator.gameObject.SetActive(false);
		animator.StopPlayback();
	}
}
