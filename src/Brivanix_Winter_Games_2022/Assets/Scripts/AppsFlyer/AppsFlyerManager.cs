using Newtonsoft.Json.Linq;
using UnityEngine;

// The game's side of the AppsFlyer plugin: the install's attribution (conversion data) as the plugin reports it through
// AppsFlyerTrackerCallbacks.
public class AppsFlyerManager
{
	private static readonly AppsFlyerManager instance = new AppsFlyerManager();

	public static AppsFlyerManager Instance
	{
		get { return instance; }
	}

	public JObject ConversionData { get; private set; }

	public void OnConversionDataReceived(string conversionData)
	{
		ConversionData = JObject.Parse(conversionData);
		Debug.Log("AppsFlyerManager, install attribution: " + ConversionData["af_status"] + " " + ConversionData["media_source"]);
	}
}
