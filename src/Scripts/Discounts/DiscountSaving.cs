/*
 * Holds a running discount as it is saved: the chosen element, when the offer ends, the cooldown
 * after it and whether it was watched. CreateJObject and Load are a round trip. Load rebuilds the
 * element from the stored type through DiscountsConfigLoader.CreateElement, then restores its
 * content and discount value.
 */
using System;
using static Discount;
using Newtonsoft.Json.Linq;

public class DiscountSaving : ISavingDiscount
{
	/// <summary>
	/// Used for instances that Load fills afterwards.
	/// </summary>
	public DiscountSaving()
	{
	}

	public DiscountSaving(IElement element, DateTime expectedEnd, TimeSpan onCompleteCooldown)
	{
		Element = element;
		ExpectedEnd = expectedEnd;
		OnCompleteCooldown = onCompleteCooldown;
	}

	public IElement Element { get; private set; }

	public DateTime ExpectedEnd { get; private set; }

	public TimeSpan OnCompleteCooldown { get; private set; }

	public bool IsWatched { get; set; }

	public void Load(JObject serialized)
	{
		var type = (ElementType)Enum.Parse(typeof(ElementType), serialized.Value<string>("type"));
		Element = DiscountsConfigLoader.CreateElement(type);
		Element.Load(serialized.Value<string>("content"), serialized.Value<int>("discount"));
		ExpectedEnd = serialized.Value<DateTime>("expectedEnd");
		// The cooldown is stored as ticks, a long, so it comes back exactly.
		OnCompleteCooldown = TimeSpan.FromTicks(serialized.Value<long>("cooldown"));
		IsWatched = serialized.Value<bool>("isWatched");
	}

	public JObject CreateJObject()
	{
		return new JObject
		{
			{ "type", Element.DiscountType.ToString() },
			{ "content", Element.Serialize() },
			{ "discount", Element.DiscountValue },
			{ "expectedEnd", ExpectedEnd },
			{ "cooldown", OnCompleteCooldown.Ticks },
			{ "isWatched", IsWatched },
		};
	}

	public override string ToString()
	{
		return Element + " until " + ExpectedEnd;
	}
}
