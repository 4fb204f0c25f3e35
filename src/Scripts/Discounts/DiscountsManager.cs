/*
 * Singleton that owns both discount services and passes config loading, save cleanup, loading,
 * saving and processing to each of them. It also keeps the cross-service set of every discount ID
 * ever shown, which the services add to directly when they create a discount. Init must run before
 * the other members, because it creates the service dictionary and the config loader. Now is the
 * clock for all discount timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;
using Newtonsoft.Json.Linq;
using SaveGame;
using static Shop;
using UnityEngine;

public sealed class DiscountsManager : CommonReader, IManager, ISaveable
{
	private static IManager instance = new DiscountsManager();
	private DiscountsManager() : base("discount_") { }

	public static DiscountsManager Instance { get { return (DiscountsManager)instance; } }

	public Dictionary<ServiceTypes, IService> Services { get; private set; }

	public HashSet<int> ShowedDiscountsIds_All { get; private set; }

	public DateTime Now
	{
		get
		{
			// Outside production, a debug time from local settings can replace the NTP-based clock
			// for testing discounts.
			if (!Game.IsProduction && Settings.Instance.LocalSave.IsDebugDiscounts)
			{
				return Settings.Instance.LocalSave.DebugDiscountsTime;
			}

			return ConfigAndDateLoader.Instance.NTPBasedDate;
		}
	}

	private IConfigLoader ConfigLoader { get; set; }

	public void Init()
	{
		Services = new Dictionary<ServiceTypes, IService>()
		{
			{ServiceTypes.ValuePack, new DiscountValuePackService()},
			{ServiceTypes.ShopBundle, new DiscountShopBundleService()},
		};

		ConfigLoader = new DiscountsConfigLoader();
	}

	public override void ClearLoadedItems()
	{
		foreach (IService service in Services.Values)
		{
			service.ConfigClear();
		}
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// All stops at the first service that returns false, so the services after it are not
		// loaded.
		return Services.Values.All(service => service.ConfigLoad(dict, ConfigLoader));
	}

	public void CleanupBeforeOnLoad()
	{
		ShowedDiscountsIds_All = null;
		foreach (var service in Services.Values)
		{
			service.CleanupBeforeOnLoad();
		}
	}
	
	public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// A missing key loads as an empty set.
		ShowedDiscountsIds_All = loaderServer.LoadItem("DiscountManager.ShowedDiscountsIds_All", new JArray()).ToObject<HashSet<int>>();
		foreach (IService service in Services.Values)
		{
			service.OnLoad(loaderLocal, loaderServer);
		}
	}

	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem("DiscountManager.ShowedDiscountsIds_All", JArray.FromObject(ShowedDiscountsIds_All));
		foreach (IService service in Services.Values)
		{
			service.OnSave(saverLocal, saverServer);
		}
	}

	public int GetDiscountPercent(ServiceTypes serviceType)
	{
		IService service = Services[serviceType];
		if (service.Current == null)
		{
			throw new Exception("GetDiscountPercent requested when current discount is null. ServiceType: " + service.ServiceType);
		}

		return service.Current.Element.DiscountValue;
	}

	public string GetDiscountPercentText(ServiceTypes serviceType)
	{
		// A discount value of 30 gives "-30%"; this throws like GetDiscountPercent when no
		// discount is active.
		return string.Format("-{0}%", GetDiscountPercent(serviceType));
	}

	public TimeSpan GetTimeLeft(ServiceTypes serviceType, ShopBundleType checkBundleType = ShopBundleType.None)
	{
		IService service = Services[serviceType];
		if (service.Current == null)
		{
			return TimeSpan.Zero;
		}

		// ShopBundleType.None skips the bundle match; any other value gives zero when the active
		// discount is for a different bundle.
		if (checkBundleType!= ShopBundleType.None && service.Current.Element.Bundle != checkBundleType)
		{
			return TimeSpan.Zero;
		}

		DateTime end = service.Current.ExpectedEnd;

		// An end of 12:00 with Now at 11:15 returns 45 minutes; a past end returns zero rather
		// than a negative span.
		if (Now > end)
		{
			return TimeSpan.Zero;
		}

		return end - Now;
	}

	public void ProcessDiscounts(ProcessReasons reason)
	{
		foreach (IService service in Services.Values)
		{
			service.Process(reason, Now);
		}
		// Raised once, after every service has processed.
		Shop.Instance.RaiseActiveShopBundleChecked();
	}
	
	public void SetupShopBundleDiscountForce(ShopBundleType bundle) {
		var service = Services[ServiceTypes.ShopBundle] as DiscountShopBundleService;
		service.SetupShopBundleDiscountForce(bundle, Now);
	}
}
