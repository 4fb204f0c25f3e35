/*
 * Fills rows of small icon-and-number panels with stat bonuses from a collectable item or a car
 * part, and fades a panel in. The static helpers fill panels from the start of the array, then
 * ToggleObjectsByUsed shows exactly the filled ones and hides the rest. Each filled panel takes
 * its icon from the sprite holder and a signed, coloured number from SetValue.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class SmallCharacteristicPanel : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder iconsSpHolder;
    [SerializeField]
    private TextV2 value;
    [SerializeField]
    private Image icon;

    public TextV2 Text
    {
        get
        {
            return this.value;
        }
    }

    /// <summary>
    /// The count must not exceed the array length; a count of zero hides every panel.
    /// </summary>
    private static void ToggleObjectsByUsed(SmallCharacteristicPanel[] smallCharPanels, int charPanelsUsed)
    {
        for (var i = 0; i < charPanelsUsed; i++)
            smallCharPanels[i].gameObject.SetActive(true);

        for (var i = charPanelsUsed; i < smallCharPanels.Length; i++)
            smallCharPanels[i].gameObject.SetActive(false);
    }

    public static void InitUnitParamPanels(CollectableItem item, SmallCharacteristicPanel[] smallCharPanels)
    {
        var panelIter = 0;
        // Casts indices 0 to 4 to upgrade types in order, skipping zero bonuses, so the array
        // needs at least three entries.
        for (var i = 0; i < 5; i++)
        {
            var upgradeType = (UnitUpgradeManager.UpgradeType)(byte)i;
            var bonusVal = item.GetValue(upgradeType);

            if (bonusVal == 0)
                continue;

            smallCharPanels[panelIter++].Init(bonusVal, upgradeType);

            // show not more than 3 params on panel
            if (panelIter >= 3)
                break;
        }

        ToggleObjectsByUsed(smallCharPanels, panelIter);
    }

    public static void InitUnitParamPanels(CarPartId carPart, SmallCharacteristicPanel[] smallCharPanels)
    {
        var panelIter = 0;
        // Only durability is read, so at most one panel stays active.
        var carPartInfo = CarPartsManager.Instance.GetCarPartInfo(carPart, true);
        var hp = carPartInfo.Durability;

        if (hp != 0)
        {
            var hpType = UnitUpgradeManager.UpgradeType.Health;
            smallCharPanels[panelIter++].Init(hp, hpType);
        }
        ToggleObjectsByUsed(smallCharPanels, panelIter);
    }

    public void Init(UnitUpgradeManager.UpgradeType upgradeType, CollectableItem item)
    {
        var iconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        this.icon.sprite = this.iconsSpHolder.GetSprite(iconName);

        // With a null item the number is hidden and only the icon shows.
        this.value.gameObject.SetActive(item != null);
        if (item!= null)
            this.SetValue(item.GetValue(upgradeType), revertBonusColor: false);
    }

    private void Init(int val, UnitUpgradeManager.UpgradeType upgradeType, bool revertBonusColor = false)
    {
        var iconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        this.icon.sprite = this.iconsSpHolder.GetSprite(iconName);

        this.value.gameObject.SetActive(true);
        this.SetValue(val, revertBonusColor);
    }

    private void SetValue(int val, bool revertBonusColor = false)
    {
        // The two-section format signs every value: 5 gives "+5", -3 gives "-3", and 0 uses the
        // first section as "+0".
        this.value.text = $"{val:+0;-0}";
        // Non-negative values get the first colour and negatives the second; revertBonusColor
        // swaps them, so 5 then gets the second.
        this.value.color = ((val >= 0) == !revertBonusColor)
            ? new UnityEngine.Color(0.63f, 1, 0)
            : new UnityEngine.Color(1, 0.2f, 0.2f);
    }

    /// <summary>
    /// Zeroes both alphas and starts the fades; it returns at once without waiting for the tweens.
    /// </summary>
    public void AnimateAppearance(float duration)
    {
        this.icon.color = new UnityEngine.Color(this.icon.color.r, this.icon.color.g, this.icon.color.b, 0f);
        this.value.color = new UnityEngine.Color(this.value.color.r, this.value.color.g, this.value.color.b, 0f);

        this.icon.DOFade(1f, duration);
        this.value.DOFade(1f, duration);
    }
}
