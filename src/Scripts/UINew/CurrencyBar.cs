/*
 * Shows one in-game currency as an icon plus a counter that animates toward new amounts. Init
 * picks the currency, icon and colour, and optionally adds a button for the matching menu bar.
 * Start subscribes to that currency's visual change event and shows the current amount. Each
 * change may play a subtract effect and then counts the text toward the new value. The running
 * tween is killed on each new change and on destroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyBar : MonoBehaviour
{
    [SerializeField] private TextV2 counter;
    [SerializeField] private TextV2 timer;
    [SerializeField] private FuelBarSubtract subtractAnimation;
    [SerializeField] private Image icon;

    private int displayValue;
    private Tweener tween;
    private InGameCurrencies currency;

    public virtual Image Icon { get { return icon; } }

    public Color TimerColor { set { timer.color = value; } }
    public Color TimerOutLineColor { set { timer.gameObject.GetComponent<OutlineV2>().EffectColor = value; } }

    public void Init(InGameCurrencies currency, bool clickable)
    {
        this.currency = currency;
        // The sprite name is built from the lowercase currency name inserted into "bar_{0}".
        icon.sprite = Game.Instance.RewardResources.BarIcons.GetSprite("bar_{0}", currency.ToString().ToLowerInvariant());
        if (clickable)
        {
            MakeClickable();
        }

        counter.color = Colors.InGameCurrenciesColors[currency];
    }

    private void Start()
    {
        icon.SetNativeSize();
        // This uses the currency set in Init, so Init must run before Start. The same currency key
        // is used to unsubscribe in OnDestroy.
        MoneyManager.Instance.CurrencyVisualChanged[currency] += OnCurrencyChanged;
        SetText(MoneyManager.Instance.CurrencyVisualAmount(currency));
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tween);

        MoneyManager.Instance.CurrencyVisualChanged[currency] -= OnCurrencyChanged;
    }

    private void OnCurrencyChanged(int newValue, int delta)
    {
        if (delta < 0 && subtractAnimation != null)
        {
            // The negative delta is passed through unchanged.
            subtractAnimation.PlaySubtractAnimation(delta);
        }

        TweenUtils.KillAndNull(ref tween);
        // A difference of 0 or 1 is shown at once. Anything larger counts up or down over 0.5 s
        // from the value currently displayed. For example, 100 → 150 passes through intermediate
        // numbers with an OutCubic ease.
        if (Mathf.Abs(newValue - displayValue) <= 1)
        {
            SetText(newValue);
        }
        else
        {
            // Clearing the field on kill means a finished or killed tween is never killed twice
            // through a stale reference.
            tween = DOTween.To(() => displayValue, v => SetText(v), newValue, 0.5f)
                .SetEase(Ease.OutCubic)
                .OnKill(() => tween = null);
        }
    }

    private void SetText(int newValue)
    {
        displayValue = newValue;
        counter.text = FxMoneyFormatter.FormatMoney(newValue);
    }

    private void MakeClickable()
    {
        // A button is added only once. Currencies other than Coins and Prem throw here, and only
        // when clickable is true.
        if (GetComponent<BarButton>() == null)
        {
            MenuManager.Bar menuBar;
            switch (currency)
            {
                case InGameCurrencies.Coins:
                    menuBar = MenuManager.Bar.CoinsBar;
                    break;

                case InGameCurrencies.Prem:
                    menuBar = MenuManager.Bar.PremBar;
                    break;

                default:
                    throw new System.Exception();
            }

            var button = gameObject.AddComponent<BarButton>();
            button.Init(menuBar, icon);
        }
    }
}
