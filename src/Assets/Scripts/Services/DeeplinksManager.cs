/*
 * Decides whether the other game can be launched and launches it, or opens its download address
 * instead. CanOpenDeadahead is false off Android or when no deeplink value is set. Otherwise it
 * asks the Java plugin class whether that package is installed. OpenDeadahead reads the property
 * again on every call, so each check goes back to the plugin.
 */
using UnityEngine;

// Opens the other game, Dead Ahead, when it is installed: on Android through the app's plugin, by its package.
public class DeeplinksManager
{
    private const string AndroidPluginClass = "com.torralio.DeadAheadTactics.Deeplinks";

    private static readonly DeeplinksManager instance = new DeeplinksManager();

    public static DeeplinksManager Instance
    {
        get { return instance; }
    }

    public bool CanOpenDeadahead
    {
        get
        {
            if (!Utils.Platform.IsAndroid || !PlatformConstants.HaveValue(PlatformConstants.Keys.DeeplinkDA))
                return false;

            // AndroidJavaClass holds a Java reference, and the using block disposes of it after
            // the single static call.
            using (var plugin = new AndroidJavaClass(AndroidPluginClass))
            {
                return plugin.CallStatic<bool>("isAppInstalled", PlatformConstants.DeeplinkDA);
            }
        }
    }

    public void OpenDeadahead()
    {
        if (!CanOpenDeadahead)
        {
            Application.OpenURL(PlatformConstants.DownloadDA);
            return;
        }

        using (var plugin = new AndroidJavaClass(AndroidPluginClass))
        {
            plugin.CallStatic("openApp", PlatformConstants.DeeplinkDA);
        }
    }
}
