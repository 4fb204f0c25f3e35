using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
	// Keep only one object in the game
	private static bool isInited = false;

	/// <summary>
	/// The first instance survives scene loads. Later copies destroy themselves, so each callback
	/// is handled once.
	/// </summary>
	void Awake ()
	{
		if (isInited)
		{
			Destroy (this.gameObject);
			return;
		}
		isInited = true;

		//Keeps the object open. Useful for when changing scenes.
		DontDestroyOnLoad (this.gameObject);
	}

	// Mark: AppsFlyerTracker callbacks
	
	public void didReceiveConversionData (string conversionData)
	{
		print ("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionData);
		AppsFlyerManager.Instance.OnConversionDataReceived (conversionData);
	}
}
