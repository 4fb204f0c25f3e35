/*
 * Init looks its type up in HintTypesData, sets the text from the key "gui.linkhint." plus the
 * enum name, for example "gui.linkhint.upgradeBus", and picks the icon sprite by the same name.
 * The button stores the entry's menu in MapLoader's static request, which the map presents once it
 * has loaded, and then leaves the battle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A hint on a battle's end menu pointing at a way to get stronger; its button goes back to the map and opens that menu.
public class LinkHint : MonoBehaviour
{
    public enum HintType
    {
        none,
        upgradeUnits,
        upgradeBus,
        timeBoxes,
        shop
    }

    public enum HintCategory
    {
        defeat,
        victory
    }

    public class HintTypeData
    {
        public HintTypeData(HintType type, HintCategory category, MapLoader.RequestedMenu menu)
        {
            HintDataType = type;
            HintDataCategory = category;
            Menu = menu;
        }

        public HintType HintDataType { get; private set; }
        public HintCategory HintDataCategory { get; private set; }
        public MapLoader.RequestedMenu Menu { get; private set; }

        /// <summary>
        /// Bus and time box hints depend on live game state; every other type, shop included, is
        /// always available.
        /// </summary>
        public bool IsAvailableToShow()
        {
            switch (HintDataType)
            {
                case HintType.upgradeBus:
                    return BusManager.Instance.UpgradeAvailable;
                case HintType.timeBoxes:
                    return TimeBoxes.Instance.IsFeatureAvailable && TimeBoxes.Instance.CanClaim;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Find returns the first match by type, and upgradeUnits appears under both categories. Both
    /// of those entries lead to TeamMenu, so Init gets the defeat entry for either.
    /// </summary>
    public static readonly List<HintTypeData> HintTypesData = new List<HintTypeData>
    {
        new HintTypeData(HintType.upgradeUnits, HintCategory.defeat, MapLoader.RequestedMenu.TeamMenu),
        new HintTypeData(HintType.upgradeBus, HintCategory.defeat, MapLoader.RequestedMenu.BusUpgradeMenu),
        new HintTypeData(HintType.timeBoxes, HintCategory.defeat, MapLoader.RequestedMenu.TimeBoxesMenu),
        new HintTypeData(HintType.shop, HintCategory.defeat, MapLoader.RequestedMenu.ShopMenu),
        new HintTypeData(HintType.upgradeUnits, HintCategory.victory, MapLoader.RequestedMenu.TeamMenu)
    };

    [SerializeField] private TextV2 text;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder icons;
    [SerializeField] private Button button;

    private HintTypeData data;

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

    public void Init(HintType hintType)
    {
        data = HintTypesData.Find(d => d.HintDataType == hintType);
        text.text = LocalizationManager.Instance.Get("gui.linkhint." + hintType);
        icon.sprite = icons.GetSprite(hintType.ToString());
    }

    private void OnButtonClicked()
    {
        // The request is stored in a static field before leaving, so it lasts through the scene
        // change until MapLoader presents it and resets it to None.
        MapLoader.RequestMenu(data.Menu);
        GameController.Instance.ExitFromBattle(false, true, null);
    }
}
