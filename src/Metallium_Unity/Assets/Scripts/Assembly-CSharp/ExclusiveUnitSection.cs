/*
 * A button section whose sprites and texts depend on a SectionType. Refresh records the type and
 * looks up the matching SpriteState in the serialized list. It applies those sprites to the
 * button, then fills the two labels from localization keys chosen by the type and by Options.
 * Clicks are forwarded through ButtonClicked with the section itself, so one handler can serve
 * several sections and read CurrentSectionType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ExclusiveUnitSection : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private TextV2 textExclusiveUnit;
    [SerializeField]
    private TextV2 textExclusiveSmall;
    [SerializeField]
    private List<SectionToSprites> sprites;

    public event Action<ExclusiveUnitSection> ButtonClicked = (a) => { };

    /// <summary>
    /// Inspector-edited pairing of a section type with the button's sprite states; Refresh uses the
    /// first entry whose Section matches.
    /// </summary>
    [Serializable]
    private class SectionToSprites
    {
        [SerializeField]
        private SectionType section;
        [SerializeField]
        private SpriteState sprites;
        public SectionType Section { get => this.section; }
        public SpriteState Sprites { get => this.sprites; }
    }

    public enum SectionType
    {
        None,
        ShopBundle,
        Event,
    }

    public class Options
    {
        public bool AvailableByCoins { get; set; }
    }

    public SectionType CurrentSectionType { get; private set; }

    //---
    private void Awake()
    {
        this.button.onClick.AddListener(() => { this.ButtonClicked(this); });
    }

    public void Refresh(SectionType sectionType, Options options = null)
    {
        this.CurrentSectionType = sectionType;

        // A null options acts as AvailableByCoins false, which selects the notHave description for
        // ShopBundle.
        if (options == null)
            options = new Options();

        // Duplicate entries resolve to the first one. A missing entry throws after
        // CurrentSectionType is already updated but before the button or labels change.
        var section = this.sprites.FirstOrDefault(f => f.Section == sectionType);
        if (section == null)
        {
            throw new Exception("SectionToSprites not found for section: " + sectionType);
        }
        // The highlighted sprite becomes the resting image, and SetNativeSize resizes the button
        // to it. The full SpriteState then drives the transition sprites.
        this.button.image.sprite = section.Sprites.highlightedSprite;
        this.button.image.SetNativeSize();
        this.button.spriteState = section.Sprites;

        switch (sectionType)
        {
            case SectionType.ShopBundle:
                var descrKey = options.AvailableByCoins ? "gui.menu.upgrade.SmallExclusiveDescr.coins.have" : "gui.menu.upgrade.SmallExclusiveDescr.coins.notHave";
                this.textExclusiveSmall.text = LocalizationManager.Instance.Get(descrKey);
                this.textExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.upgrade.exclusiveUnit");
                break;
            case SectionType.Event:

                // The Event title switches to its Xmas variant when the weekly event manager
                // reports Xmas time; the description key is the same in both cases.
                this.textExclusiveUnit.text = WeeklyEventManager.Instance.ItsTimeToXmas() ? LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitTitleXmas") : LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitTitle");
                this.textExclusiveSmall.text = LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitDescr");
                break;
            // None lands here and throws even if it has a sprite entry, after the sprites were
            // already applied.
            default:
                throw new Exception("Unexpected section: " + sectionType);
        }
    }
}
