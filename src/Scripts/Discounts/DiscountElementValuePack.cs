/*
 * Puts a random value pack on sale as a discount element. It mirrors the shop bundle element but
 * accepts only bundles of the RandomValuePack category and is always available. It also exposes
 * its pack through Bundle, so lookups by bundle find it.
 */
using System;
using System.Collections.Generic;
using static Discount;
using UnityEngine;

public class DiscountElementValuePack : IElement
{
	public ElementType DiscountType
	{
		get { return ElementType.ValuePack; }
	}

	public int DiscountValue { get; private set; }

	public int Weight { get; private set; }

	public int Tier { get; private set; }

	public Shop.ShopBundleType Pack { get; private set; }

	public Shop.ShopBundleType Bundle
	{
		get { return Pack; }
	}

	public bool IsAvailable
	{
		// Always true: this element does no purchase or currency check.
		get { return true; }
	}

	public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
	{
		var packName = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "packName");
		Shop.ShopBundleType pack;
		// Rejects both unknown names and real bundles outside the RandomValuePack category, so a
		// value-pack sequence only holds value packs.
		if (!Enum.TryParse(packName, out pack) || Shop.GetShopBundleCategory(pack) != Shop.ShopBundleCategory.RandomValuePack)
		{
			Debug.LogWarning("DiscountElementValuePack.ParseFromConfig: not a value pack " + packName);
			return false;
		}

		Pack = pack;
		DiscountValue = Convert.ToInt32(DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount"));
		Weight = Convert.ToInt32(DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight"));
		Tier = DiscountsConfigLoader.GetEssenceTier(dict, essenceId);
		return true;
	}

	public void Load(string content, int discount)
	{
		Pack = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), content);
		DiscountValue = discount;
	}

	public string Serialize()
	{
		return Pack.ToString();
	}

	public void Resolve()
	{
		// The pack is not passed to the Shop here; within this class Pack feeds Bundle, Serialize
		// and ToString.
		Shop.Instance.ActivateValuePack();
	}

	public override string ToString()
	{
		return DiscountType + " Pack: " + Pack;
	}
}
