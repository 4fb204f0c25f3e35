/*
 * Runs an action once after a delay, using a coroutine started on the given behaviour.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Collection of MonoBehaviour extensions.
/// </summary>
public static class MonoBehaviourExtensions
{
    public static void CallAfter(this MonoBehaviour beh, float delay, Action action)
    {
        // The coroutine is tied to beh, so deactivating or destroying its GameObject cancels the
        // action.
        beh.StartCoroutine(Co(delay, action));
    }

    private static IEnumerator Co(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
}
