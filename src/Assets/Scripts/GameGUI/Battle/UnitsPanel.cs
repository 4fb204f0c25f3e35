using System;
using System.Collections.Generic;
using UnityEngine;

// The hire panel of the battle HUD: a card for each unit and battle item the player took into the battle.
// A unit card hires at the bus door; an item card is dragged to the road and dropped there.
public class UnitsPanel : MonoBehaviour
{
    [SerializeField] private UnitHireButton unitButtonPrefab;
    [SerializeField] private ActionHireButton actionButtonPrefab;
    [SerializeField] private Transform buttonsParent;
    [SerializeField] private DropAreaViewer dropAreaViewer;
    [SerializeField] private SpriteHolder actionSprites;

    private readonly List<CommonHireButton> buttons = new List<CommonHireButton>();

    public event Action<CreatureTemplate.CreatureType> UnitHired = t => { };

    public void Init(IEnumerable<CreatureTemplate.CreatureType> units, CooldownManager cooldownManager)
    {
        dropAreaViewer.Hide();
        foreach (var unitId in units)
        {
            if (UnitsManager.IsHumanItem(unitId) || UnitsManager.IsSpawnByDropAreaUnit(unitId))
            {
                ActionHireButton actionButton = Instantiate(actionButtonPrefab, buttonsParent, false);
                actionButton.InitAction(unitId, dropAreaViewer, cooldownManager, actionSprites.GetSprite(unitId.ToString()));
                actionButton.ActionHired += OnActionHired;
                buttons.Add(actionButton);
            }
            else
            {
                UnitHireButton unitButton = Instantiate(unitButtonPrefab, buttonsParent, false);
                unitButton.Init(unitId);
                unitButton.Hired += b => UnitHired(b.UnitId);
                buttons.Add(unitButton);
            }
        }
    }

    public CommonHireButton FindButton(CreatureTemplate.CreatureType unitId)
    {
        return buttons.Find(b => b.UnitId == unitId);
    }

    private void OnActionHired(ActionHireButton button, Vector3 position)
    {
        Events.Instance.RaiseActionHired(button.UnitId);
        GameController.Instance.CooldownManager.UpdateLastCallTime(button.UnitId);
        HumanSpawner.Instance.SpawnAction(button.UnitId, position);
        UnitHired(button.UnitId);
    }
}
