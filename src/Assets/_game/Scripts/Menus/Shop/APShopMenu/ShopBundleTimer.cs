/*
 * While enabled, a coroutine calls Refresh about once a second; Refresh reads the time left from
 * DiscountsManager for the service type and bundle set by Init. At zero or below, the label shows
 * zero (or nothing when EmptyText is set), and SetAsBundleEnded is raised once. A later Init
 * clears the ended flag, so the event can fire again.
 */
using System;
using System.Collections;
using UnityEngine;

// The time left of the discount on a bundle, counted down each second; tells once when the discount has ended.
public class ShopBundleTimer : MonoBehaviour
{
    [SerializeField] private TextV2 label;

    private Shop.ShopBundleType bundle = Shop.ShopBundleType.None;
    private bool useDurationText;
    private Discount.ServiceTypes serviceType = Discount.ServiceTypes.ShopBundle;
    private bool isBundleEnded;

    public event Action SetAsBundleEnded = () => { };

    public bool EmptyText { get; set; }

    public void Init(Shop.ShopBundleType bundle, bool useDurationText, Discount.ServiceTypes serviceType)
    {
        this.bundle = bundle;
        this.useDurationText = useDurationText;
        this.serviceType = serviceType;
        // Cleared so that a new bundle can report its own end.
        isBundleEnded = false;
        Refresh();
    }

    public void Init(ProductId product, bool useDurationText, Discount.ServiceTypes serviceType)
    {
        Init(ProductsManager.GetShopBundleType(product), useDurationText, serviceType);
    }

    private void OnEnable()
    {
        // Unity stops the coroutine when the component is disabled, so each enable starts one
        // again.
        StartCoroutine(CoUpdate());
    }

    private IEnumerator CoUpdate()
    {
        while (true)
        {
            Refresh();
            yield return WaitFor.Second;
        }
    }

    private void Refresh()
    {
        var timeLeft = DiscountsManager.Instance.GetTimeLeft(serviceType, bundle);
        if (timeLeft <= TimeSpan.Zero)
        {
            label.text = EmptyText ? string.Empty : TimeUtils.GetFormatTimerTextHMS(TimeSpan.Zero);
            // The label is redrawn on every tick, but the event fires only on the first tick at
            // zero.
            if (!isBundleEnded)
            {
                isBundleEnded = true;
                SetAsBundleEnded();
            }
            return;
        }

        // For example, 90 seconds left shows as a duration text or as an hours-minutes-seconds
        // timer, depending on useDurationText.
        label.text = useDurationText ? TimeUtils.GetDurationText(timeLeft) : TimeUtils.GetFormatTimerTextHMS(timeLeft);
    }
}
