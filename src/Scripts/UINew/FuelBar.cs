/*
 * Shows stamina as "current/max" text, a fill image and a countdown to the next refill. All
 * FuelBar instances share one static timer coroutine. Each bar adds its UpdateTimer to a static
 * event and increments a static count in Awake, and undoes both in OnDestroy. The coroutine,
 * started on Game.Instance by the first bar, ticks the event each real-time second while the count
 * is above zero. Stamina changes animate the text and fill the same way the currency bar does,
 * with an optional subtract effect.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FuelBar : MonoBehaviour
{
    [SerializeField] private TextV2 fuelCount;
    [SerializeField] private FuelBarSubtract subtract;
    [SerializeField] private Image filledBg;
    [SerializeField] private TextV2 timer;
    [SerializeField] private OutlineV2 timerOutline;
    [SerializeField] private Image icon;
    [SerializeField] private RectTransform uiTransform;

    private int displayValue;
    private Tweener tween;

    /// <summary>
    /// Counts the live bars; it is shared by every instance.
    /// </summary>
    private static int timersCount = 0;
    /// <summary>
    /// Starts with an empty handler, so invoking the event never needs a null check.
    /// </summary>
    private static event Action OnTimerUpdate = () => { };

    public Image Icon { get { return icon; } }
    public RectTransform UITransform { get { return uiTransform; } }

    /// <summary>
    /// Stops once no bars remain. The next bar to wake with the count at 0 starts a new coroutine.
    /// </summary>
    private static IEnumerator CoUpdateTimer()
    {
        while (timersCount > 0)
        {
            OnTimerUpdate();
            // Real-time waits keep the countdown ticking regardless of Time.timeScale.
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    private void Awake()
    {
        OnTimerUpdate += UpdateTimer;

        StaminaManager.Instance.StaminaVisualChanged += OnStaminaVisualChanged;
        SetTextAndFill(StaminaManager.Instance.StaminaVisual);

        bool startUpdate = (timersCount == 0);
        timersCount++;
        if (startUpdate)
        {
            // The coroutine runs on Game.Instance, so it is not stopped when the bar that started
            // it is destroyed.
            Game.Instance.StartCoroutine(CoUpdateTimer());
        }
    }

    public void Init(bool clickable)
    {
        if (clickable && GetComponent<BarButton>() == null)
        {
            var button = gameObject.AddComponent<BarButton>();
            button.Init(MenuManager.Bar.FuelBar, icon);
        }
    }

    private void OnDestroy()
    {
        if (tween != null)
        {
            tween.Kill();
        }

        StaminaManager.Instance.StaminaVisualChanged -= OnStaminaVisualChanged;

        OnTimerUpdate -= UpdateTimer;
        timersCount--;
    }

    private void UpdateTimer()
    {
        // At or above max stamina the timer text is blank.
        if (StaminaManager.Instance.Stamina >= StaminaManager.Instance.MaxStamina)
        {
            timer.text = string.Empty;
            return;
        }

        var timeSpan = StaminaManager.Instance.RemainingTime;
        timer.text = TimeUtils.GetFormatTimerTextHMS(timeSpan);
    }

    private void OnStaminaVisualChanged(int newValue)
    {
        if (subtract != null && displayValue > newValue)
        {
            // Unlike the currency bar, this passes the positive amount lost. For example, going
            // from 5 to 3 passes 2.
            subtract.PlaySubtractAnimation(displayValue - newValue);
        }

        if (tween != null)
        {
            tween.Kill();
            tween = null;
        }

        if (Mathf.Abs(newValue - displayValue) <= 1)
        {
            SetTextAndFill(newValue);
        }
        else
        {
            // SetUpdate(true) animates on unscaled time.
            tween = DOTween.To(() => displayValue, v => SetTextAndFill(v), newValue, 0.5f)
                .SetEase(Ease.OutCubic).SetUpdate(true)
                .OnKill(() => tween = null);

        }
    }

    private void SetTextAndFill(int newValue)
    {
        displayValue = newValue;
        fuelCount.text = newValue.ToString() + "/" + StaminaManager.Instance.MaxStamina.ToString();
        // The fill fraction is current over max. For example, 3 of 10 gives 0.3.
        filledBg.fillAmount = (float)newValue / StaminaManager.Instance.MaxStamina;
        // The timer text is refreshed right away instead of waiting for the next shared tick.
        UpdateTimer();
    }

    public void SetTimerTextStyle(Color textColor, Color outlineColor, bool extraShadow)
    {
        timer.color = textColor;
        timerOutline.EffectColor = outlineColor;
        timerOutline.ExtraDownShadow = extraShadow;
    }
}
