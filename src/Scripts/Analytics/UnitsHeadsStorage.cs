/*
 * Head sprites are found by enum name, e.g. coin gives unit_coin_crop.
 */
using UnityEngine;

public class UnitsHeadsStorage : SpriteHolder
{
	public enum Head
	{
		None,
		bill,
		coin,
		deadahead,
		fuel,
		radio,
		seller,
		spin
	}

	public Sprite GetSprite(Head head)
	{
		return GetSprite("unit_{0}_crop", head);
	}
}
