using UnityEngine;

// The card of one unit over the team menu: the unit's upgrade page, with the items reserved for its upgrade.
public class CardMenu : UpgradeableMenu<CreatureTemplate.CreatureType>
{
    [SerializeField] private UnitUpgradeContent content;
    [SerializeField] private UnitUpgradePanelPool upgradePanelsPool;

    public override ReservedItems<CreatureTemplate.CreatureType> ReservedItems
    {
        get { return ItemStorage.Instance.UnitReservedItems; }
    }

    public CreatureTemplate.CreatureType UnitId
    {
        get { return content.EssenceId; }
    }

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
    }

    public void SetUnit(CreatureTemplate.CreatureType unitId)
    {
        content.Init(this, unitId, upgradePanelsPool);
        ActivateContent(content);
    }
}
