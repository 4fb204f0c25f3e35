using System.Collections;
using UnityEngine;

// The time left of the running discount on an offers button, counted down each second.
public class OfferTimer : MonoBehaviour
{
    [SerializeField] private TextV2 label;

    public Discount.ServiceTypes ServiceType { get; set; } = Discount.ServiceTypes.ShopBundle;

    private void OnEnable()
    {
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

    public void Refresh()
    {
        label.text = TimeUtils.GetFormatTimerTextHMS(DiscountsManager.Instance.GetTimeLeft(ServiceType));
    }
}
