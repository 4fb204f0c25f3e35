/*
 * A menu section with one button and three localized labels. Awake forwards each button click to
 * ButtonClicked, and Start fills the labels through Refresh, which can be called again to reapply
 * the texts. Both unit labels get the same key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AutomaticUpgradeSection : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private TextV2 textAutomaticUpgradeUnitTop;
    [SerializeField]
    private TextV2 textAutomaticUpgradeUnitBottom;
    [SerializeField]
    private TextV2 textAutomaticUpgradeSmall;

    /// <summary>
    /// The no-op default handler lets the listener added in Awake raise the event without a null
    /// check when nobody has subscribed.
    /// </summary>
    public event Action ButtonClicked = () => { };

    //---
    private void Awake()
    {
        this.button.onClick.AddListener(() => { this.ButtonClicked(); });
    }

    private void Start()
    {
        this.Refresh();
    }

    public void Refresh()
    {
        this.textAutomaticUpgradeUnitTop.text = LocalizationManager.Instance.Get("gui.menu.upgrade.AutoUpgrd");
        this.textAutomaticUpgradeUnitBottom.text = LocalizationManager.Instance.Get("gui.menu.upgrade.AutoUpgrd");
        this.textAutomaticUpgradeSmall.text = LocalizationManager.Instance.Get("gui.menu.upgrade.AutomaticUpgradeSmall");
    }
}
