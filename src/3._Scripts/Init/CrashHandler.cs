using System;
using UnityEngine;
using Plugins;

// Tells whether the previous run ended in a crash: a run marks itself as running and clears the mark when it
// pauses or quits, so a mark found at the next start means the run before was cut short.
public class CrashHandler : MonoBehaviour
{
	private const string RunningKey = "CrashHandler.Running";

	private static CrashHandler instance;

	public static CrashHandler Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("CrashHandler");
				instance = go.AddComponent<CrashHandler>();
				DontDestroyOnLoad(go);
			}

			return instance;
		}
	}

	public bool PreviousRunCrashed { get; private set; }

	public void OnSplashSceneLoaded(Action onSuccess)
	{
		PreviousRunCrashed = PlayerPrefs.GetInt(RunningKey, 0) == 1;
		IOSLogger.Log("CrashHandler.OnSplashSceneLoaded, previous run crashed: " + PreviousRunCrashed);

		MarkRunning(true);
		onSuccess();
	}

	void MarkRunning(bool running)
	{
		PlayerPrefs.SetInt(RunningKey, running ? 1 : 0);
		PlayerPrefs.Save();
	}

	void OnApplicationPause(bool paused)
	{
		MarkRunning(!paused);
	}

	void OnApplicationQuit()
	{
		MarkRunning(false);
	}
}
