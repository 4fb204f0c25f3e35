/*
 * Shows a busy indicator while the weekly event manager reports waiting. While enabled it listens
 * for StartWaitingIndicator, which turns on the fade overlay and plays the green animation, and
 * for StopWaitingIndicator, which hides the overlay and returns the animator to idle.
 */
using UnityEngine;
using UnityEngine.UI;

class WeeklyEventWaitingIndicatorController : MonoBehaviour
{
    [SerializeField] Animator animator;
    [SerializeField] RawImage fadeFg;

    private void OnEnable()
    {
        WeeklyEventManager.Instance.StartWaitingIndicator += Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator += Instance_StopWaitingIndicator;
    }

    private void Instance_StopWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(false);
        animator.Play(ClipData.HashIdle);
    }

    private void Instance_StartWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(true);
        animator.Play(ClipData.HashGreen);
    }

    private void OnDisable()
    {
        WeeklyEventManager.Instance.StartWaitingIndicator -= Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator -= Instance_StopWaitingIndicator;
    }
}
