/*
 * Singleton wrapper that logs and forwards Crash to an Android native implementation created with
 * the instance, and does nothing if that implementation is null.
 */
using UnityEngine;

public class NativeCrash
{
    private static NativeCrash instance = new NativeCrash();
    private INativeCrash native;

    private NativeCrash()
    {
        native = new NativeCrashAndroid();
    }

    public static NativeCrash Instance
    {
        get { return instance; }
    }

    public void Crash()
    {
        Debug.Log("NativeCrash.Crash");
        if (native == null)
            return;
        native.Crash();
    }
}
