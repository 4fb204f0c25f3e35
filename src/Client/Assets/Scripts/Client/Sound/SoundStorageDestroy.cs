/*
 * Ties a loaded sound bundle's lifetime to a GameObject. Init must supply the bundle, the shared
 * lookup and the loader before destruction. On destroy, the component removes the bundle's lookup
 * entry and then asks the loader to unload it.
 */
using System.Collections.Generic;

using UnityEngine;

public class SoundStorageDestroy : MonoBehaviour
{
    private SoundManager.SoundBundle bundle;

    private Dictionary<SoundManager.SoundBundle, MonoBehaviour> bundleToInstance;

    private AssetBundleLoader<SoundManager.SoundBundle, GameObject> loader;

    public void Init(
        SoundManager.SoundBundle bundle, 
        Dictionary<SoundManager.SoundBundle, MonoBehaviour> bundleToInstance, 
        AssetBundleLoader<SoundManager.SoundBundle, GameObject> loader)
    {
        this.bundle = bundle;
        this.bundleToInstance = bundleToInstance;
        this.loader = loader;
    }

    void OnDestroy()
    {
        bundleToInstance.Remove(bundle);
        loader.UnloadBundle(bundle, false);
    }
}
