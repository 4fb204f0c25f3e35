using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One page of the hire buttons in the PVP deck editor.
/// </summary>
public class PVPUnitsPanel : MonoBehaviour
{
    [SerializeField]
    private Transform buttonsGroup;
    [SerializeField]
    private int capacity = 8;

    private List<PVPHireButton> buttons = new List<PVPHireButton>();

    public bool TryAddButton(PVPHireButton button)
    {
        if (buttons.Count >= capacity)
        {
            return false;
        }

        button.transform.SetParent(buttonsGroup, false);
        buttons.Add(button);
        return true;
    }

    /// <summary>The older edit team screen puts all its hire buttons on this one panel.</summary>
    public void RecreatePanels(List<PVPHireButton> newButtons)
    {
        Reset();
        foreach (var button in newButtons)
        {
            button.transform.SetParent(buttonsGroup, false);
            buttons.Add(button);
        }
    }

    public void Reset()
    {
        buttons.Clear();
    }
}
