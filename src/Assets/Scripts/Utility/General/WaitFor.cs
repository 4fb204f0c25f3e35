using System.Collections;

using UnityEngine;

/// <summary>
/// Helpers for a whole lot of convenient yield instructions.
/// Stops you repeatedly creating expensive WaitForEndOfFrame instructions etc.
/// </summary>
public static class WaitFor {
    /// <summary>
    /// Example usage:
    ///     yield return WaitFor.Ever();
    /// 
    /// This should really only be used for coroutines that should be killed by some other means.
    /// Because, sometimes, you don't mind if something goes on forever.
    /// But some kind of hard to find bug could end up wasting memory.
    /// </summary>
    public static IEnumerator Ever() {
        while (true) yield return null;
    }

    /// <summary>
    /// These instances are shared, so yielding them allocates nothing. Second always waits one
    /// second of scaled time.
    /// </summary>
    public static readonly YieldInstruction
        FixedUpdate = new WaitForFixedUpdate(),
        Second = new WaitForSeconds(1f);
}
