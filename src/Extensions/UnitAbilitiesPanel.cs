/*
 * Rebuilds a row of ability buttons for one unit and relays balloon closing between the buttons
 * and the owner. Each button's close request is forwarded through RequestCloseBalloons, and
 * CloseBalloons tells every current button to close its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAbilitiesPanel : MonoBehaviour
{
    [SerializeField]
    private UnitAbilityButton buttonPrefab;

    public event Action RequestCloseBalloons = delegate { };

    private List<UnitAbilityButton> buttons = new List<UnitAbilityButton>();

    public void Refresh(CreatureTemplate.CreatureType unitId)
    {
        // Unity destroys the old children at frame end, so they coexist with the new buttons until
        // then; clearing the list keeps CloseBalloons to the new buttons.
        for (int i = 0; i < transform.childCount; i++)
            Destroy(transform.GetChild(i).gameObject);

        var abilities = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unitId))
            .ToList();

        buttons.Clear();
        foreach (var a in abilities)
        {
            var button = Instantiate(buttonPrefab, transform, worldPositionStays: false);
            button.Setup(a);
            button.RequestCloseBalloons += RaiseRequstCloseBalloons;
            buttons.Add(button);
        }
    }

    private void RaiseRequstCloseBalloons()
    {
        RequestCloseBalloons();
    }

    public void CloseBalloons()
    {
        foreach (var btn in buttons)
            btn.CloseBalloonInfoMessage();
    }
}
