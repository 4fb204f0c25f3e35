/*
 * A ScriptableObject asset that holds one bitmap font per fixed slot, which FontsController uses
 * to swap fonts between libraries slot by slot.
 */
using UnityEngine;

public class FontsLibrary: ScriptableObject
{
	[SerializeField] private BMFont arial10;
	public BMFont Arial10
	{
		get { return arial10; }
	}

	[SerializeField] private BMFont impact15;
	public BMFont Impact15
	{
		get { return impact15; }
	}

	[SerializeField] private BMFont impact30;
	public BMFont Impact30
	{
		get { return impact30; }
	}

	[SerializeField] private BMFont psk8;
	public BMFont PSK8
	{
		get { return psk8; }
	}
}
