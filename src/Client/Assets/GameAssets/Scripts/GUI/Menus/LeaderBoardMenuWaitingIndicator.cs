/*
 * Plays the hashed "Green" animator state each time the indicator is enabled, and stops playback
 * when it is disabled.
 */
using UnityEngine;

internal class LeaderBoardMenuWaitingIndicator : MonoBehaviour
{
	[SerializeField]
	private Animator animator;

	private int animGreen;

	private void Awake()
	{
		animGreen = Animator.StringToHash("Green");
	}

	private void OnEnable()
	{
		animator.Play(animGreen);
	}

	private void OnDisable()
	{
		animator.StopPlayback();
	}
}
