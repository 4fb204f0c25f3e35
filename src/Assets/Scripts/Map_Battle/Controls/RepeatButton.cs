/*
 * Turns a press-and-hold into a stream of Clicked events. Pointer down starts a coroutine that
 * raises Clicked(0) at once, then, after a pause, raises it again with a rising repeat count until
 * pointer up stops it. GetRepeatMultiplier lets listeners scale each step by that count.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(Button))]
[DisallowMultipleComponent]
public class RepeatButton : MonoBehaviour
{
    private const float InitialDelay = 0.3f;
    private const float RepeatDelay = 0.05f;
    private Coroutine coRaiseEvents;

    public event System.Action<int> Clicked = i => { };

    /// <summary>
    /// Multiplies by multiplier once for each full block of everyRepeats repeats. For example,
    /// repeatCount 45 with the defaults gives two blocks and returns 100, and any count below 20
    /// returns 1.
    /// </summary>
    public static int GetRepeatMultiplier(int repeatCount, int multiplier = 10, int everyRepeats = 20)
    {
        int result = 1;

        int n = repeatCount / everyRepeats;
        for (int i = 0; i < n; ++i)
        {
            int newResult = result * multiplier;
            // A product that wraps below the previous value counts as overflow and is capped at
            // int.MaxValue.
            if (newResult < result)
            {
                return int.MaxValue;
            }
            result = newResult;
        }
        return result;
    }

    //-------------------------------
    private void Awake()
    {
        var pointerEvents = GetComponent<PointerEvents>();
        if (pointerEvents == null) pointerEvents = gameObject.AddComponent<PointerEvents>();

        pointerEvents.PointerDown.AddListener(OnPressed);
        pointerEvents.PointerUp.AddListener(OnReleased);
    }

    //-------------------------------
    private void OnPressed(PointerEventData data)
    {
        // The null check keeps a second press from starting a second coroutine while one is
        // running.
        if (coRaiseEvents == null)
        {
            coRaiseEvents = StartCoroutine(CoRaiseEvents());
        }
    }

    //-------------------------------
    private void OnReleased(PointerEventData data)
    {
        if (coRaiseEvents != null)
        {
            StopCoroutine(coRaiseEvents);
            coRaiseEvents = null;
        }
    }

    //-------------------------------
    private IEnumerator CoRaiseEvents()
    {
        Clicked(0);
        // Realtime waits keep the repeat rate independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(InitialDelay);

        var repeatCounter = 0;
        while (true)
        {
            Clicked(++repeatCounter);
            yield return new WaitForSecondsRealtime(RepeatDelay);
        }
    }
}
