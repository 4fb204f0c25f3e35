/*
 * Shows a product's price, either an in-game currency amount or the store's formatted price. While
 * enabled, it refreshes the price when ProductsManager reports one for this product. On click it
 * requests payment only if the pre-handler returns true.
 */
using System;
using Billing;
using UnityEngine;
using UnityEngine.UI;

// The buy button of a shop product: shows its price and asks ProductsManager to buy it.
public class ButtonBuyProduct : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private TextV2 priceLabel;

	private Product product;
	private Func<ButtonBuyProduct, bool> preHandler;

	private void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	private void OnEnable()
	{
		ProductsManager.Instance.PriceReceived += OnPriceReceived;
	}

	private void OnDisable()
	{
		ProductsManager.Instance.PriceReceived -= OnPriceReceived;
	}

	public void Init(Product product, Func<ButtonBuyProduct, bool> preHandler)
	{
		this.product = product;
		this.preHandler = preHandler;
		UpdatePrice();
	}

	private void UpdatePrice()
	{
		// A product with no store id shows its currency amount; any other shows the store price in
		// currency format.
		if (product.Cost.IapProductId.IsNone)
		{
			priceLabel.text = product.Cost.Cost.CurrencyAmount.ToString();
			return;
		}

		InApp inApp = StoreService.Instance.GetInAppById(product.Cost.IapProductId.Id);
		priceLabel.text = inApp.GetPriceString(inApp.Price, null, "C");
	}

	private void OnPriceReceived(Product receivedProduct)
	{
		if (receivedProduct == product)
		{
			UpdatePrice();
		}
	}

	private void OnButtonClicked()
	{
		if (preHandler(this))
		{
			ProductsManager.Instance.RequestPayment(product);
		}
	}
}
