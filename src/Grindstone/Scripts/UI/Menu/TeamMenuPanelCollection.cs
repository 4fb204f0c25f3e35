/*
 * Builds the grid of unit buttons for available unselected units, followed by locked units
 * available to hire, and forwards every button click through UnitButtonClicked. RecreateButtons
 * destroys the grid's children and rebuilds both groups, and the whole panel is hidden when
 * neither group yields a button. Upgrade events and RefreshButtons only update buttons that
 * already exist. The tutorial buy-balloon flag of each button is checked again after rebuilds,
 * after refreshes and on balloon controller state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelCollection : MonoBehaviour
{
        [SerializeField]
        private TextV2 textCollection;
        [SerializeField]
        private UnitButton prefabUnitButton;
        [SerializeField]
        private GridLayoutGroupReverse gridButtons;
        /// <summary>
        /// Buttons created by the last rebuild, in creation order; lookups by unit id and balloon
        /// checks walk this list rather than the grid's children.
        /// </summary>
        private List<UnitButton> buttons = new List<UnitButton>();
        
        /// <summary>
        /// Buffer handed to GetLockedUnitsAvailableToHire on each rebuild instead of allocating a
        /// new list.
        /// </summary>
        private List<CreatureTemplate.CreatureType> unitsAvailableToHire = new List<CreatureTemplate.CreatureType>();

    /// <summary>
    /// Starts with an empty delegate so raising it needs no null check when nothing is subscribed.
    /// </summary>
    public event Action<UnitButton> UnitButtonClicked = delegate { };

    private void Awake()
    {
        textCollection.text = LocalizationManager.Instance.Get("gui.menu.team.collection.caption");

        // Subscriptions made here live as long as the panel object and are removed only in
        // OnDestroy, not when the panel is hidden.
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyTutorialBalloons;

        UnitUpgradeManager.Instance.UnitUpgraded += OnUnitUpgraded;
        BattleItemUpgradeManager.Instance.BattleItemUpgraded += OnBatteItemUpgraded;
    }

    private void OnDestroy()
    {
        if (MapController.Instance != null)
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyTutorialBalloons;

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
    /// Returns false when the upgraded unit has no button in this panel. Only the first button with
    /// a matching id is refreshed.
    /// </summary>
    private bool TryRefreshButton(CreatureTemplate.CreatureType creatureType)
    {
        var teamButton = buttons.FirstOrDefault(x => x.UnitId == creatureType);
        if (teamButton == null)
            return false;

        teamButton.Refresh();
        return true;
    }

    public void RecreateButtons()
        {
            // Unity's Destroy takes effect only at the end of the frame, so each old child is also
            // marked through an added DestroyListener right away.
            buttons.Clear();
            for (int i = 0; i < gridButtons.transform.childCount; i++)
            {
                var child = gridButtons.transform.GetChild(i);
                child.gameObject.AddComponent<DestroyListener>().MarkAsDestroyed();
                Destroy(child.gameObject);
            }

            var unitsForFreeToUse = UnitsManager.Instance.GetAvailableUnselectedUnits();
            // Free units come first with the light background, then hireable locked units with the
            // medium one; grid order follows these calls.
            CreateButtons(unitsForFreeToUse, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light);
            UnitsManager.Instance.GetLockedUnitsAvailableToHire(unitsAvailableToHire);
            CreateButtons(unitsAvailableToHire, UnitButton.ButtonType.AvailableToHire, UnitButton.BackgroundType.Medium);

            // With no buttons in either group the panel deactivates itself, and balloons are
            // checked only when it stays active.
            var needEnable = buttons.Count > 0;
            gameObject.SetActive(needEnable);

            if (needEnable)
                CheckBuyTutorialBalloons();
        }

        private void CreateButtons(IEnumerable<CreatureTemplate.CreatureType> creatures, UnitButton.ButtonType buttonType, UnitButton.BackgroundType background)
        {
            foreach (var unitId in creatures)
            {
                var button = Instantiate(prefabUnitButton);
                gridButtons.AddChildRenderOrderRightToLeft((RectTransform)button.transform);

                button.Init(unitId, buttonType, background, button.transform);
                // Buttons are not unsubscribed later; they are destroyed on the next rebuild
                // instead.
                button.Clicked += OnUnitButtonClicked;
                
                buttons.Add(button);
            }
        }
    
        private void CheckBuyTutorialBalloons()
        {
            foreach (var button in buttons)
            {
                var needShow = MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForHumanPerson(button.UnitId);
                button.CheckTutorialBuyBalloon(needShow);
            }
        }

        /// <summary>
        /// Updates the existing buttons in place without rebuilding, then re-evaluates the tutorial
        /// balloons.
        /// </summary>
        public void RefreshButtons()
    {
        foreach (var button in buttons)
            button.Refresh();

        CheckBuyTutorialBalloons();
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }
}
