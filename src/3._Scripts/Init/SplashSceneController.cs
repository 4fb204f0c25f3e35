/*
 * Waits for the crash handler to report the splash scene as loaded, then loads the common bundle
 * (or skips it when assets load directly), raises the request to unload the splash bundles, drops
 * its subscribers and switches to the Map scene.
 */
using System;
using UnityEngine;
using Plugins;

public class SplashSceneController : MonoBehaviour
{
	public static event Action UnloadSplashBundlesRequested;

	[SerializeField] Camera mainCamera;

	void Awake()
	{
		IOSLogger.Log("SplashSceneController.Awake");

		CrashHandler.Instance.OnSplashSceneLoaded(this.OnCrashHandlerSuccess);
	}
	
	void OnCrashHandlerSuccess()
	{
		var fontsController = new FontsController();

		if (!AssetBundleUtils.DirectAssetsLoading)
		{
			AssetBundleUtils.LoadBundleAsync("bundles/common", GetType().Name, this, this.OnBundleLoaded);
		}
		else
		{
			this.OnBundleLoaded(null);
		}
	}
	
	void OnBundleLoaded(AssetBundle bundle)
	{
		IOSLogger.Log("SplashSceneController.OnBundleLoaded");

		UnloadSplashBundlesRequested();
		// Clearing the event removes every subscriber, including the starter controller's unload
		// handler.
		UnloadSplashBundlesRequested = null;
		
		SceneSwitcher.Instance.LoadScene("Map");
	}
}
