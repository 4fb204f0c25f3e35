using System.Collections.Generic;
using UnityEngine;

public class PlatformConstants {
	public enum Keys {
		None,
		WriteReviewAddress,
		DownloadDAZW,
		DownloadDA,
		DeeplinkDA,
		SourceAppDA,
		PrivacyPolicy
	}

	private static bool inited;
	private static Dictionary<Keys, object> data = new Dictionary<Keys, object>();

	public static string WriteReviewAddress {
		get {
			return GetValue(Keys.WriteReviewAddress).ToString();
		}
	}

	public static string DownloadDAZW {
		get {
			return GetValue(Keys.DownloadDAZW).ToString();
		}
	}

	public static string DownloadDA
	{
		get
		{
			return GetValue(Keys.DownloadDA).ToString();
		}
	}

	public static string DeeplinkDA
	{
		get
		{
			return GetValue(Keys.DeeplinkDA).ToString();
		}
	}

	public static string SourceAppDA
	{
		get
		{
			return GetValue(Keys.SourceAppDA).ToString();
		}
	}

	public static string PrivacyPolicy
	{
		get
		{
			return GetValue(Keys.PrivacyPolicy).ToString();
		}
	}

	public static bool HaveValue(Keys key) {
		if (!inited) {
			Init();
		}
		return data.ContainsKey(key);
	}

	private static void Init() {
		InitCommon();
		switch (Application.platform) {
			case RuntimePlatform.Android:
			InitAndroid();
			break;
#if !NOT_WSTORE_DA
		case RuntimePlatform.WSAPlayerARM:
		case RuntimePlatform.WSAPlayerX64:
		case RuntimePlatform.WSAPlayerX86:
		InitWSA();
			break;
#endif
			case RuntimePlatform.WindowsEditor:
			InitEditor();
			break;
			case RuntimePlatform.IPhonePlayer:
			InitIOS();
			break;
		}
		inited = true;
	}

	// Data shared between all DA versions
	private static void InitCommon()
	{
		data[Keys.PrivacyPolicy] = "http://torralio.com/privacy_policy.txt";
	}

	private static void InitAndroid() {
		data[Keys.WriteReviewAddress] = "https://play.google.com/store/apps/details?id=com.torralio.DeadAheadTactics";
        data[Keys.DownloadDAZW] = "https://play.google.com/store/apps/details?id=com.torralio.DeadAheadTactics";
        data[Keys.DownloadDA] = "https://play.google.com/store/apps/details?id=com.torralio.deadahead";
		data[Keys.DeeplinkDA] = "com.torralio.deadahead";
		data[Keys.SourceAppDA] = "com.torralio.deadahead";
	}

	private static void InitEditor() {
        data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
        data[Keys.DownloadDAZW] = "https://itunes.apple.com/app/id1017311881?mt=8";
        data[Keys.DownloadDA] = "http://builds.example/";
    }

	private static void InitWSA() {
		data[Keys.WriteReviewAddress] = "ms-windows-store://pdp/?ProductId=9N039X6JBKNR";
		data[Keys.DownloadDAZW] = "ms-windows-store://pdp/?ProductId=9N039X6JBKNR";
	}

	private static void InitIOS() {
		data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
        data[Keys.DownloadDAZW] = "https://itunes.apple.com/app/id1017311881?mt=8";
        data[Keys.DownloadDA] = "https://itunes.apple.com/app/id1226452820?&mt=8";
		data[Keys.DeeplinkDA] = "mbrt-da://default";
		data[Keys.SourceAppDA] = "com.torralio.deadahead";
    }

	private static object GetValue(Keys key) {
		if (!inited) {
			Init();
		}
		object obj;
		if (!data.TryGetValue(key, out obj)) {
			throw new System.Exception("PlatformConstants. Failed to GetValue: " + key + "; Platform: " + Application.platform);
		}
		return obj;
	}
}
