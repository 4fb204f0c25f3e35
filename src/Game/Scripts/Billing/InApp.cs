/*
 * Holds one product's ids and the price a store reports through SetPrice. Until then
 * IsPriceReceived is false and price strings fall back to a marker. Subclasses decide whether the
 * product is consumable and what PurchaseSuccessful grants.
 */
using System.Globalization;

namespace Billing
{
	/// <summary>
	/// A product of the platform store, its price as the store reports it, and what buying it gives.
	/// </summary>
	public abstract class InApp
	{
		private const string NoPriceText = "...";

		protected InApp(ProductId id, string shopProductId)
		{
			ProductId = id;
			ShopProductId = shopProductId;
		}

		public ProductId ProductId { get; private set; }

		public string ShopProductId { get; private set; }

		public virtual bool IsConsumable
		{
			get { return true; }
		}

		public double Price { get; private set; }

		public string CurrencyCode { get; private set; }

		public bool IsPriceReceived
		{
			// A null currency code, whether the default or one passed to SetPrice, counts as no
			// price yet.
			get { return CurrencyCode != null; }
		}

		public string PriceString
		{
			get { return GetPriceString(Price, null, "C"); }
		}

		public abstract void PurchaseSuccessful();

		public void SetPrice(string currencyCode, double price)
		{
			CurrencyCode = currencyCode;
			Price = price;
		}

		public string GetPriceString(double price, string noPriceText, string format)
		{
			if (!IsPriceReceived)
			{
				return noPriceText ?? NoPriceText;
			}

			// Looks for a culture that matches the ISO 4217 code. If none matches, a price of 4.99
			// with code c gives "4.99 c" in invariant format.
			CultureInfo culture = InAppPriceFormatter.GetGeneratedCultureByISO4217(CurrencyCode) ??
			                      InAppPriceFormatter.SearchCultureByISO4217(CurrencyCode);
			if (culture == null)
			{
				return price.ToString("0.00", CultureInfo.InvariantCulture) + " " + CurrencyCode;
			}

			return price.ToString(format, culture);
		}
	}
}
