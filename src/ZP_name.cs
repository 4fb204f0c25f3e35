/*
 * Shows the localized name of the page's unit, or clears the label when there is nothing to name.
 */
using UnityEngine;
using Types = CreatureTemplate;

public class ZP_name : ZombiepediaPageElement {
    [SerializeField]
    private TextV2 nameLabel;

    public override void Init(ZombiepediaInitInfo info) {
        base.Init(info);
        // The label is always assigned, so it is emptied rather than left holding earlier text.
        string unitName = string.Empty;
        // Debug mode, Unknown content or a None unit type each leave the name empty.
        if (!info.DebugFlag && info.ContentType != ZombiepediaPageContent.ContentType.Unknown && info.UnitType != Types.CreatureType.None)
            unitName = LocalizationManager.Instance.Get("zombiepedia.unit.name." + info.UnitType.ToString());
        nameLabel.text = unitName;
    }
}
