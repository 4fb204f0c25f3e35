/*
 * Shows a PVP window whose selector picks one of two sections from PVPManager's availability
 * state. Awake wires the OK and fullscreen close buttons, fills the localized texts and takes the
 * collected-units widget from its prefab instance, so it must run before Init. When fighting is
 * not available, Init also fills that widget with a progress count. OK passes control to the
 * bottom panel's authenticate-and-show PVP flow, and Hide tells PVPManager the menu was shown
 * before the base hide runs.
 */
using System;
using System.Linq;
using Regiment;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PVPAvailableMenu : WindowMenu
{
    [SerializeField] GreenButton buttonOk;
    [SerializeField] TextV2 textCaption;
    [SerializeField] TextV2 textDescription;
    [SerializeField] PrefabInstance prefabInstanceCollectUnits;
    [SerializeField] SectionSelector selector;

    CollectBigTextToUnlock collectBigTextToUnlock;

    protected override void Awake()
    {
        base.Awake();

        buttonOk.onClick.AddListener(OnButtonOkClicked);
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        textCaption.text = LocalizationManager.Instance.Get("menu.PVPAvailable.Caption");
        textDescription.text = LocalizationManager.Instance.Get("menu.PVPAvailable.Description");
        buttonOk.Text.text = LocalizationManager.Instance.Get("gui.menu.battleGui.fight");
        collectBigTextToUnlock = prefabInstanceCollectUnits.GetInstance<CollectBigTextToUnlock>();
    }

    public void Init()
    {
        var availableState = PVPManager.Instance.PVPAvailabilityState;
        if (availableState != PVPManager.PVPAvailability.FightAvailable)
        {
            // The limit is fixed at 4 here. Example: 2 units available for PVP gives the text
            // "2/4".
            var pvpUnitLimit = 4;
            var pvpSlots = UnitsManager.Instance.UnitsAvailableForPVP.Count();
            var message = string.Format("{0}/{1}", pvpSlots, pvpUnitLimit);
            collectBigTextToUnlock.Init("menu.CollectUnitsToUnlock", message);
        }

        // Section 1 is used only for FightAvailable; every other state shows section 0 with the
        // progress text filled above.
        selector.ActiveSectionIndex = (availableState == PVPManager.PVPAvailability.FightAvailable) ? 1 : 0;
    }

    void OnButtonOkClicked()
    {
        MenuManager.Instance.BottomButtonsPanel.AuthenticateAndShowPVPMenu();
    }

    public override void Hide()
    {
        PVPManager.Instance.OnPVPAvailableMenuShowed();
        base.Hide();
    }
}
