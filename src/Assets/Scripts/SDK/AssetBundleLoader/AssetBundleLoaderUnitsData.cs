/*
 * Loads unit data bundles, first loading a base bundle for a few running creature types before the
 * requested one.
 */
using System.Collections.Generic;

public class AssetBundleLoaderUnitsData : AssetBundleLoader<CreatureTemplate.CreatureType, UnitDataScriptableObject>
{
    /// <summary>
    /// Maps each running variant to the bundle it needs loaded first.
    /// </summary>
    private SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType> dependencies = new SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType>();
    public AssetBundleLoaderUnitsData(string pathPrefix)
        : base(pathPrefix)
    {
        dependencies.Add(CreatureTemplate.CreatureType.z_nakedRun, CreatureTemplate.CreatureType.z_naked);
        dependencies.Add(CreatureTemplate.CreatureType.z_alienNakedRun, CreatureTemplate.CreatureType.z_alienNaked);
        dependencies.Add(CreatureTemplate.CreatureType.z_pumpkinNakedRun, CreatureTemplate.CreatureType.z_pumpkinNaked);
        dependencies.Add(CreatureTemplate.CreatureType.z_xmasNakedRun, CreatureTemplate.CreatureType.z_xmasNaked);
    }

    public override UnitDataScriptableObject LoadBundle(CreatureTemplate.CreatureType bundleName) {
        CreatureTemplate.CreatureType dependenceName;
        if (dependencies.TryGetValue(bundleName, out dependenceName))
        {
            // Loaded only for its side effect, and the result is discarded. The call goes through
            // this override, but no mapped value is itself a key, so this recursion stops after
            // one level.
            LoadBundle(dependenceName);
        }

        return base.LoadBundle(bundleName);
    }
}
