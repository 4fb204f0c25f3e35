/*
 * Shows one parameter row with a caption, an icon, a current value and a signed next-value delta
 * for a unit, battle item, bus or encyclopedia entry. Each Init overload records which kind of row
 * it built in CurrentPanelType and the matching type property, then sets the caption, the icon and
 * the current text. Most overloads also pass a delta to SetNextValueText, which colours it and
 * sets HaveNextLevelText. AnimateUpgrade later slides the delta onto the current value and flashes
 * the icon through a per-instance material made in Awake and destroyed in OnDestroy. Repainted
 * encyclopedia icons are cached statically and shared by every panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class UnitParamPanel : MonoBehaviour
{
    /// <summary>
    /// Callers read CurrentPanelType to know which of the type properties was set by the last Init.
    /// </summary>
    public enum PanelType
    {
        UnitOrBattleItemParam,
        UnitUpgradableParam,
        BattleItemUpgradableParam,
        BuffParam,
        BusParam
    }

    public enum ParamType
    {
        PrepareTime,
        Damage,
        Radius,
        Duration
    }

    /// <summary>
    /// SetTextColor maps each entry to a fill and outline pair, while GetTextColor recognises only
    /// Green and Red and reports every other colour as White.
    /// </summary>
    public enum TextColor
    {
        White,
        Green,
        Red,
        DarkGrayYelow,
        DarkGrayLightYellow
    }

    [SerializeField]
    private TextV2 caption;
    [SerializeField]
    private TextV2 currentValue;
    [SerializeField]
    private TextV2 nextValue;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private SpriteHolder charIconsHolder;
    [SerializeField]
    private Shader shaderLerpColor;

    private int finalValue;
    /// <summary>
    /// Swapped onto the icon only during AnimateUpgrade and removed again when the animation ends.
    /// </summary>
    private Material materialWhite;
    private int idLerpColor;

    /// <summary>
    /// Stored so that SetNewValue can look up the upgrade record later; the bus overload leaves it
    /// unchanged.
    /// </summary>
    private CreatureTemplate.CreatureType creatureType;

    /// <summary>
    /// GetTextColor identifies a text's state by comparing its colour with these constants, so
    /// green and red must stay distinct from white.
    /// </summary>
    private static readonly Color ColorWhite = new Color32(204, 207, 206, 255);
    private static readonly Color ColorGreen = new Color32(121, 207, 0, 255);
    private static readonly Color ColorRed = new Color(1f, 0.08f, 0.25f);
    private static readonly Color ColorOutlineBright = new Color32(73, 82, 79, 128);

    public static readonly Color ColorDarkGray = new Color32(76, 83, 76, 255);
    public static readonly Color ColorOutlineYellow = new Color32(215, 197, 120, 255);
    public static readonly Color ColorOutlineYellowLight = new Color32(183, 176, 148, 255);

    public PanelType CurrentPanelType { get; private set; }
    public ParamType UnitOrBattleItemParamType { get; private set; }
    public UnitUpgradeManager.UpgradeType UnitUpgradeType { get; private set; }
    public BattleItemUpgradeManager.UpgradeType BattleItemUpgradeType { get; private set; }
    public bool HaveNextLevelText { get; private set; }
    /// <summary>
    /// Derived from the text's current colour rather than stored, so it reflects the last
    /// SetTextColor call.
    /// </summary>
    public TextColor NextValueColor { get { return GetTextColor(nextValue.color); } }

    public TextColor CurrentValueColor
    {
        get { return GetTextColor(currentValue.color); }
        set { SetTextColor(currentValue, value); }
    }

    public Vector2 CurrentValueOffset
    {
        get { return currentValue.rectTransform.anchoredPosition; }
        set { currentValue.rectTransform.anchoredPosition = value; }
    }

    private static TextColor GetTextColor(Color color)
    {
        if (color == ColorGreen) return TextColor.Green;
        if (color == ColorRed) return TextColor.Red;
        else return TextColor.White;
    }

    /// <summary>
    /// Shared by all panels and filled lazily; setting it to null lets the next SetZombiepediaIcon
    /// start a fresh cache.
    /// </summary>
    private static Dictionary<string, Sprite> zombiepediaRepaintedSprites;
    public static void DisposeRepaintedSprites()
    {
        zombiepediaRepaintedSprites = null;
    }

    private void Awake()
    {
        // Each panel needs its own material, because AnimateUpgrade changes the lerp colour on it.
        materialWhite = new Material(shaderLerpColor);
        idLerpColor = Shader.PropertyToID("_LerpColor");
    }

    private void OnDestroy()
    {
        Destroy(materialWhite);
    }

    // params from collectable items
    public void Init(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType, UnitReservedItems reservedItems = null)
    {
        // The state properties are updated before the human check, so a throw leaves them changed.
        CurrentPanelType = PanelType.UnitUpgradableParam;
        UnitUpgradeType = upgradeType;
        creatureType = creature.UnitId;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
        SetIconSprite(upgradeType);

        int record = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);
        if (!UnitsManager.IsHumanPerson(creature.UnitId))
            throw new InvalidOperationException("must be human: " + creature.UnitId);

        // With reserved items the delta is the item bonus on top of the rank: rank 10 and combined
        // value 13 give "+3". Without items the delta is 0 and the next text stays blank.
        var itemsUpgrade = reservedItems != null ? reservedItems.GetRankAndItemsValue(creature, upgradeType) : record;
        var next = itemsUpgrade - record;

        SetTextColor(currentValue, TextColor.White);
        // A zero rank shows "-" instead of 0.
        SetCurrentValueText(record == 0 ? "-" : record.ToString());
        SetNextValueText(next, UnitUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
    }

    public void InitZombiepedia(CreatureTemplate creature, TextColor color, UnitUpgradeManager.UpgradeType upgradeType, bool ignoreBaseValue)
    {
        CurrentPanelType = PanelType.UnitUpgradableParam;
        UnitUpgradeType = upgradeType;

        // A null creature is accepted only in the editor outside play mode, where the type becomes
        // None.
        if (creature == null)
        {
            if (Application.isEditor && !Application.isPlaying)
                creatureType = CreatureTemplate.CreatureType.None;
            else
                throw new Exception("Creature is null");
        }
        else
            creatureType = creature.UnitId;

        caption.text = string.Empty;

        nextValue.text = string.Empty;

        SetZombiepediaIcon(upgradeType);

        // When ignoreBaseValue is set, the fixed start value replaces the rank lookup.
        var startVal = 12;
        if (!ignoreBaseValue)
            startVal = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);

        SetTextColor(currentValue, color);
        SetCurrentValueText(startVal.ToString());
        // Set after SetCurrentValueText, which would otherwise reset the alignment to centre.
        currentValue.alignment = TextAnchor.LowerLeft;
    }

    public void Init(CreatureTemplate creature, BattleItemUpgradeManager.UpgradeType upgradeType, bool showNextValue)
    {
        CurrentPanelType = PanelType.BattleItemUpgradableParam;
        BattleItemUpgradeType = upgradeType;
        creatureType = creature.UnitId;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
        SetIconSprite(creature.UnitId, upgradeType);

        float param = BattleItemUpgradeManager.Instance.GetParameterValue(creature.UnitId, upgradeType);
        // When showNextValue is false, next equals param, so the delta is 0 and the next text is
        // cleared.
        var next = showNextValue ? BattleItemUpgradeManager.Instance.GetNextParameterValue(creature.UnitId, upgradeType) : param;
        float delta = next - param;

        // FireDuration values are divided by ten and rounded to one decimal: a param of 35 with a
        // delta of 5 shows "3.5" and "+0.5".
        if (upgradeType == BattleItemUpgradeManager.UpgradeType.FireDuration)
        {
            param = (float)System.Math.Round(param / 10.0f, 1);
            delta = (float)System.Math.Round(delta / 10.0f, 1);
        }

        SetTextColor(currentValue, TextColor.White);
        SetCurrentValueText(param == 0 ? "-" : param.ToString());
        SetNextValueText(delta, BattleItemUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
    }

    /// <summary>
    /// Each call resets the alignment unless one is passed, so callers wanting another alignment
    /// must set it afterwards.
    /// </summary>
    private void SetCurrentValueText(string text, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        currentValue.text = text;
        currentValue.alignment = alignment;
    }

    public void Init(CreatureTemplate creature, ParamType paramType)
    {
        creatureType = creature.UnitId;
        CurrentPanelType = PanelType.UnitOrBattleItemParam;
        UnitOrBattleItemParamType = paramType;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + paramType.ToString());
        SetIconSprite(paramType);

        SetTextColor(currentValue, TextColor.White);
        SetCurrentValueText(GetParamValue(creature, paramType));
        // A zero delta clears the next text, so this kind of row never shows a next value.
        SetNextValueText(0.0f, biggerIsBetter: true);
    }

    public void Init(BusManager.Feature busUpgrade)
    {
        CurrentPanelType = PanelType.BusParam;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade.bus." + busUpgrade.ToString());
        string iconname;
        BusManager.FeatureSource busFeatureSource;
        var currentFeatureLevel = BusManager.FeatureLevel.Current;
        var nextFeatureLevel = BusManager.FeatureLevel.Next;
        // These locals shadow the text fields, which is why the text below is reached through
        // this.currentValue.
        var currentValue = 0;
        var nextValue = 0;
        switch (busUpgrade)
        {
            case BusManager.Feature.Damage:
                iconname = "icon_ranged";
                busFeatureSource = BusManager.FeatureSource.BusLevel;
                break;
            case BusManager.Feature.Durability:
                iconname = "icon_health";
                busFeatureSource = BusManager.FeatureSource.BusLevel;

                // Health from parts is added to both values, so only the bus level changes the
                // delta. With parts 20, current level 100 and next level 120, the row shows 120
                // and "+20".
                var healthFromParts = BusManager.Instance.GetFeatureValue(BusManager.Feature.Durability, BusManager.FeatureSource.PlacedParts, BusManager.FeatureLevel.Current);
                currentValue += healthFromParts;
                nextValue += healthFromParts;
                break;
            case BusManager.Feature.Slots:
                iconname = "icon_slots";
                busFeatureSource = BusManager.FeatureSource.BusLevel;
                break;
            case BusManager.Feature.Shield:
                iconname = "icon_shield";
                busFeatureSource = BusManager.FeatureSource.PlacedParts;
                // Shield reads the current level twice, so its delta is always 0 and no next text
                // shows.
                nextFeatureLevel = BusManager.FeatureLevel.Current;
                break;
            default:
                throw new Exception("Unexpected bus upgrade: " + busUpgrade);
        }

        // At max level the next level collapses to the current one and the delta becomes 0.
        if (BusManager.Instance.MaxLevelReached && nextFeatureLevel == BusManager.FeatureLevel.Next)
            nextFeatureLevel = BusManager.FeatureLevel.Current;

        icon.sprite = charIconsHolder.GetSprite(iconname);

        currentValue += BusManager.Instance.GetFeatureValue(busUpgrade, busFeatureSource, currentFeatureLevel);
        nextValue += BusManager.Instance.GetFeatureValue(busUpgrade, busFeatureSource, nextFeatureLevel);
        var next = nextValue - currentValue;

        SetTextColor(this.currentValue, TextColor.White);
        SetCurrentValueText(currentValue == 0 ? "-" : currentValue.ToString());
        SetNextValueText(next, biggerIsBetter: true);
    }

    /// <summary>
    /// This depends on creatureType and UnitUpgradeType from an earlier Init. The delta is
    /// addedValue minus the upgrade at level: 15 and 12 give "+3".
    /// </summary>
    public void SetNewValue(float addedValue, int level)
    {
        var record = UnitUpgradeManager.Instance.GetRecord(creatureType);
        var next = record.GetUpgrade(UnitUpgradeType, level);
        var nextValue = addedValue - next;
        SetNextValueText(nextValue, biggerIsBetter: true);
    }

    /// <summary>
    /// Clears the next text and resets HaveNextLevelText through the zero-delta path.
    /// </summary>
    public void SetEmptyValue()
    {
        SetNextValueText(0, biggerIsBetter: true);
    }

    private void SetNextValueText(float addedValue, bool biggerIsBetter)
    {
        string str;
        if (addedValue != 0.0f)
        {
            HaveNextLevelText = true;

            // 2.5 shows "+2.5" and -1 shows "-1"; a fractional part shorter than one digit is
            // dropped.
            str = string.Format("{0:+0.#;-0.#}", addedValue);

            // When smaller is better, a negative delta such as -1 is treated as an improvement and
            // coloured green.
            var isBetterThanCurrent = biggerIsBetter ? addedValue > 0 : addedValue < 0;
            SetTextColor(nextValue, isBetterThanCurrent ? TextColor.Green : TextColor.Red);
        }
        else
        {
            HaveNextLevelText = false;

            str = string.Empty;
            SetTextColor(nextValue, TextColor.White);
        }

        nextValue.text = str;
    }

    /// <summary>
    /// Only the listed combinations return a value; every other creature and parameter pair, and
    /// Damage in any case, reaches the throw below.
    /// </summary>
    private string GetParamValue(CreatureTemplate creature, ParamType paramType)
    {
        switch (paramType)
        {
            case ParamType.PrepareTime:
                return creature.Cooldown.TotalSeconds.ToString();
            case ParamType.Radius:
                switch (creature.UnitId)
                {
                    case CreatureTemplate.CreatureType.item_medkit:
                        return 65f.ToString();
                    case CreatureTemplate.CreatureType.item_molotov:
                        return creature.AoeRadius.ToString();
                }
                break;
            case ParamType.Duration:
                switch (creature.UnitId)
                {
                    case CreatureTemplate.CreatureType.item_molotov:
                        return 3f.ToString();
                }
                break;
        }

        throw new InvalidOperationException(creature.UnitId.ToString() + " " + paramType);
    }

    private void SetZombiepediaIcon(UnitUpgradeManager.UpgradeType upgradeType)
    {
        var iconname = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        // Each icon name is repainted once and then reused from the shared cache by every panel.
        if (zombiepediaRepaintedSprites == null)
            zombiepediaRepaintedSprites = new Dictionary<string, Sprite>();

        if (!zombiepediaRepaintedSprites.ContainsKey(iconname))
        {
            var origSprite = charIconsHolder.GetSprite(iconname);
            zombiepediaRepaintedSprites[iconname] = RepaintableAnimation.Repaint(Colors.ZombiepediaUnitParamsRepaint, origSprite, new Vector2(0, 1));
        }

        icon.sprite = zombiepediaRepaintedSprites[iconname];
    }

    private void SetIconSprite(UnitUpgradeManager.UpgradeType upgradeType)
    {
        var iconname = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        icon.sprite = charIconsHolder.GetSprite(iconname);
    }

    private void SetIconSprite(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType upgradeType)
    {
        string iconName;
        switch (upgradeType)
        {
            case BattleItemUpgradeManager.UpgradeType.HitPoints:
                iconName = "icon_health";
                break;
            case BattleItemUpgradeManager.UpgradeType.Healing:
                iconName = "icon_health";
                break;
            case BattleItemUpgradeManager.UpgradeType.SpawnSpeed:
                iconName = "icon_preparetime";
                break;
            case BattleItemUpgradeManager.UpgradeType.Damage:
                iconName = "icon_damage";
                break;
            case BattleItemUpgradeManager.UpgradeType.FireDamage:
                iconName = "icon_firedamage";
                break;
            case BattleItemUpgradeManager.UpgradeType.Explosive:
                iconName = "icon_explosive";
                break;
            case BattleItemUpgradeManager.UpgradeType.Duration:
                iconName = "icon_preparetime";
                break;
            case BattleItemUpgradeManager.UpgradeType.LifeTime:
                iconName = "icon_preparetime";
                break;
            case BattleItemUpgradeManager.UpgradeType.FireDuration:
            case BattleItemUpgradeManager.UpgradeType.ReloadTime:
                iconName = "icon_preparetime";
                break;
            case BattleItemUpgradeManager.UpgradeType.MedkitRadius:
                iconName = "icon_radius";
                break;
            case BattleItemUpgradeManager.UpgradeType.Density:
                iconName = "icon_firedamage";
                break;
            case BattleItemUpgradeManager.UpgradeType.DensityAndHp:
                iconName = "icon_health";
                break;
            default:
                // An upgrade type not listed here throws, so any new type needs an icon mapping.
                throw new UnityException(upgradeType.ToString());
        }
        icon.sprite = charIconsHolder.GetSprite(iconName);
    }

    private void SetIconSprite(ParamType paramType)
    {
        string iconName;
        switch (paramType)
        {
            case ParamType.PrepareTime:
                iconName = "icon_preparetime";
                break;
            case ParamType.Radius:
                iconName = "icon_radius";
                break;
            case ParamType.Duration:
                iconName = "icon_preparetime";
                break;
            default:
                throw new UnityException(paramType.ToString());
        }
        icon.sprite = charIconsHolder.GetSprite(iconName);
    }

    /// <summary>
    /// Every text passed in must carry an OutlineV2 component, because each branch sets its outline
    /// colour through GetComponent.
    /// </summary>
    private void SetTextColor(TextV2 text, TextColor color)
    {
        switch (color)
        {
            case TextColor.Green:
                text.color = ColorGreen;
                text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
                break;
            case TextColor.Red:
                text.color = ColorRed;
                text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
                break;
            case TextColor.DarkGrayYelow:
                text.color = ColorDarkGray;
                text.GetComponent<OutlineV2>().EffectColor = ColorOutlineYellow;
                break;
            case TextColor.DarkGrayLightYellow:
                text.color = ColorDarkGray;
                text.GetComponent<OutlineV2>().EffectColor = ColorOutlineYellowLight;
                break;
            case TextColor.White:
            default:
                text.color = ColorWhite;
                text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
                break;
        }
    }

    /// <summary>
    /// nextValueOverride lets a different text slide onto the current value. If that text is empty,
    /// onComplete runs immediately and onCompleteIfNextValueNotEmpty is never called.
    /// </summary>
    public void AnimateUpgrade(Action onComplete, TextV2 nextValueOverride, Action onCompleteIfNextValueNotEmpty = null)
    {
        var nextValue = nextValueOverride != null ? nextValueOverride : this.nextValue;

        if (string.IsNullOrEmpty(nextValue.text))
        {
            onComplete();
            return;
        }

        // The local position is saved so the text can return to its place after it is moved in
        // world space.
        var nextValueOrigPos = nextValue.rectTransform.localPosition;
        // The text moves for 0.5 s, is cleared and put back, then the icon's lerp colour fades
        // from white to transparent white over 0.3 s.
        DOTween.Sequence().Append(nextValue.rectTransform.DOMove(currentValue.rectTransform.position, 0.5f).SetEase(Ease.InOutQuad))
            .AppendCallback(() =>
            {
                nextValue.text = string.Empty;
                nextValue.rectTransform.localPosition = nextValueOrigPos;
                // The flash material goes onto the icon only after the moved text has been
                // cleared.
                icon.material = materialWhite;
            })
            .Append(DOTween.To(() => Color.white,
                c => materialWhite.SetColor(idLerpColor, c),
                new Color32(255, 255, 255, 0),
                duration: .3f
            ))
            .AppendCallback(() =>
            {
                // The default material is restored before the callbacks, so they see the icon in
                // its normal state.
                icon.material = null;
                onComplete();
                if (onCompleteIfNextValueNotEmpty != null)
                    onCompleteIfNextValueNotEmpty();
            });
    }
}
