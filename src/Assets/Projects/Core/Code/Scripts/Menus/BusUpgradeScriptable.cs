/*
 * Holds the bus slot button prefabs, the empty-slot sprites and the shield panel prefab, and
 * serves them to the garage menu by button type.
 */
using UnityEngine;

public class BusUpgradeScriptable : CommonBundleScriptableMenu
{
    [SerializeField] private BusSlotButton slotBtnWithEmptyState;
    [SerializeField] private BusSlotButton slotBtnNoEmptyState;
    [SerializeField] private SpriteHolder emptyButtonsSprites;
    [SerializeField] private BusSlotButtonShieldPanel shieldPanel;

    /// <summary>
    /// Keeps the prefab's local layout under the parent, then lifts the panel to an anchored y of
    /// 7.
    /// </summary>
    public BusSlotButtonShieldPanel CreateShieldPanel(Transform parent)
    {
        var panel = Instantiate(shieldPanel);
        panel.transform.SetParent(parent, false);
        ((RectTransform)panel.transform).SetAnchoredPosY(7);
        return panel;
    }

    public Sprite GetEmptyButtonSprite(BusSlotButton.ButtonType imageType, bool tap)
    {
        // Paint and Wheel buttons have no empty state, in line with GetButtonPrefab giving them
        // the prefab without one.
        if (imageType == BusSlotButton.ButtonType.Paint || imageType == BusSlotButton.ButtonType.Wheel)
        {
            return null;
        }
        // Sprite names are "BusSlot" plus the enum name, with "_Tap" added for the pressed look.
        var name = "BusSlot" + imageType.ToString();
        if (tap)
        {
            name += "_Tap";
        }
        return emptyButtonsSprites.GetSprite(name);
    }

    public BusSlotButton GetButtonPrefab(BusSlotButton.ButtonType buttonType)
    {
        switch (buttonType)
        {
            case BusSlotButton.ButtonType.Paint:
            case BusSlotButton.ButtonType.Wheel:
                return slotBtnNoEmptyState;
            default:
                return slotBtnWithEmptyState;
        }
    }
}
