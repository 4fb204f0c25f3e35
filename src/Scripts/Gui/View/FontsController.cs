/*
 * Chooses bitmap fonts for a language family. Font libraries are loaded from the "fonts" asset
 * bundle by enum name, and the Eu library is loaded at construction to serve as the reference set.
 * GetCurrentOverrideFont maps a font from that reference set to the same slot in the current
 * library by matching names. CurrentLibrary starts as None, so it must be set before that call or
 * the call throws. The most recently constructed instance becomes the static Instance.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class FontsController
{
	public enum FontsLibraryType
	{
		None,
		Eu,
		Asian
	}

	private const FontsLibraryType DefaultLibraryType = FontsLibraryType.Eu;

	private static FontsController instance;
	private AssetBundleLoader<string, FontsLibrary> bundleLoader;

	public FontsController()
	{
		bundleLoader = new AssetBundleLoader<string, FontsLibrary>("fonts");

		DefaultLibrary = Getlibrary(DefaultLibraryType);
		instance = this;
	}

	public static FontsController Instance
	{
		get { return instance; }
	}

	public FontsLibrary DefaultLibrary { get; private set; }
	public FontsLibraryType CurrentLibrary { get; set; }

	public static FontsLibraryType GetLibraryByCode(LocalizationManager.LanguageCode code)
	{
		switch (code)
		{
			case LocalizationManager.LanguageCode.zh:
				return FontsLibraryType.Asian;

			// Count is not a real language and is rejected, while every other code except zh falls
			// back to Eu.
			case LocalizationManager.LanguageCode.Count:
				throw new Exception("Invalid language code: " + code);

			default:
				return FontsLibraryType.Eu;
		}
	}

	public void TryUnloadLibrary(FontsLibraryType fontLibrary)
	{
		if(fontLibrary == FontsLibraryType.None)
			throw new Exception("Trying to unload None font library");

		if (fontLibrary == CurrentLibrary) return;
		// Eu is never unloaded because DefaultLibrary, which every name match compares against,
		// was loaded from it.
		if (fontLibrary == FontsLibraryType.Eu) return;

		bundleLoader.UnloadBundle(fontLibrary.ToString(), true);
	}

	private FontsLibrary Getlibrary(FontsLibraryType library)
	{
		return bundleLoader.LoadBundle(library.ToString());
	}

	private bool IsEqualsFont(BMFont font1, BMFont font2)
	{
		if (font1 == null) return font2 == null;
		if (string.IsNullOrEmpty(font1.name)) return string.IsNullOrEmpty(font2.name);
		return font1.name.Equals(font2.name);
	}

	/// <summary>
	/// The result can be null when the target library leaves the matched slot empty. For example,
	/// if originalFont is named like the default Impact15, the target's Impact15 is returned, and a
	/// font matching no slot comes back unchanged.
	/// </summary>
	[CanBeNull]
	public BMFont GetOverrideFont(FontsLibraryType library, BMFont originalFont)
	{
		var bundle = Getlibrary(library);

		if (IsEqualsFont(originalFont, DefaultLibrary.Arial10)) return bundle.Arial10;
		if (IsEqualsFont(originalFont, DefaultLibrary.Impact15)) return bundle.Impact15;
		if (IsEqualsFont(originalFont, DefaultLibrary.Impact30)) return bundle.Impact30;
		if (IsEqualsFont(originalFont, DefaultLibrary.PSK8)) return bundle.PSK8;

		return originalFont;
	}

	public BMFont GetCurrentOverrideFont(BMFont originalFont)
	{
		if (CurrentLibrary == FontsLibraryType.None)
			throw new Exception("FontsController: Failed to get current overrid font. It's None now.");

		// Eu is the reference library itself, so its fonts need no lookup.
		if (CurrentLibrary == FontsLibraryType.Eu) return originalFont;

		return GetOverrideFont(CurrentLibrary, originalFont);
	}
}
