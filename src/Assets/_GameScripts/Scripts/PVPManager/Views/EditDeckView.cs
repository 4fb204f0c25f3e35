/*
 * Lets the player build a PVP deck by dragging units from hire buttons onto a 16-cell grid, within
 * a water budget of 100. As mediator it receives drag and click events from cells and hire
 * buttons. It keeps Deck (entries found by creature type, positioned by cell index) in step with
 * the cells, spends or refunds each unit's cost, and blocks hire buttons for placed or
 * unaffordable units. Showing backs up Deck and fills the grid from it; closing restores the
 * backup, and saving copies Deck into PVPManager. Hiding returns the pooled buttons, clears the
 * cells and refills the water.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EditDeckView : ViewColleague, IEditDeckMediator, WaterManager.IResourceDependant
{
	public List<PVPUnit> Deck { get; private set; }

	/// <summary>
	/// The cells are created once in Awake; a cell's index in cells is the Position stored in each
	/// PVPUnit.
	/// </summary>
	private const int TotalCellsNumber = 16;

	private List<PVPHireButton> activeButtons = new List<PVPHireButton>();
	private List<PVPUnitCell> cells = new List<PVPUnitCell>();

	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private GridLayoutGroup leftGroup;
	[SerializeField] private GridLayoutGroup rightGroup;
	[SerializeField] private RectTransform leftGroupRect;
	[SerializeField] private RectTransform rightGroupRect;
	[SerializeField] private RectTransform leftGroupDestWorldPosition;
	[SerializeField] private RectTransform rightGroupDestWorldPosition;
	[SerializeField] private Button saveDeckButton;
	[SerializeField] private Button fullScreenCloseButton;
	[SerializeField] private Button closeButton;
	[SerializeField] private TextV2 titleText;
	[SerializeField] private TextV2 text1;
	[SerializeField] private TextV2 saveDeckButtonText;
	[SerializeField] private TextV2 availableUnitsText;
	[SerializeField] private WaterBar waterBar;
	[SerializeField] private PVPMenuPlaceHolder placeHolder;
	[SerializeField] private PVPUnitCell pvpUnitCellProt;
	[SerializeField] private MaterialGroupReplacer saveDeckButtonReplacer;
	[SerializeField] private PVPUnitsPanelsController pvpUnitsPanelsController;
	[SerializeField] private PVPHireButtonsPool pvpHireButtonsPool;

	/// <summary>
	/// The cell under the pointer at the previous OnDrag call, used to undo its preview or
	/// highlight when the pointer moves on.
	/// </summary>
	private PVPUnitCell oldCell;
	private Sequence sequence;
	private WaterManager.ResourceInfo waterInfo;
	/// <summary>
	/// A copy of Deck taken when showing starts; the close buttons put it back.
	/// </summary>
	private List<PVPUnit> backupedDeck;

	private void Awake()
	{
		saveDeckButton.onClick.AddListener(delegate
		{
			// Stores a copy, so later edits in this view leave the saved deck alone.
			PVPManager.Instance.PVPDeck = new List<PVPUnit>(Deck);
			PVPManager.Instance.NeedSendDeck = true;
			Mediator.SaveDeck();
		});
		Action closeAction = delegate
		{
			// Before any show backupedDeck is null, and UpdateDeck then keeps the current Deck.
			UpdateDeck(backupedDeck);
			Mediator.CancelSaveDeck();
		};
		fullScreenCloseButton.onClick.AddListener(closeAction.Invoke);
		closeButton.onClick.AddListener(closeAction.Invoke);
		titleText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.editDeck");
		text1.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.editDeckView.text1");
		availableUnitsText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.editDeckView.availableUnits");
		saveDeckButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.editDeckView.saveDeck");

		// Water starts full at 100; each placed unit lowers it by its cost.
		waterInfo = new WaterManager.ResourceInfo(this, maxValue: 100, type: WaterManager.Resource.Water, startingResource: 100);
		waterBar.Init(waterInfo);

		Deck = new List<PVPUnit>();
		for (int i = 0; i < TotalCellsNumber; i++)
		{
			// Columns 0 and 1 of each row of four go to the left group and columns 2 and 3 to the
			// right, e.g. index 5 goes left and index 6 goes right.
			PVPUnitCell cell = Instantiate(pvpUnitCellProt, i % 4 == 0 || i % 4 == 1 ? leftGroup.transform : rightGroup.transform, false);
			cell.Init(this);
			cells.Add(cell);
		}
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref sequence);
	}

	public void UpdateDeck(List<PVPUnit> deck)
	{
		// A null deck is ignored; otherwise the list is taken by reference, not copied.
		if (deck != null)
			Deck = deck;
	}

	public override void Show(float duration)
	{
		TweenUtils.KillAndNull(ref sequence);
		// OnStartShow runs when the tween starts, so the grid is filled as the animation begins.
		sequence = DOTween.Sequence().OnStart(() => { OnStartShow(); });
		sequence.Append(DOTween.To(() => leftGroup.cellSize, newSize => leftGroup.cellSize = newSize, new Vector2(56, 24), duration));
		sequence.Join(DOTween.To(() => rightGroup.cellSize, newSize => rightGroup.cellSize = newSize, new Vector2(56, 24), duration));
		sequence.Join(leftGroupRect.DOAnchorPos(new Vector2(-112, 48), duration));
		sequence.Join(rightGroupRect.DOAnchorPos(new Vector2(112, 48), duration));
		sequence.Join(canvasGroup.DOFade(1, duration));
		sequence.OnComplete(() => { OnCompleteShow(); });
		sequence.OnKill(() => { sequence = null; });
	}

	public override void Hide(float duration)
	{
		TweenUtils.KillAndNull(ref sequence);
		sequence = DOTween.Sequence().OnStart(() => { OnStartHide(); });
		sequence.Append(DOTween.To(() => leftGroup.cellSize, newSize => leftGroup.cellSize = newSize, new Vector2(56, 8), duration));
		sequence.Join(DOTween.To(() => rightGroup.cellSize, newSize => rightGroup.cellSize = newSize, new Vector2(56, 8), duration));
		// The hidden position comes from the world positions of the two marker transforms, while
		// the instant Hide uses fixed anchored positions.
		sequence.Join(leftGroupRect.DOMove(leftGroupDestWorldPosition.position, duration));
		sequence.Join(rightGroupRect.DOMove(rightGroupDestWorldPosition.position, duration));
		sequence.Join(canvasGroup.DOFade(0, duration));
		sequence.OnComplete(() => { OnCompleteHide(); });
		sequence.OnKill(() => { sequence = null; });
	}

	public override void Show()
	{
		OnStartShow();

		leftGroup.cellSize = new Vector2(56, 24);
		rightGroup.cellSize = new Vector2(56, 24);
		leftGroupRect.anchoredPosition = new Vector2(-112, 48);
		rightGroupRect.anchoredPosition = new Vector2(112, 48);
		canvasGroup.alpha = 1;

		OnCompleteShow();
	}

	public override void Hide()
	{
		OnStartHide();

		leftGroup.cellSize = new Vector2(56, 8);
		rightGroup.cellSize = new Vector2(56, 8);
		leftGroupRect.anchoredPosition = new Vector2(-92, 14);
		rightGroupRect.anchoredPosition = new Vector2(156, 62);
		canvasGroup.alpha = 0;

		OnCompleteHide();
	}

	private void OnStartShow()
	{
		// Holds a high frame rate for the animation; OnCompleteShow releases it.
		FpsManager.Instance.PushHighFps(GetType().Name);
		gameObject.SetActive(true);

		// Water is full here, either from Awake or from the refill in the last hide. Replaying the
		// deck below leaves the maximum minus the deck's total cost, e.g. units costing 30 and 20
		// leave 50.
		backupedDeck = new List<PVPUnit>(Deck);

		foreach (CreatureTemplate.CreatureType unitType in UnitsManager.Instance.UnitsAvailableForPVP)
		{
			PVPHireButton hireButton = pvpHireButtonsPool.Get();
			hireButton.SetValue(unitType, this);
			activeButtons.Add(hireButton);
		}

		pvpUnitsPanelsController.FillPanels(activeButtons);

		foreach (PVPUnit unit in Deck)
			SetUnitOnPosition(unit.CreatureType, cells[unit.Position]);

		CheckSaveDeckButtonActivating();
	}

	private void OnCompleteShow()
	{
		FpsManager.Instance.PopFps(GetType().Name);

		// Cells are unlocked only once showing finishes, and OnStartHide locks them again.
		foreach (PVPUnitCell cell in cells)
			cell.Lock(false);
	}

	private void OnStartHide()
	{
		FpsManager.Instance.PushHighFps(GetType().Name);
		foreach (PVPUnitCell cell in cells)
			cell.Lock(true);
	}

	private void OnCompleteHide()
	{
		FpsManager.Instance.PopFps(GetType().Name);
		foreach (PVPUnitCell cell in cells)
			cell.SetValue(CreatureTemplate.CreatureType.None, false);
		foreach (PVPHireButton activeButton in activeButtons)
			pvpHireButtonsPool.ReturnObject(activeButton);
		activeButtons.Clear();
		pvpUnitsPanelsController.EmptyPanels();
		// Refills the budget so the next show deducts the deck costs from a full bar.
		waterInfo.Resource = waterInfo.MaxValue;
		CheckSaveDeckButtonActivating();

		gameObject.SetActive(false);
	}

	void IEditDeckMediator.OnBeginDrag(EditDeckColleague from)
	{
		FpsManager.Instance.PushHighFps(GetType().Name);
		// Dragging from a cell empties it on screen, but its unit stays in Deck until the drop
		// decides where it goes.
		PVPUnitCell cell = from as PVPUnitCell;
		if (cell != null)
		{
			placeHolder.SetValue(cell.CreatureType);
			cell.SetValue(CreatureTemplate.CreatureType.None, false);
		}
		else
		{
			PVPHireButton button = from as PVPHireButton;
			if (button != null)
				placeHolder.SetValue(button.ProvidedUnit);
		}
	}

	void IEditDeckMediator.OnDrag(EditDeckColleague to)
	{
		// The placeholder follows the pointer through the GUI camera, with its depth fixed at 100.
		Vector3 worldPosition = MapController.Instance.GuiCamera.ScreenToWorldPoint(Input.mousePosition);
		worldPosition = new Vector3(worldPosition.x, worldPosition.y, 100);
		placeHolder.transform.position = worldPosition;

		PVPUnitCell newCell = to as PVPUnitCell;
		// Acts only when the pointer enters a different cell or leaves one.
		if (oldCell != newCell)
		{
			if (newCell == null)
			{
				placeHolder.gameObject.SetActive(true);
			}
			else if (newCell.IsCellOccupied)
			{
				placeHolder.gameObject.SetActive(true);
				newCell.MaterialReplacer.enabled = true;
			}
			else
			{
				// An empty cell shows a fake preview of the dragged unit in place of the
				// placeholder, while an occupied cell is highlighted and keeps the placeholder.
				placeHolder.gameObject.SetActive(false);
				newCell.SetValue(placeHolder.SelectedUnit, true);
			}

			if (oldCell != null)
			{
				// Leaving a cell removes its fake preview, or its highlight if it holds a real
				// unit.
				if (oldCell.IsFakeOccupation)
					oldCell.SetValue(CreatureTemplate.CreatureType.None, false);
				else
					oldCell.MaterialReplacer.enabled = false;
			}
			oldCell = newCell;
		}
	}

	void IEditDeckMediator.OnEndDrag(EditDeckColleague from, EditDeckColleague to)
	{
		// Releases the high frame rate pushed in OnBeginDrag.
		FpsManager.Instance.PopFps(GetType().Name);
		PVPUnitCell fromCell = from as PVPUnitCell;
		if (fromCell != null)
		{
			PVPUnitCell toCell = to as PVPUnitCell;
			if (toCell == null)
			{
				// Dropping a grid unit outside every cell removes it from Deck and refunds its
				// cost.
				HandlyResetUnitFromPosition(placeHolder.SelectedUnit);
			}
			else
			{
				// A real occupant is evicted and refunded; a fake preview is simply overwritten.
				if (toCell.IsCellOccupied && !toCell.IsFakeOccupation)
				{
					HandlyResetUnitFromPosition(toCell.CreatureType);
					toCell.MaterialReplacer.enabled = false;
				}

				toCell.SetValue(placeHolder.SelectedUnit, false);
				// A move replaces the Deck entry with the new position and leaves the water
				// unchanged, since the cost was spent when the unit was first placed.
				HandlyUpdateUnitPosition(placeHolder.SelectedUnit, cells.IndexOf(toCell));
			}
		}
		PVPHireButton hireButton = from as PVPHireButton;
		if (hireButton != null)
		{
			PVPUnitCell toCell = to as PVPUnitCell;
			// A hire button dropped outside the grid changes nothing.
			if (toCell != null)
			{
				if (toCell.IsCellOccupied && !toCell.IsFakeOccupation)
				{
					HandlyResetUnitFromPosition(toCell.CreatureType);
					toCell.MaterialReplacer.enabled = false;
				}

				toCell.SetValue(placeHolder.SelectedUnit, false);
				HandlySetUnitOnPosition(placeHolder.SelectedUnit, toCell);
				// Marks the button as blocked by a placed unit; removing that unit unblocks it
				// through BlockButtonByCell.
				hireButton.BlockButtonByCell(true);
			}
		}

		placeHolder.SetValue(CreatureTemplate.CreatureType.None);
	}

	void IEditDeckMediator.OnClick(EditDeckColleague from)
	{
		PVPUnitCell cell = from as PVPUnitCell;
		if (cell != null)
		{
			// The clicked cell's type must be in Deck, because First throws when nothing matches.
			HandlyResetUnitFromPosition(cell.CreatureType);
			cell.SetValue(CreatureTemplate.CreatureType.None, false);
		}
	}

	private void HandlySetUnitOnPosition(CreatureTemplate.CreatureType creatureType, PVPUnitCell pvpUnitCell)
	{
		// Cell indices 0 to 15 fit in the byte position.
		Deck.Add(new PVPUnit(creatureType, (byte)cells.IndexOf(pvpUnitCell)));
		SetUnitOnPosition(creatureType, pvpUnitCell);
	}

	private void SetUnitOnPosition(CreatureTemplate.CreatureType creatureType, PVPUnitCell pvpUnitCell)
	{
		pvpUnitCell.SetValue(creatureType, false);
		UpdateWaterAmount(-UnitsManager.Instance.GetUnitCost(creatureType).Amount);
		BlockButtonByCell(creatureType, true);
		CheckSaveDeckButtonActivating();
	}

	private void HandlyResetUnitFromPosition(CreatureTemplate.CreatureType creatureType)
	{
		// Removes the first entry of that type; First throws if Deck has none.
		Deck.Remove(Deck.First(x => x.CreatureType == creatureType));
		UpdateWaterAmount(UnitsManager.Instance.GetUnitCost(creatureType).Amount);
		BlockButtonByCell(creatureType, false);
		CheckSaveDeckButtonActivating();
	}

	private void UpdateWaterAmount(int delta)
	{
		waterInfo.Resource += delta;
	}

	private void BlockButtonByCell(CreatureTemplate.CreatureType creatureType, bool block)
	{
		// Types with no active button are skipped.
		PVPHireButton button = activeButtons.FirstOrDefault(x => x.ProvidedUnit == creatureType);
		if (button != null)
			button.BlockButtonByCell(block);
	}

	private void CheckSaveDeckButtonActivating()
	{
		// Save is interactable only with at least one unit; the replacer is switched on while the
		// deck is empty.
		saveDeckButtonReplacer.enabled = Deck.Count <= 0;
		saveDeckButton.interactable = Deck.Count > 0;
	}

	private void HandlyUpdateUnitPosition(CreatureTemplate.CreatureType creatureType, int position)
	{
		PVPUnit unit = new PVPUnit(creatureType, (byte)position);

		// Removing and then re-adding puts the moved unit at the end of Deck.
		Deck.Remove(Deck.First(x => x.CreatureType == creatureType));
		Deck.Add(unit);
	}

	void WaterManager.IResourceDependant.OnResourcesChanged(int delta)
	{
		foreach (PVPHireButton hireButton in activeButtons)
			hireButton.BlockButtonByWater(waterInfo.Resource < hireButton.UnitCost);
	}
}
