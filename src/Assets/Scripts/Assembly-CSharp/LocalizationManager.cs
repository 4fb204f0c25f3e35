/*
 * Keeps two string tables, English always and the current language, and looks keys up in that
 * order. The chosen language is stored in PlayerPrefs, and switching it also switches the font
 * library. The Language and LanguageCode enums are cast into each other, so their orders must
 * match.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// The texts of the current language, loaded from Resources/Localization/<code>; a key that the language lacks falls
// back to English, and a key that no language has comes back as itself.
public class LocalizationManager
{
	public enum LanguageCode
	{
		en,
		ru,
		de,
		fr,
		es,
		it,
		pt,
		ja,
		ko,
		zh,
		Count
	}

	// In the order of LanguageCode: a language and its code cast into each other.
	public enum Language
	{
		None = -1,
		English,
		Russian,
		German,
		French,
		Spanish,
		Italian,
		Portuguese,
		Japanese,
		Korean,
		Chinese
	}

	private const string LanguageKey = "LocalizationManager.Language";
	private const string TextsPath = "Localization/";

	private static LocalizationManager instance;

	private Dictionary<string, string> texts;
	private Dictionary<string, string> defaultTexts;
	/// <summary>
	/// Starts at None so that the constructor's first set always goes through the setter and loads
	/// the texts.
	/// </summary>
	private Language currentLanguage = Language.None;

	public static LocalizationManager Instance
	{
		get { return instance ?? (instance = new LocalizationManager()); }
	}

	private LocalizationManager()
	{
		defaultTexts = LoadTexts(LanguageCode.en);
		CurrentLanguage = (Language)PlayerPrefs.GetInt(LanguageKey, (int)Language.English);
	}

	public Language CurrentLanguage
	{
		get { return currentLanguage; }
		set
		{
			if (value == currentLanguage)
				return;

			var oldLanguage = currentLanguage;
			currentLanguage = value;
			// English shares the fallback table instead of loading it twice.
			texts = value == Language.English ? defaultTexts : LoadTexts(CurrentLanguageCode);

			PlayerPrefs.SetInt(LanguageKey, (int)value);
			PlayerPrefs.Save();

			var fonts = FontsController.Instance;
			if (fonts != null)
			{
				fonts.CurrentLibrary = FontsController.GetLibraryByCode(CurrentLanguageCode);
				// On the first set there is no previous library to unload.
				if (oldLanguage != Language.None)
					fonts.TryUnloadLibrary(FontsController.GetLibraryByCode((LanguageCode)oldLanguage));
			}
		}
	}

	public LanguageCode CurrentLanguageCode
	{
		get { return (LanguageCode)currentLanguage; }
	}

	public bool Contains(string key)
	{
		return texts.ContainsKey(key) || defaultTexts.ContainsKey(key);
	}

	public string Get(string key, params object[] args)
	{
		if (args != null && args.Length > 0)
			key = string.Format(key, args);

		string text;
		// A key missing from the German table but present in English gives the English text; a key
		// in neither comes back unchanged.
		if (texts.TryGetValue(key, out text) || defaultTexts.TryGetValue(key, out text))
			return text;

		return key;
	}

	private static Dictionary<string, string> LoadTexts(LanguageCode code)
	{
		var asset = Resources.Load<TextAsset>(TextsPath + code);
		if (asset == null)
			return new Dictionary<string, string>();

		return JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
	}
}
