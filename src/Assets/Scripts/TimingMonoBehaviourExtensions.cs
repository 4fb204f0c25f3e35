using System.Collections.Generic;
using MEC;
using UnityEngine;

// Runs an MEC coroutine that ends with the behaviour's game object.
public static class TimingMonoBehaviourExtensions
{
    public static CoroutineHandle RunCoroutineOnGameObject(this MonoBehaviour behaviour, IEnumerator<float> coroutine, Segment segment = Segment.Update)
    {
        return Timing.RunCoroutine(coroutine.CancelWith(behaviour.gameObject), segment);
    }
}
