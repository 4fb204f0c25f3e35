/*
 * Lists units the player has not found yet, grouped into one TeamMenuPanelNeedRank row per
 * required player rank. RecreateButtons has UnitsManager fill the rank-to-units map, destroys the
 * old rows and builds new ones. Every row's button clicks are forwarded through UnitButtonClicked.
 * The panel is shown only when IsHidden is false and at least one rank group exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelNotFound : MonoBehaviour
{
    [SerializeField]
    private UnitButton prefabUnitButton = null;
    [SerializeField]
    private TeamMenuPanelNeedRank prefabTeamMenuPanelNeedRank = null;
    [SerializeField]
    private VerticalLayoutGroup groupRowsNeedRank = null;

    public event Action<UnitButton> UnitButtonClicked = a => { };

    /// <summary>
    /// SortedList keeps its keys ascending, so rows appear from the lowest required rank to the
    /// highest.
    /// </summary>
    private SortedList<int, List<CreatureTemplate.CreatureType>> unitsNotFoundNeedRank = new SortedList<int, List<CreatureTemplate.CreatureType>>();

    private List<TeamMenuPanelNeedRank> unitsNotFoundRankRows = new List<TeamMenuPanelNeedRank>();

    private bool isHidden;
    /// <summary>
    /// Setting this re-applies visibility at once. True forces the panel off whatever its content.
    /// </summary>
    public bool IsHidden
    {
        get { return isHidden; }
        set
        {
            isHidden = value;
            UpdateVisibility();
        }
    }

    public void RecreateButtons()
    {
        for (int i = 0; i < groupRowsNeedRank.transform.childCount; i++)
        {
            Destroy(groupRowsNeedRank.transform.GetChild(i).gameObject);
        }

        RecreateUnitLists();

        unitsNotFoundRankRows.Clear();

        foreach (KeyValuePair<int, List<CreatureTemplate.CreatureType>> kvp in unitsNotFoundNeedRank)
        {
            int requiredPlayerRank = kvp.Key;
            List<CreatureTemplate.CreatureType> units = kvp.Value;
            var row = Instantiate(prefabTeamMenuPanelNeedRank);
            row.transform.SetParent(groupRowsNeedRank.transform, false);
            row.Init(requiredPlayerRank, units);
            row.UnitButtonClicked += OnUnitButtonClicked;

            unitsNotFoundRankRows.Add(row);
        }

        // The rows container is hidden when there is no rank group.
        groupRowsNeedRank.gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);

        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        if (IsHidden)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);
    }

    public void RefreshButtons()
    {
        foreach (var row in unitsNotFoundRankRows)
        {
            row.RefreshButtons();
        }
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }

    private void RecreateUnitLists()
    {
        UnitsManager.Instance.GetUnavailableUnits_NeedPlayerRank(unitsNotFoundNeedRank);
    }
}
