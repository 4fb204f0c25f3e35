/*
 * Loads an AssetBundle by name from StreamingAssets/AssetBundles, either synchronously or through
 * a coroutine on a given MonoBehaviour, and logs when loading starts and how long it took. Both
 * paths go through one wrapper that stops the timer, throws if the bundle is null, logs, and then
 * calls the caller's callback.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Plugins;
using UnityEngine;
 
public static class AssetBundleUtils
{
    public static bool DirectAssetsLoading
    {
        get { return false; }
    }
 
    public static AssetBundle LoadBundle(string bundleName, string logPrefix)
    {
        AssetBundle bundle = null;
        // Passing no coroutine parent makes the load synchronous, so the lambda has already set
        // bundle before it is returned.
        LoadBundle(bundleName, logPrefix, null, b => bundle = b);
 
        return bundle;
    }
 
    public static void LoadBundleAsync(string bundleName, string logPrefix, MonoBehaviour asyncCoroutineParent, Action<AssetBundle> onComplete)
    {
        LoadBundle(bundleName, logPrefix, asyncCoroutineParent, onComplete);
    }

    private static void LoadBundle(string bundleName, string logPrefix, MonoBehaviour asyncCoroutineParent, Action<AssetBundle> onComplete)
    {
        var bundlesPath = Application.streamingAssetsPath + "/AssetBundles/";
 
        var path = bundlesPath + bundleName;
 
        IOSLogger.Log(logPrefix + ".LoadBundle " + bundleName);
        var sw = Stopwatch.StartNew();
 
        Action<AssetBundle> onCompleteWrapped = bundle =>
        {
            sw.Stop();
            // Make sure bundle is found
            if (bundle == null)
            {
                // On the async path this throw happens inside the coroutine after loading ends,
                // not in the caller of LoadBundleAsync.
                throw new Exception("AssetBundle not found at path '" + path + "'");
            }
 
            // The elapsed time prints as whole seconds and three-digit milliseconds, so 1.5 s
            // prints as "1.500".
            IOSLogger.Log(string.Format(logPrefix + ".LoadBundle {0} done in {1}.{2}",
                                    bundleName, (int)sw.Elapsed.TotalSeconds, sw.Elapsed.Milliseconds.ToString("D3")));
 
            onComplete(bundle);
        };
 
        // Check asynchronous options
        if (asyncCoroutineParent != null)
        {
            // Start coroutine
            asyncCoroutineParent.StartCoroutine(CoLoadBundle(path, onCompleteWrapped));
        }
        else
        {
            // Load synchronously
            var bundle = AssetBundle.LoadFromFile(path);
            sw.Stop();
            onCompleteWrapped(bundle);
        }
    }
 
    private static IEnumerator CoLoadBundle(string path, Action<AssetBundle> onComplete)
    {
        var request = AssetBundle.LoadFromFileAsync(path);
 
        yield return request;
 
        onComplete(request.assetBundle);
    }
}
