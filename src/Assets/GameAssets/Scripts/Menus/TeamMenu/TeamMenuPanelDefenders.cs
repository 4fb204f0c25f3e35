/*
 * Shows the battle deck: one UnitButton for each unit in UnitsManager's selected-for-battle list,
 * padded with empty placeholders, and re-raises button clicks as its own UnitButtonClicked event.
 * RecreateButtons rebuilds the row from scratch. RefreshButtons and the upgrade events only
 * refresh buttons that already exist. Upgrade events are subscribed in Awake and unsubscribed in
 * OnDestroy, so the singleton managers keep no handler once the panel is gone. After each rebuild
 * or full refresh, every button is told whether to show its tutorial upgrade balloon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelDefenders : MonoBehaviour
{
    private const int BalloonsHideOffset = 114;

    [SerializeField]
    private TextV2 textBattleDeck = null;
    [SerializeField]
    private UnitButton prefabUnitButton = null;
    [SerializeField]
    private HorizontalLayoutGroup groupButtons = null;
    [SerializeField]
    private Image prefabEmptyUnitPlace = null;

    /// <summary>
    /// Holds only real unit buttons, not the empty placeholders. Lookups, refreshes, glow and
    /// balloon checks all go through this list.
    /// </summary>
    private List<UnitButton> buttons = new List<UnitButton>();

    public event Action<UnitButton> UnitButtonClicked = a => { };

    void Awake()
    {
        textBattleDeck.text = LocalizationManager.Instance.Get("gui.menu.team.defenders.battleDeck");
        UnitUpgradeManager.Instance.UnitUpgraded += OnUnitUpgraded;
        BattleItemUpgradeManager.Instance.BattleItemUpgraded += OnBatteItemUpgraded;
    }

    void OnDestroy()
    {
        UnitUpgradeManager.Instance.UnitUpgraded -= OnUnitUpgraded;
        BattleItemUpgradeManager.Instance.BattleItemUpgraded -= OnBatteItemUpgraded;
    }

    private void OnBatteItemUpgraded(object sender, UnitUpgradeManager.UnitUpgradedEventArgs e)
    {
        TryRefreshButton(e.UnitId);
    }

    private void OnUnitUpgraded(object sender, UnitUpgradeManager.UnitUpgradedEventArgs e)
    {
        TryRefreshButton(e.UnitId);
    }

    /// <summary>
    /// Returns false when the upgraded unit is not in the current deck, so upgrades of other units
    /// are ignored.
    /// </summary>
    private bool TryRefreshButton(CreatureTemplate.CreatureType creatureType)
    {
        UnitButton button = buttons.FirstOrDefault(x => x.UnitId == creatureType);
        if (button == null)
        {
            return false;
        }

        button.Refresh();
        return true;
    }

    public void RecreateButtons()
    {
        buttons.Clear();

        // Unity's Destroy takes effect at the end of the frame, so childCount stays stable while
        // this loop runs.
        for (int i = 0; i < groupButtons.transform.childCount; i++)
        {
            Destroy(groupButtons.transform.GetChild(i).gameObject);
        }

        LayoutElement buttonLayoutElement = null;

        foreach (var unitId in UnitsManager.Instance.UnitsSelectedForBattle)
        {
            var button = Instantiate(prefabUnitButton);

            button.transform.SetParent(groupButtons.transform, false);

            if (buttonLayoutElement == null)
            {
                buttonLayoutElement = button.GetComponent<LayoutElement>();
            }

            button.Init(unitId, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light, button.transform, true);
            button.Clicked += OnUnitButtonClicked;
            buttons.Add(button);
        }

        // Pads the row to six slots. For example, four selected units leave two empty placeholder
        // images.
        for (int i = buttons.Count; i < 6; ++i)
        {
            var emptyImage = Instantiate(prefabEmptyUnitPlace);
            emptyImage.transform.SetParent(groupButtons.transform, false);
        }

        CheckUpgradeBalloons();
    }

    public void RefreshButtons()
    {
        foreach (var button in buttons)
        {
            button.Refresh();
        }

        CheckUpgradeBalloons();
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }

    public void SetUnitButtonsGlowEnabled(bool isEnabled)
    {
        foreach (var button in buttons)
        {
            button.SetGlowEnabled(isEnabled);
        }
    }

    /// <summary>
    /// For each unit id, asks the map's balloon controller whether a tutorial upgrade balloon is
    /// needed and passes the answer to the button.
    /// </summary>
    private void CheckUpgradeBalloons()
    {
        foreach (var button in buttons)
        {
            bool needBalloon = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForHumanPerson(button.UnitId);
            button.CheckTutorialUpgradeBalloon(needBalloon);
        }
    }
}
