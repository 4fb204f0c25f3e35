using System;
using System.Collections.Generic;
using System.Linq;
using UI.Blockers;
using UnityEngine;

namespace Billing
{
	/// <summary>
	/// The game's side of the platform store: the in-apps and their prices, payments checked by the receipt validator
	/// before the purchase is given.
	/// </summary>
	public class StoreService
	{
		private static readonly StoreService instance = new StoreService();

		private readonly Dictionary<ProductId, InApp> inApps = new Dictionary<ProductId, InApp>();
		private IStore store;
		private IIOSIAPValidator validator;

		public event Action<InApp> ProductInfoReceived = delegate { };
		public event Action<StoreProductId> PurchaseReceived = delegate { };

		public static StoreService Instance
		{
			get { return instance; }
		}

		public static double GetPriceWithoutDiscount(double price, int discountPercent)
		{
			return price * 100 / (100 - discountPercent);
		}

		private static InApp CreateInApp(ProductId id)
		{
			string shopProductId = Application.identifier + "." + id.ToString().ToLowerInvariant();
			if (InAppShopBundle.BundlesProductIds.ContainsKey(id))
			{
				return new InAppShopBundle(id, shopProductId);
			}
			if (InAppValuePacks.ValuePacksProducrIds.ContainsKey(id))
			{
				return new InAppValuePacks(id, shopProductId);
			}
			if (ShopUtils.SupplyPacksInfo.IsValidProductId(id))
			{
				return new InAppSupplyPacks(id, shopProductId);
			}
			if (ShopUtils.CoinPacksInfo.IsValidProductId(id))
			{
				return new InAppCoinPacks(id, shopProductId);
			}
			if (id >= ProductId.LegendaryBoxes1 && id <= ProductId.LegendaryBoxes4)
			{
				return new InAppLegendaryBoxes(id, shopProductId);
			}
			return new InAppMyLocalInApp(id, shopProductId);
		}

		public void Init()
		{
			for (ProductId id = 0; id < ProductId.ProductIdMax; id++)
			{
				inApps[id] = CreateInApp(id);
			}

			if (Application.isEditor)
			{
				validator = new IOSIAPValidatorFake(Game.Instance);
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				validator = new IOSIAPValidator(Application.identifier, Game.Instance);
			}
			else
			{
				validator = new AndroidIAPValidator(Application.identifier, Game.Instance);
			}

			// The platforms' native stores are not part of the project: the developers' fake store stands for them,
			// and every purchase it reports still has to pass the validator above.
			store = new StoreFake(inApps.Values.ToList());
			store.ProductInfoReceived += OnProductInfoReceived;
			store.ItemPurchased += OnItemPurchased;
		}

		public InApp GetInAppById(ProductId id)
		{
			return inApps[id];
		}

		public void RequestPrices()
		{
			var products = inApps.Values.ToList();
			store.RequestPrices(products.Select(p => p.ShopProductId).ToArray(), products.Select(p => p.IsConsumable).ToArray());
		}

		public void RequestPayment(StoreProductId productId)
		{
			InApp inApp = GetInAppById(productId.Id);
			if (!store.CanMakePayments())
			{
				ShowWarning("store.cantMakePayments");
				return;
			}

			SetBlocked(true);
			validator.CheckReachability(inApp.ShopProductId, isReachable =>
			{
				if (!isReachable)
				{
					SetBlocked(false);
					ShowWarning("store.validationUnavailable");
					return;
				}

				store.RequestPayment(inApp.ShopProductId);
			});
		}

		private void OnProductInfoReceived(string shopProductId, string currencyCode, double price)
		{
			InApp inApp = inApps.Values.FirstOrDefault(i => i.ShopProductId == shopProductId);
			if (inApp == null)
			{
				Debug.LogWarning("StoreService: price for an unknown product " + shopProductId);
				return;
			}

			inApp.SetPrice(currencyCode, price);
			ProductInfoReceived(inApp);
		}

		private void OnItemPurchased(string shopProductId, string transactionId)
		{
			InApp inApp = inApps.Values.FirstOrDefault(i => i.ShopProductId == shopProductId);
			if (inApp == null)
			{
				Debug.LogWarning("StoreService: purchase of an unknown product " + shopProductId);
				return;
			}

			validator.ValidateAppReceipt((result, receiptType) =>
			{
				if (result == IOSIAPValidator.ValidationResult.Cancelled)
				{
					return;
				}

				SetBlocked(false);
				if (result != IOSIAPValidator.ValidationResult.Success || !validator.IsTransactionValid(transactionId))
				{
					Debug.LogWarning("StoreService: purchase refused by validation " + shopProductId + " " + transactionId);
					Settings.Instance.LocalSave.FailedIAPID = shopProductId;
					ShowWarning("store.purchaseNotValidated");
					return;
				}

				Debug.Log("StoreService: purchase validated " + shopProductId + " " + receiptType);
				store.FinalizeSuccessfulPayment(shopProductId, transactionId);
				inApp.PurchaseSuccessful();
				PurchaseReceived(inApp.ProductId);
			});
		}

		private void SetBlocked(bool isBlocked)
		{
			if (MenuManager.Instance != null)
			{
				IBlocker blocker = MenuManager.Instance.GetMenu<InAppUIBlocker>();
				blocker.IsBlocked = isBlocked;
			}
		}

		private void ShowWarning(string key)
		{
			Debug.LogWarning("StoreService: " + key);
			if (WarningMessageManager.Instance != null)
			{
				WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get(key));
			}
		}
	}
}
