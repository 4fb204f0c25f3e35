/*
 * A card button that lets the player place an action on the field in two ways: drag out of the
 * button and release, or tap the button and then press and release on the field. The state field
 * moves from None to WaitingTouchDownOnRoad on a tap, or to Drag when the pointer leaves the
 * pressed button; from Drag a release sends ActionHired with the drop area's final position and
 * returns to None. SetState is the only place that blocks the camera scroller, shows or hides the
 * DropAreaViewer and refreshes the vertical offset. InitAction must run first, since it sets the
 * viewer, the raycast buffers and the tutorial subscription that OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Data.Common;

public class ActionHireButton : CommonHireButton
{
    private enum Mode
    {
        BattleItem,
        BillShoot
    }

    enum HireState
    {
        None,
        Drag,
        WaitingTouchDownOnRoad
    }

    /// <summary>
    /// Starts with an empty handler, so HireAction can raise the event without a null check.
    /// </summary>
    public event Action<ActionHireButton, Vector3> ActionHired = (ActionHireButton a, Vector3 b) => { };
    private DropAreaViewer dropAreaViewer;
    private HireState state;
    /// <summary>
    /// These two objects are created once in CommonInit and reused by every IsMouseOverButton call.
    /// </summary>
    private PointerEventData eventData;
    private List<RaycastResult> raycastResults;

    public void InitBillShoot(DropAreaViewer dropAreaViewer)
    {
    }

    /// <summary>
    /// Only item_grenade gets a cost built here, from the weekly event's rage config; every other
    /// unit passes a null cost to InitCard. SetState is forced because state already defaults to
    /// None, and without force the None branch would not run.
    /// </summary>
    public void InitAction(CreatureTemplate.CreatureType unitId, DropAreaViewer dropAreaViewer, CooldownManager cooldownManager, Sprite sprite)
    {
        CommonInit(dropAreaViewer);
        CreatureTemplate.CostInfo cost = null;

        if (unitId == CreatureTemplate.CreatureType.item_grenade)
        {
            cost = new CreatureTemplate.CostInfo(0, WeeklyEventManager.Config.Rage.GrenadeCost);
        }

        InitCard(unitId, cooldownManager, sprite, cost);
        SetState(HireState.None, true);
    }

    private void CommonInit(DropAreaViewer dropAreaViewer)
    {
        this.dropAreaViewer = dropAreaViewer;
        eventData = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();
        CheckInteractable = false;
        Events.Instance.TutorialUIActiveChanging += OnTutorialUIActiveChanging;
    }

    /// <summary>
    /// Raycasts all UI under the mouse and returns true only when a hit is exactly this button's
    /// own GameObject; a hit on a child object does not count.
    /// </summary>
    private bool IsMouseOverButton()
    {
        eventData.position = Input.mousePosition;
        EventSystem.current.RaycastAll(eventData, raycastResults);
        foreach (RaycastResult raycast in raycastResults)
        {
            if (raycast.gameObject != null && raycast.gameObject == gameObject)
            {
                return true;
            }
        }
        return false;
    }

    protected override void Update()
    {
        base.Update();        
        switch (state)
        {
            case HireState.WaitingTouchDownOnRoad:
                // While waiting, a press anywhere off the button starts the drag. A press on the
                // button is left to OnPointerUp, which cancels the waiting state.
                if (Input.GetMouseButtonDown(0))
                {
                    if (!IsMouseOverButton())
                        SetState(HireState.Drag, false);
                }
                break;
            case HireState.Drag:
                // Update and OnPointerUp both handle a Drag release. Whichever runs first sets
                // None, so the other no longer takes the Drag branch and the hire is raised once.
                if (Input.GetMouseButtonUp(0))
                {
                    HireAction(dropAreaViewer.GetFinalPosition());
                    SetState(HireState.None, false);
                }
                break;
        }
    }

    private void OnTutorialUIActiveChanging()
    {
        // Calls the base release directly, skipping this class's OnPointerUp, so no hire is raised
        // when tutorial UI changes.
        base.OnPointerUp();
        SetState(HireState.None, false);
    }

    protected override void OnPointerUp()
    {
        base.OnPointerUp();
        switch (state)
        {
            case HireState.WaitingTouchDownOnRoad:
                //exit from state after click, without dragging to drop area
                if (PointerInside)
                {
                    SetState(HireState.None, false);
                }
                break;

            case HireState.None:
                if (PointerInside)
                {
                    SetState(HireState.WaitingTouchDownOnRoad, false);
                }
                break;

            case HireState.Drag:
                HireAction(dropAreaViewer.GetFinalPosition());
                SetState(HireState.None, false);
                break;
        }
    }

    /// <summary>
    /// Dragging out of the button while it is still pressed goes straight to Drag, without the
    /// waiting state.
    /// </summary>
    protected override void OnPointerExit()
    {
        base.OnPointerExit();
        if (state == HireState.None && IsPressed)
        {
            SetState(HireState.Drag, false);
        }
    }

    private void HireAction(Vector3 pos)
    {
        // A release is dropped without an event if the drop area is hidden or the card can't be
        // bought.
        if (!dropAreaViewer.IsVisible || !CanBuyCard()) return;
        ActionHired(this, pos);
    }

    private void OnDestroy()
    {
        Events.Instance.TutorialUIActiveChanging -= OnTutorialUIActiveChanging;
    }

    /// <summary>
    /// Does nothing while GameController.Instance is null, and ignores a repeat of the current
    /// state unless forced. Only the None branch null-checks the scroller and the viewer.
    /// </summary>
    private void SetState(HireState state, bool force = false)
    {
        if (GameController.Instance == null)
        {
            return;
        }

        if(this.state == state && !force)
        {
            return;
        }
        this.state = state;
        switch (state)
        {
            case HireState.None:
                {
                    if (GameController.Instance != null && GameController.Instance.Scroller != null)
                    {
                        GameController.Instance.Scroller.IsBlocked = false;
                    }
                    if (dropAreaViewer != null)
                    {
                        dropAreaViewer.Hide();
                    }
                    break;
                }
            case HireState.Drag:
                {
                    GameController.Instance.Scroller.IsBlocked = true;
                    // CanBuyCard is passed as a method, not a value, so the viewer can query it
                    // again later.
                    dropAreaViewer.Show(UnitId, CanBuyCard);
                    break;
                }
            case HireState.WaitingTouchDownOnRoad:
                {
                    GameController.Instance.Scroller.IsBlocked = true;
                    dropAreaViewer.Hide();
                    break;
                }
        }
        UpdateOffset();
    }

    protected override void UpdateOffset()
    {
        float verOffset = 0;
        // The card sits at 0 only when idle, unpressed and affordable. Being pressed, dragging,
        // waiting or unaffordable shifts it to -8.
        if (state == HireState.None && !IsPressed && CanBuyCard())
            verOffset = 0;
        else
            verOffset = -8;
        SetOffsetY(verOffset);
    }

    public override void CancelAction()
    {
        base.CancelAction();
        SetState(HireState.None, false);
    }
}
