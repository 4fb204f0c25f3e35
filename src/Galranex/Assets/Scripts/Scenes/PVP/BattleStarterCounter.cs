/*
 * Controls the PVP pre-battle overlay. When more than one enemy is queued, it shows the fight
 * number and the win count. StartBattle hides the overlay and sets CanStartBattle; it runs when
 * the player taps, and fights after the first also call it once the scroller is unblocked. After a
 * fight in a multi-enemy run, ShowBattleResult shows a win or defeat label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BattleStarterCounter : MonoBehaviour, IPointerClickHandler
{

    [SerializeField]
    private TextV2 tapToStartText;
    [SerializeField]
    private TextV2 battleNumber;
    [SerializeField]
    private TextV2 battleNumberMini;
    [SerializeField]
    private TextV2 totalWons;
    [SerializeField]
    private Image fade;

    [SerializeField]
    private TextV2 battleResult;


    public bool CanStartBattle { get; private set; }

    private void Awake()
    {
        if (GameController.Settings.PVPInfo.Enemies.Count > 1)
        {
            // CurrentBattleNumber starts at zero, so battle index 0 shows "FIGHT 1".
            string battleNumberText = "FIGHT " + (GameController.Settings.PVPInfo.CurrentBattleNumber + 1).ToString();

            this.battleNumber.text = battleNumberText;
            this.battleNumberMini.text = battleNumberText;

            // Counts only WonBattles entries whose value is true, so entries stored as false do
            // not add to the total.
            this.totalWons.text = "Wins: " + ((IEnumerable<KeyValuePair<string, bool>>)GameController.Settings.PVPInfo.WonBattles).Where(x=>x.Value).Count().ToString();
        }
        else
        {
            this.battleNumber.gameObject.SetActive(false);
        }

        // The first fight waits for a tap; from the second fight on, the battle also starts by
        // itself once the scroller is free.
        if(GameController.Settings.PVPInfo.CurrentBattleNumber > 0)
        {
            StartCoroutine(this.CoWait());
        }
      
    }

    IEnumerator CoWait()
    {
        // Polls once per frame while the scroller is blocked.
        while (GameController.Instance.Scroller.IsBlocked)
            yield return null;

        this.StartBattle();
    }

    private void StartBattle()
    {
        this.tapToStartText.gameObject.SetActive(false);
        this.battleNumber.gameObject.SetActive(false);
        this.fade.gameObject.SetActive(false);

        if (GameController.Settings.PVPInfo.Enemies.Count > 1)
        {
            this.battleNumberMini.gameObject.SetActive(true);
            this.totalWons.gameObject.SetActive(true);
        }

        // Can be set more than once, because a tap after the automatic start runs StartBattle
        // again.
        this.CanStartBattle = true;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        this.StartBattle();
    }

    public void ShowBattleResult(UnitTeam wonTeam)
    {
        if (GameController.Settings.PVPInfo.Enemies.Count == 1)
            return;

        this.battleResult.gameObject.SetActive(true);
        // Only UnitTeam.Left counts as a win; any other team shows "Defeat!".
        this.battleResult.text = wonTeam == UnitTeam.Left ? "Win!" : "Defeat!";
    }
}
