/*
 * Every lookup resolves to one of five serialized sprites through Get(Color). Item types,
 * currencies, buffs and paints each pick a colour first, and only that method reads the sprite
 * fields. SpawnLight instantiates the rotating-light prefab under a parent, then sets its
 * renderer's sprite and tint.
 */
using UnityEngine;

// The light sprites behind rewards and loot, by colour or by item rarity, and the rotating light to spawn with one.
public class LightsStorage : MonoBehaviour {
	public enum Color {
		Yellow,
		White,
		Blue,
		Red,
		LightBlue
	}

	[SerializeField] Sprite yellow;
	[SerializeField] Sprite white;
	[SerializeField] Sprite blue;
	[SerializeField] Sprite red;
	[SerializeField] Sprite lightBlue;
	[SerializeField] FxRotatingLight rotatingLightPrefab;

	public Sprite Get(Color color) {
		switch (color) {
			case Color.Yellow: return yellow;
			case Color.White: return white;
			case Color.Blue: return blue;
			case Color.Red: return red;
			case Color.LightBlue: return lightBlue;
			// Reached only by a value outside the five members, such as a cast integer, so a bad
			// colour throws instead of returning a null sprite.
			default: throw new System.ArgumentException("Unknown light color: " + color);
		}
	}

	public Sprite Get(ItemType type) {
		switch (type) {
			// Rare items get blue and legendary items get yellow; any other type, plain items
			// included, gets the white light.
			case ItemType.RareItem: return Get(Color.Blue);
			case ItemType.LegendaryItem: return Get(Color.Yellow);
			default: return Get(Color.White);
		}
	}

	public Sprite Get(CollectableItem item) {
		return Get(item.Type);
	}

	public Sprite Get(InGameCurrencies currency) {
		return Get(currency == InGameCurrencies.Prem ? Color.Blue : Color.Yellow);
	}

	public Sprite Get(BuffManager.Type buff) {
		return Get(Color.Blue);
	}

	public Sprite Get(PaintManager.Paint paint) {
		return Get(Color.Blue);
	}

	public FxRotatingLight SpawnLight(Color color, Transform parent, UnityEngine.Color tint) {
		FxRotatingLight light = Instantiate(rotatingLightPrefab, parent, false);
		light.LightRender.sprite = Get(color);
		light.LightRender.color = tint;
		return light;
	}
}
