/*
 * Boots the game. It keeps itself alive across scene loads and subscribes to the splash unload
 * request. Unless assets load directly, it loads the splash asset bundle and the splash scene
 * bundle, then opens the Splash scene. When the splash controller raises the request, it destroys
 * its own object and unloads both bundles.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Plugins;

public class StarterSceneController : MonoBehaviour
{
    private static StarterSceneController instance = null;

	string pathPrefix;
    AssetBundle splashAssetsBundle;
    AssetBundle splashSceneBundle;
	
    void Awake()
    {
        IOSLogger.Log("StarterSceneController.Awake");

        instance = this;
		
        // Without this the controller would be destroyed by the single-mode Splash load and could
        // not later unload the bundles it holds.
        DontDestroyOnLoad(this.gameObject);

        SplashSceneController.UnloadSplashBundlesRequested += this.UnloadSplashBundles;

		if (!AssetBundleUtils.DirectAssetsLoading)
		{
            this.splashAssetsBundle = AssetBundleUtils.LoadBundle("bundles/splash", this.GetType().Name);
            this.splashSceneBundle = AssetBundleUtils.LoadBundle("scenes/splash", this.GetType().Name);
        }

		// With bundles in use, the splash scene bundle is already loaded at this point, so the
		// scene can be found by name.
		SceneManager.LoadScene("Splash", LoadSceneMode.Single);
    }

	void UnloadSplashBundles()
    {
        IOSLogger.Log("StarterSceneController.Unload");

        if (instance == null)
            throw new System.InvalidOperationException("StarterSceneController.Unload");

        Destroy(this.gameObject);

        if (!AssetBundleUtils.DirectAssetsLoading)
        {
            // Unload(true) also destroys every object loaded from these bundles.
            this.splashSceneBundle.Unload(true);
            this.splashAssetsBundle.Unload(true);
        }

        instance = null;
    }
}
