/*
 * Crashes the app on Android by calling the static crash method of a Java plugin class.
 */
using UnityEngine;

// The native crash plugin on Android.
public class NativeCrashAndroid : INativeCrash
{
    private const string AndroidPluginClass = "com.torralio.DeadAheadTactics.NativeCrash";

    public void Crash()
    {
        using (var plugin = new AndroidJavaClass(AndroidPluginClass))
        {
            plugin.CallStatic("crash");
        }
    }
}
