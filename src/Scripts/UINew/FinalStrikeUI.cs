/*
 * Shows a countdown on activation and hides itself when the countdown ends or the battle ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class FinalStrikeUI : MonoBehaviour
{
    [SerializeField] TextV2 timerText;
    DateTime fireAt;

    void Awake()
    {
        timerText.text = string.Empty;
        GameController.Instance.BattleEnded += OnBattleEnded;
    }

    void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    public void ShowTimer(TimeSpan fireAfter)
    {
        gameObject.SetActive(true);
        StartCoroutine(CoTimer(fireAfter));
    }

    IEnumerator CoTimer(TimeSpan fireAfter)
    {
        // The deadline is on Time.fixedTime. The do-while sets the text at least once, then
        // updates it each frame until fixedTime reaches the deadline.
        var time = Time.fixedTime + (float) fireAfter.TotalSeconds;
        do
        {
            timerText.text = TimeUtils.GetDurationText(TimeSpan.FromSeconds(time - Time.fixedTime), 2);
            yield return null;
        } while (Time.fixedTime < time);

        gameObject.SetActive(false);
    }
}
