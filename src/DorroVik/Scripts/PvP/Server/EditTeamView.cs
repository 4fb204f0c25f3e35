/*
 * Lets the player arrange the PVP deck on a grid of 16 cells, with one hire button for each unit
 * type available for PVP. It works on an unsaved copy of PVPManager's saved units and water. Awake
 * builds the cells and the water resource. Each switch of the menu to EditTeam runs Init, which
 * reloads the saved deck, rebuilds the buttons and shows the panel. Button and cell events place,
 * remove or move units, keeping UnsavedUnits, the water left, the button blocks and the save
 * button in step. The view hides when the menu switches to Leaderboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class EditTeamView : MonoBehaviour, WaterManager.IResourceDependant
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private WaterBar waterBar;
    [SerializeField] private TextV2 title;
    [SerializeField] private Button closeButton;
    [SerializeField] private TextV2 namePlate1;
    [SerializeField] private Button saveDeckButton;
    [SerializeField] private TextV2 namePlate2;
    [SerializeField] private PVPUnitsPanel unitsPanel;
    [SerializeField] private PVPMenuPlaceHolder placeHolder;
    [SerializeField] private WaitingIndicator indicator;
    [SerializeField] private PVPMenu menu;
    [SerializeField] private TextV2 namePlate3;
    [SerializeField] private TextV2 saveDeckButtonText;
    
    [SerializeField] private PVPHireButton pvpHireButtonProt;
    [SerializeField] private PVPUnitCell pvpUnitCellProt;
    [SerializeField] private GridLayoutGroup unitCellsGroup;
    [SerializeField] private MaterialGroupReplacer saveDeckButtonReplacer;
    [SerializeField] private Button fadeButton;

    /// <summary>
    /// Unsaved deck indexed by cell, with CreatureType.None marking an empty cell; Awake sizes it
    /// at 16 to match the cell count.
    /// </summary>
    public CreatureTemplate.CreatureType[] UnsavedUnits { get; private set; }
    /// <summary>
    /// Water left for the unsaved deck: placing a unit spends its water cost and removing it
    /// refunds that cost.
    /// </summary>
    public WaterManager.ResourceInfo UnsavedWater { get; private set; }

    public Button.ButtonClickedEvent OnFadeButtonClicked { get { return fadeButton.onClick; } }
    public Button.ButtonClickedEvent OnCloseButtonClicked { get { return closeButton.onClick; } }
    public Button.ButtonClickedEvent OnSaveDeckButtonClicked { get { return saveDeckButton.onClick; } }

    /// <summary>
    /// Cells in creation order, so a cell's index in this list is its slot in UnsavedUnits.
    /// </summary>
    private List<PVPUnitCell> cells = new List<PVPUnitCell>();
    private List<PVPHireButton> buttons = new List<PVPHireButton>();

    public void Init()
    {
        // Copies the saved deck into the existing array, so it relies on Awake having created the
        // array.
        for (var i = 0; i < PVPManager.Instance.SavedUnits.Length; i++)
        {
            UnsavedUnits[i] = PVPManager.Instance.SavedUnits[i];
        }
        UnsavedWater.Resource = PVPManager.Instance.SavedWater;
        // Buttons are rebuilt after the copy because each one is blocked when its unit already
        // sits in UnsavedUnits.
        RecreateUnitButtons();
        RefreshButtonBlockByWater();
        RefreshUnitsPositions();
    }

    private void RecreateUnitButtons()
    {
        DestroyUnitButtons();
        CreateUnitButtons();
        unitsPanel.RecreatePanels(buttons);
    }

    private void CreateUnitButtons()
    {
        var units = UnitsManager.Instance.UnitsAvailableForPVP.ToList();
        foreach (var type in units)
        {
            var button = Instantiate(pvpHireButtonProt);
            button.Init(type, placeHolder);
            button.SetUnit += OnSetUnit;
            button.ResetUnit += OnResetUnit;
            // Blocking a type already in the deck lets each unit type be placed at most once.
            button.BlockButtonByCell(UnsavedUnits.Contains(type));
            buttons.Add(button);
        }
    }

    private void DestroyUnitButtons()
    {
        foreach (var button in buttons)
        {
            Destroy(button.gameObject);
        }
        buttons.Clear();
    }

    private void RefreshButtonBlockByWater()
    {
        foreach (var button in buttons)
        {
            // A button is blocked when the unit's water cost exceeds the water left, e.g. cost 30
            // with 20 left.
            var cost = UnitsManager.Instance.GetUnitCost(button.ProvidedUnit).Water;
            button.BlockButtonByWater(cost > UnsavedWater.Resource);
        }
    }

    private void RefreshUnitsPositions()
    {
        for (var i = 0; i < UnsavedUnits.Length; i++)
        {
            if (UnsavedUnits[i] != CreatureTemplate.CreatureType.None)
            {
                cells[i].SetCell(UnsavedUnits[i], false);
            }
            else
            {
                cells[i].ResetCell();
            }
        }
    }

    public void OnResourcesChanged(int delta)
    {
        RefreshButtonBlockByWater();
        // The save button is usable only while some water is spent, that is, while the resource is
        // below its maximum.
        SaveButtonSetActive(UnsavedWater.MaxValue > UnsavedWater.Resource);
    }

    private void Awake()
    {
        title.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.editTeam");
        namePlate1.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.namePlate1");
        namePlate2.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.gpgLoginPlaceHolder");
        namePlate3.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.availableUnits");
        saveDeckButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.saveDeck");

        // The resource is built with this view as its dependant, and the water bar is bound to the
        // same instance that the handlers change.
        UnsavedWater = new WaterManager.ResourceInfo(this, 100, WaterManager.Resource.Water, PVPManager.Instance.SavedWater);
        UnsavedUnits = new CreatureTemplate.CreatureType[16];
        waterBar.Init(UnsavedWater);
        CreateUnitCells();

        menu.StateChanged += OnPVPMenuStateChanged;
    }

    private void OnDestroy()
    {
        menu.StateChanged -= OnPVPMenuStateChanged;
    }

    private void OnPVPMenuStateChanged(PVPMenu.MenuMode state, bool instantly)
    {
        switch (state)
        {
            case PVPMenu.MenuMode.EditTeam:
                Init();
                Show(instantly);
                break;
            case PVPMenu.MenuMode.Leaderboard:
                Hide(instantly);
                break;
        }
    }

    private void SaveButtonSetActive(bool active)
    {
        saveDeckButton.interactable = active;
        saveDeckButtonReplacer.enabled = !active;
    }

    private void OnSetUnit(CreatureTemplate.CreatureType creatureType, PVPUnitCell cell)
    {
        UnsavedUnits[cells.IndexOf(cell)] = creatureType;
        UnsavedWater.Resource -= UnitsManager.Instance.GetUnitCost(creatureType).Water;
        // Blocking the placed type's button stops a second placement; OnResetUnit unblocks it.
        buttons.First(x => x.ProvidedUnit == creatureType).BlockButtonByCell(true);
        // Saving is offered while any cell holds a unit.
        SaveButtonSetActive(UnsavedUnits.Any(x => x != CreatureTemplate.CreatureType.None));
    }

    private void OnResetUnit(CreatureTemplate.CreatureType creatureType, PVPUnitCell cell)
    {
        UnsavedUnits[cells.IndexOf(cell)] = CreatureTemplate.CreatureType.None;
        // Refunds exactly the cost charged in OnSetUnit, keeping the water in step with the deck.
        UnsavedWater.Resource += UnitsManager.Instance.GetUnitCost(creatureType).Water;
        buttons.First(x => x.ProvidedUnit == creatureType).BlockButtonByCell(false);
        SaveButtonSetActive(UnsavedUnits.Any(x => x != CreatureTemplate.CreatureType.None));
    }

    private void OnUpdateUnitCell(CreatureTemplate.CreatureType creatureType, PVPUnitCell sourceCell, PVPUnitCell destinationCell)
    {
        // Clearing the source before setting the destination keeps the unit when both cells are
        // the same; water does not change because the unit only moves.
        UnsavedUnits[cells.IndexOf(sourceCell)] = CreatureTemplate.CreatureType.None;
        UnsavedUnits[cells.IndexOf(destinationCell)] = creatureType;
    }

    private void CreateUnitCells()
    {
        // Sixteen cells, the same count as UnsavedUnits; each cell is passed its index i and
        // reports removals and moves back to this view.
        for (var i = 0; i < 16; i++)
        {
            var cell = Instantiate(pvpUnitCellProt, unitCellsGroup.transform, false);
            cell.Init(placeHolder, i, menu);
            cell.ResetUnit += OnResetUnit;
            cell.UpdateUnitCell += OnUpdateUnitCell;
            cells.Add(cell);
        }
    }

    private void Update()
    {
        if (placeHolder.SelectedUnit != CreatureTemplate.CreatureType.None)
        {
            // While a unit is being dragged, the placeholder follows the pointer in GUI-camera
            // world space with z fixed at 100.
            var position = MapController.Instance.GuiCamera.ScreenToWorldPoint(Input.mousePosition);
            position = new Vector3(position.x, position.y, 100);
            placeHolder.transform.position = position;
        }
    }

    private void Show(bool instantly)
    {
        // The object is activated when the fade starts and the buttons turn interactive at once;
        // the cell grid drops to -80 with 24-high cells, the layout LeaderboardView's fake grid
        // takes when it hides.
        canvasGroup.DOFade(1f, instantly ? 0f : 0.3f).OnStart(() => gameObject.SetActive(true));
        saveDeckButton.interactable = true;
        closeButton.interactable = true;
        fadeButton.interactable = true;
        ((RectTransform)unitCellsGroup.transform).DOAnchorPosY(-80, instantly ? 0f : 0.3f);
        DOTween.To(() => unitCellsGroup.cellSize,
            newCellSize => unitCellsGroup.cellSize = newCellSize,
            new Vector2(56, 24),
            instantly ? 0f : 0.3f);
    }

    private void Hide(bool instantly)
    {
        // Deactivation waits until the fade tween is killed; the grid returns to -71 with 8-high
        // cells, matching LeaderboardView.Show.
        canvasGroup.DOFade(0f, instantly ? 0f : 0.3f).OnKill(() => gameObject.SetActive(false));
        saveDeckButton.interactable = false;
        closeButton.interactable = false;
        fadeButton.interactable = false;
        ((RectTransform)unitCellsGroup.transform).DOAnchorPosY(-71, instantly ? 0f : 0.3f);
        DOTween.To(() => unitCellsGroup.cellSize,
            newCellSize => unitCellsGroup.cellSize = newCellSize,
            new Vector2(56, 8),
            instantly ? 0f : 0.3f);
    }
}
