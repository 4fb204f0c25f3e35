/*
 * Assets and their bundles are cached per key. The first LoadBundle of a key opens the bundle and
 * loads the asset named like it, and later calls return the cached asset. Unloading a key drops
 * both of its entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// Loads the asset of each key from its own bundle ("<pathPrefix>/<key>"), once, and unloads the bundles on request.
public class AssetBundleLoader<TKey, TAsset> : IDisposable where TAsset : Object
{
	private readonly string pathPrefix;
	private readonly Dictionary<TKey, AssetBundle> bundles = new Dictionary<TKey, AssetBundle>();
	private readonly Dictionary<TKey, TAsset> assets = new Dictionary<TKey, TAsset>();

	public AssetBundleLoader(string pathPrefix)
	{
		this.pathPrefix = pathPrefix;
	}

	public virtual TAsset LoadBundle(TKey key)
	{
		TAsset asset;
		if (assets.TryGetValue(key, out asset))
			return asset;

		// For example, key Tank with prefix Units opens "Units/tank" and loads the asset "tank".
		var name = key.ToString().ToLowerInvariant();
		var bundle = AssetBundleUtils.LoadBundle(pathPrefix + "/" + name, GetType().Name);
		asset = bundle.LoadAsset<TAsset>(name);

		bundles[key] = bundle;
		assets[key] = asset;
		return asset;
	}

	public void UnloadBundle(TKey key, bool unloadAllLoadedObjects)
	{
		AssetBundle bundle;
		if (!bundles.TryGetValue(key, out bundle))
			return;

		bundle.Unload(unloadAllLoadedObjects);
		bundles.Remove(key);
		assets.Remove(key);
	}

	public void UnloadAll()
	{
		// The keys are copied first because UnloadBundle removes entries from the dictionary being
		// iterated.
		foreach (var key in new List<TKey>(bundles.Keys))
			UnloadBundle(key, true);
	}

	public void Dispose()
	{
		UnloadAll();
	}
}
