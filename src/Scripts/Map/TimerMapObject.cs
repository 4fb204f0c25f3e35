/*
 * Base for map objects with a timer label that subclasses refresh from the NTP-based date once a
 * second while enabled.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimerMapObject : SpecialMapObject
{
    [SerializeField]
    private TextV2 timer;

    protected TextV2 Timer
    {
        get { return timer; }
    }

    protected virtual void UpdateTimer(DateTime ntpBaseTime)
    {
    }

    private void OnEnable()
    {
        // Unity stops the loop when the object is disabled, and each enable starts a new one.
        StartCoroutine(CoUpdateTimer());
    }

    private IEnumerator CoUpdateTimer()
    {
        while (true)
        {
            UpdateTimer(ConfigAndDateLoader.Instance.NTPBasedDate);
            yield return WaitFor.Second;
        }
    }
}
