/*
 * A ScriptableObject asset that holds map sprites assigned in the inspector: a product icon
 * holder, three set background holders by size, and single icons for features. Set backgrounds are
 * resolved by passing the chosen holder and the set index to SetManager.GetSetBackground, while
 * feature icons come from a switch on the feature type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MapResources.asset", menuName = "Scriptables/MapResources")]
public class MapResources : ScriptableObject
{
    [SerializeField] private SpriteHolder spriteHolderProductIcons;
    
    [SerializeField] private SpriteHolder setsBackgroundsLarge;
    [SerializeField] private SpriteHolder setsBackgroundMedium;
    [SerializeField] private SpriteHolder setsBackgroundsSmall;
    [SerializeField] private Sprite eventIcon;
    [SerializeField] private Sprite questIcon;
    [SerializeField] private Sprite sellerIcon;
    [SerializeField] private Sprite pvpIcon;
    [SerializeField] private Sprite dailyIcon;
    [SerializeField] private Sprite weeklyMiniIcon;

    public SpriteHolder SpriteHolderProductIcons => spriteHolderProductIcons;
    /// <summary>
    /// The weekly mini icon is exposed only here; GetFeatureIcon never returns it.
    /// </summary>
    public Sprite GetWeeklyMiniIcon => weeklyMiniIcon;

    /// <summary>
    /// The three background getters differ only in which holder they pass to SetManager.
    /// </summary>
    public Sprite GetLargeSetBackground(int set)
    {
        return SetManager.GetSetBackground(setsBackgroundsLarge, set);
    }

    public Sprite GetMediumSetBackground(int set)
    {
        return SetManager.GetSetBackground(setsBackgroundMedium, set);
    }

    public Sprite GetSmallSetBackground(int set)
    {
        return SetManager.GetSetBackground(setsBackgroundsSmall, set);
    }

    /// <summary>
    /// Five feature types have icons, with TimeBoxes using the daily icon and WeeklyEvent using the
    /// event icon; any other type returns null, so callers must handle a missing icon.
    /// </summary>
    public Sprite GetFeatureIcon(FeaturesLocker.FeatureTypes featureType)
    {
        switch (featureType)
        {
            case FeaturesLocker.FeatureTypes.PVP:
                return pvpIcon;
            case FeaturesLocker.FeatureTypes.TimeBoxes:
                return dailyIcon;
            case FeaturesLocker.FeatureTypes.Quest:
                return questIcon;
            case FeaturesLocker.FeatureTypes.Seller:
                return sellerIcon;
            case FeaturesLocker.FeatureTypes.WeeklyEvent:
                return eventIcon;
            default:
                return null;
        }
    }
}
