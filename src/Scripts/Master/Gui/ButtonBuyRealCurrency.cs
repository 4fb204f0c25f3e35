/*
 * Shows a store product's price and discount on a buy button and runs a given click action. Either
 * Init overload sets the product and discount, fills the price from StoreService and replaces
 * earlier click listeners; while the component is enabled, price updates for the same product
 * arriving through ProductInfoReceived rewrite the label.
 */
using Billing;
using static Billing.ShopUtils;
using UnityEngine;
using UnityEngine.UI;

public class ButtonBuyRealCurrency : MonoBehaviour
{
    [SerializeField]
    private TextV2 price;
    [SerializeField]
    private TextV2 discount;
    [SerializeField]
    private Image discountImage;
    [SerializeField]
    private Button buttonBuy;

    private Billing.ProductId product;

    public void Init(Billing.ProductId product, IAPPacks packInfo, UnityEngine.Events.UnityAction onClick)
    {
        this.product = product;
        UpdateDiscount(packInfo);
        UpdatePrice(StoreService.Instance.GetInAppById(product));

        buttonBuy.onClick.RemoveAllListeners();
        buttonBuy.onClick.AddListener(onClick);
    }

    public void Init(Billing.ProductId product, int discountValue, UnityEngine.Events.UnityAction onClick)
    {
        this.product = product;
        discount.text = string.Format(@"{0}%", discountValue);
        // The discount badge is hidden for 0; a value of 25 is shown as "25%".
        discountImage.gameObject.SetActive(discountValue != 0);
        UpdatePrice(StoreService.Instance.GetInAppById(product));

        buttonBuy.onClick.RemoveAllListeners();
        buttonBuy.onClick.AddListener(onClick);
    }

    /// <summary>
    /// Subscription follows enable and disable, so a disabled button misses updates and relies on
    /// Init for its price.
    /// </summary>
    private void OnEnable()
    {
        StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;
    }

    private void OnDisable()
    {
        StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
    }

    private void OnProductInfoReceived(InApp iap)
    {
        if (product != iap.ProductId)
        {
            return;
        }

        UpdatePrice(iap);
    }

    private void UpdateDiscount(IAPPacks packInfo)
    {
        var discountValue = packInfo.GetDiscount(product);
        discount.text = string.Format(@"{0}%", discountValue);
        discountImage.gameObject.SetActive(discountValue != 0);
    }

    private void UpdatePrice(InApp iap)
    {
        // The price is formatted with the "C" currency format string.
        price.text = iap.GetPriceString(iap.Price, null, "C");
    }
}
