/*
 * Turns a quest reward into a list of Data display descriptors for the reward UI, using sprites
 * and an animator that this asset references. GetRewards creates a new QRResourcesHandler, gives
 * it this asset and the hideResolved flag, and passes it to reward.Handle. Each Handle callback
 * appends entries to the handler's Storage list, which GetRewards then returns. When hideResolved
 * is set, most handlers show a generic loot icon and leave out the specific icon, title and
 * characteristics. GetSingleRewardData uses GetRewards but requires exactly one entry.
 */
using System;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "RewardResources.asset", menuName = "Scriptables/RewardResources")]
public class RewardResources : ScriptableObject {
	public enum Resource {
		None,
		XP,
		Stamina,
		Currencies,
		Items,
		CarParts,
		Packs,
		Buffs,
		Paint,
		RandomItems,
		RandomBuffs,
		RandomCarParts,
		RandomPaints
	}

	public class Data {
		public Data() {
			ResourceType = Resource.None;
			AnimationStateName = null;
			Category = null;
			BottomTitle = null;
			// Default scale doubles the icon in x and y; the non-hidden buff entry raises it to 3.
			IconScale = new Vector3(2f, 2f, 1f);
		}

		public Resource ResourceType { get; set; }
		public Sprite Icon { get; set; }
		public Sprite Light { get; set; }
		public RuntimeAnimatorController Animator { get; set; }
		public string AnimationStateName { get; set; }
		public string Category { get; set; }
		public string BottomTitle { get; set; }
		public bool RequireRewardPanel { get; set; }
		public bool RequirePartBG { get; set; }
		public Vector3 IconScale { get; set; }
		/// <summary>
		/// Callback that fills a characteristics panel list; only car parts and items set it, and
		/// only when not hidden.
		/// </summary>
		public Action<SmallCharacteristicsPanelsList> CharacteristicsInit { get; set; }
	}
	[SerializeField] SpriteHolder awardIcons;
	public SpriteHolder AwardIcons { get { return awardIcons; } }
	[SerializeField] SpriteHolder barIcons;
	public SpriteHolder BarIcons { get { return barIcons; } }
	[SerializeField] SpriteHolder itemIcons;
	public SpriteHolder ItemIcons { get { return itemIcons; } }
	[SerializeField] SpriteHolder carPartsIcons;
	public SpriteHolder CarPartsIcons { get { return carPartsIcons; } }
	[SerializeField] SpriteHolder buffsIcons;
	public SpriteHolder BuffsIcons { get { return buffsIcons; } }
	[SerializeField] SpriteHolder paintIcons;
	public SpriteHolder PaintIcons { get { return paintIcons; } }

	[SerializeField] Sprite caseIcon;
	public Sprite CaseIcon { get { return caseIcon; } }
	[SerializeField] Sprite legendaryCaseIcon;
	public Sprite LegendaryCaseIcon { get { return legendaryCaseIcon; } }
	[SerializeField] Sprite lootIconItems;
	public Sprite LootIconItems { get { return lootIconItems; } }
	[SerializeField] Sprite lootIconBuffs;
	public Sprite LootIconBuffs { get { return lootIconBuffs; } }
	[SerializeField] Sprite lootIconFuel;
	public Sprite LootIconFuel { get { return lootIconFuel; } }
	[SerializeField] Sprite lootIconCoins;
	public Sprite LootIconCoins { get { return lootIconCoins; } }
	/// <summary>
	/// Uses the same "bar_fuel" sprite that the non-hidden stamina entry shows.
	/// </summary>
	public Sprite StaminaIcon { get { return BarIcons.GetSprite("bar_fuel"); } }
	public Sprite ExpIcon { get { return AwardIcons.GetSprite("award_exp"); } }
	[SerializeField] SpriteHolder unitIcons;
	/// <summary>
	/// The sprite key is the creature type's enum name.
	/// </summary>
	public Sprite GetUnitSprite(CreatureTemplate.CreatureType unit) { return unitIcons.GetSprite(unit.ToString()); }

	/// <summary>
	/// Not serialized on the asset: it reads Game.Instance on every access, so a game instance must
	/// exist whenever a handler asks for a light.
	/// </summary>
	public LightsStorage Lights {
		get {
			return Game.Instance.LightsStorage;
		}
	}

	[SerializeField] RuntimeAnimatorController buffsAnimator;
	public RuntimeAnimatorController BuffsAnimator { get { return buffsAnimator; } }

	/// <summary>
	/// Collects one or more Data entries per callback into Storage; a new instance is made for
	/// every GetRewards call, so entries are never shared between calls.
	/// </summary>
	class QRResourcesHandler : IQuestRewardHandler {
		RewardResources resources;
		bool hideResolved;

		public QRResourcesHandler() {
		}

		public System.Collections.Generic.List<Data> Storage { get; private set; }

		/// <summary>
		/// Must run before any Handle method, because Storage and resources are only assigned here.
		/// </summary>
		public void Init(RewardResources resources, bool hideResolved) {
			Storage = new System.Collections.Generic.List<Data>();
			this.resources = resources;
			this.hideResolved = hideResolved;
		}

		public void HandleBuff(BuffManager.Type buff, int count) {
			Data d = new Data();
			d.ResourceType = Resource.Buffs;
			d.Light = resources.Lights.Get(buff);
			// Hidden buffs show only the generic buffs loot icon; otherwise the buffs animator
			// plays a state named after the buff enum, at scale 3.
			if (hideResolved) {
				d.Icon = resources.LootIconBuffs;
			}
			else {
				d.Animator = resources.BuffsAnimator;
				d.AnimationStateName = buff.ToString();
				d.IconScale = new Vector3(3, 3, 1);
				d.Category = LocalizationManager.Instance.Get("rewardCategory.buff");
				d.BottomTitle = LocalizationManager.Instance.Get("buff." + buff.ToString());
			}
			Storage.Add(d);

		}

		public void HandlePacks(Shop.Box pack, int count) {
			Data d = new Data();
			d.ResourceType = Resource.Packs;
			// Only Shop_Box1 gets the regular case icon, and every other box gets the legendary
			// one, whereas GetShopBoxBigIcon tests for LegBox instead.
			d.Icon = pack == Shop.Box.Shop_Box1 ? resources.CaseIcon : resources.LegendaryCaseIcon;
			d.Light = resources.Lights.Get(LightsStorage.Color.Yellow);
			d.RequireRewardPanel = true;
			d.Category = LocalizationManager.Instance.Get("rewardCategory.shopbox");
			Storage.Add(d);
		}

		public void HandleRandomBuffs(int count) {
			Data d = new Data();
			d.ResourceType = Resource.RandomBuffs;
			d.Icon = resources.LootIconBuffs;
			d.Light = resources.Lights.Get(LightsStorage.Color.White);
			Storage.Add(d);
		}

		public void HandleRewardCarPart(CarPartId part, int count) {
			Data d = new Data();
			d.ResourceType = Resource.CarParts;
			if (hideResolved) {
				d.Icon = resources.LootIconItems;
			} else {
				d.Icon = resources.CarPartsIcons.GetSprite(part.ToString());
				d.RequirePartBG = true;
				d.CharacteristicsInit = (panelsList) => {
					SmallCharacteristicPanel.InitUnitParamPanels(part, panelsList.Panels);
				};
				d.Category = LocalizationManager.Instance.Get("carpart." + part.ToString());
			}
			d.Light = resources.Lights.Get(LightsStorage.Color.Blue);
			Storage.Add(d);
		}

		public void HandleRewardCurrency(InGameCurrencies currency, int count) {
			Data d = new Data();
			d.ResourceType = Resource.Currencies;
			// Hidden EC uses the coins loot icon; a hidden non-EC currency and every non-hidden
			// currency fall through to the bar sprite.
			bool bar = false;

			if (hideResolved) {
				if (currency == InGameCurrencies.EC) {
					d.Icon = resources.LootIconCoins;
				} else {
					bar = true;
				}
			} else {
				bar = true;
				d.RequireRewardPanel = true;
			}

			if (bar) {
				// The key follows the pattern "bar_{0}" with the lowercased currency name, so EC
				// looks up "bar_ec".
				d.Icon = resources.BarIcons.GetSprite("bar_{0}", currency.ToString().ToLowerInvariant());
			}

			d.Light = resources.Lights.Get(currency);


			// The category is set in both modes, unlike in the item, car part and stamina
			// handlers.
			d.Category = LocalizationManager.Instance.Get("gui.menu." + currency);
			Storage.Add(d);
		}
		public void HandleRewardItem(CollectableItem item, int count) {
			Data d = new Data();
			d.ResourceType = Resource.Items;
			d.Light = resources.Lights.Get(item);
			if (hideResolved) {
				d.Icon = resources.LootIconItems;
			} else {
				d.Icon = resources.ItemIcons.GetSprite(item.Id);
				d.CharacteristicsInit = (panelsList) => {
					SmallCharacteristicPanel.InitUnitParamPanels(item, panelsList.Panels);
				};
				d.Category = LocalizationManager.Instance.Get("item." + item.Id);
			}
			Storage.Add(d);
		}
		public void HandleRewardStamina(int stamina) {
			Data d = new Data();
			d.ResourceType = Resource.Stamina;
			// When hidden, this uses the fuel loot icon, with no reward panel and no category.
			if (hideResolved) {
				d.Icon = resources.LootIconFuel;
			} else {
				d.Icon = resources.BarIcons.GetSprite("bar_fuel");
				d.RequireRewardPanel = true;
				d.Category = LocalizationManager.Instance.Get("gui.menu.fuel");
			}

			d.Light = resources.Lights.Get(LightsStorage.Color.Red);
			Storage.Add(d);
		}
		/// <summary>
		/// XP looks the same in both modes; hideResolved is not checked here.
		/// </summary>
		public void HandleRewardXP(int xp) {
			Data d = new Data();
			d.ResourceType = Resource.XP;
			d.Icon = resources.AwardIcons.GetSprite("award_exp");
			d.Light = resources.Lights.Get(LightsStorage.Color.Blue);
			d.RequireRewardPanel = true;
			Storage.Add(d);
		}

		public void HandlePaint(PaintManager.Paint paint) {
			Data d = new Data();
			d.ResourceType = Resource.Paint;
			d.Light = resources.Lights.Get(paint);
			if (hideResolved) {
				d.Icon = resources.LootIconItems;
			} else {
				d.RequirePartBG = true;
				// The sprite key comes from PaintManager.SpriteName rather than from the paint's
				// enum name.
				d.Icon = resources.PaintIcons.GetSprite(PaintManager.SpriteName(paint));
				d.BottomTitle = LocalizationManager.Instance.Get("item.item_paint");
			}
			Storage.Add(d);
		}

		public void HandleRandomPaints(int count) {
			Data d = new Data();
			d.ResourceType = Resource.RandomPaints;
			d.Icon = resources.LootIconItems;
			d.Light = resources.Lights.Get(LightsStorage.Color.Blue);
			Storage.Add(d);
		}

		/// <summary>
		/// Adds one entry per unit of e.Count, so a Count of 3 gives three identical entries and a
		/// Count of 0 or less gives none.
		/// </summary>
		public void HandleRandomItem(QuestReward.RandomElement e) {
			for (int i = 0; i < e.Count; ++i) {
				Data d = new Data();
				switch (e.ItemCategory) {
					case QuestReward.RandomElement.Category.CarPart:
						d.ResourceType = Resource.RandomCarParts;
						d.Light = resources.Lights.Get(LightsStorage.Color.Blue);
						break;
					case QuestReward.RandomElement.Category.Item:
						d.ResourceType = Resource.RandomItems;
						d.Light = resources.Lights.Get(LightsStorage.Color.White);
						break;
					default:
						// An unknown category throws on the first pass through the loop, before
						// anything is added; with Count 0 it never throws.
						throw new Exception("QRResourcesHandler invalid RandomItem category: " + e.ItemCategory);
				}
				d.Icon = resources.LootIconItems;
				Storage.Add(d);
			}
		}
	}

	public Sprite GetShopBoxBigIcon(Shop.Box box) {
		// Only LegBox gets the legendary icon, and every other box gets the regular case icon.
		return box == Shop.Box.LegBox ? LegendaryCaseIcon : CaseIcon;
	}

	public Data GetSingleRewardData(QuestReward reward, bool hideResolved) {
		var datas = GetRewards(reward, hideResolved);
		// Throws with the entry types joined by spaces, for example "XP Currencies", when the
		// reward gives zero or several entries.
		if (datas.Count != 1) {
			string dataRes = string.Join(" ", datas.Select(d => d.ResourceType.ToString()).ToArray());
			throw new Exception("RewardResources. Expected single reward but: " + dataRes);
		}
		return datas[0];
	}

	public System.Collections.Generic.List<Data> GetRewards(QuestReward reward, bool hideResolved) {
		QRResourcesHandler handler = new QRResourcesHandler();
		handler.Init(this, hideResolved);
		reward.Handle(handler);
		return handler.Storage;
	}
}
