/*
 * Holds three serialized sprite pools for ground pieces and hands out a random sprite from a
 * chosen pool. AddSpriteList replaces a pool with a copy of the given list. GetRandomSprite picks
 * uniformly and returns null when that pool is empty.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteSet
{
	[SerializeField] private List<Sprite> spriteListCommon;
	[SerializeField] private List<Sprite> spriteListFront;
	[SerializeField] private List<Sprite> spriteListBack;
	
	public enum	GroundSpriteType { Common, Front, Back }

	public enum	GroundType { Foreground, Background }

	public void AddSpriteList(GroundSpriteType type, List<Sprite> sprites)
	{
		switch (type)
		{
		case GroundSpriteType.Common:
			// Copying the list means later changes to the caller's list leave the pool alone, and
			// each call replaces the pool rather than appending to it.
			spriteListCommon = new List<Sprite>(sprites);
			break;
		case GroundSpriteType.Front:
			spriteListFront = new List<Sprite>(sprites);
			break;
		case GroundSpriteType.Back:
			spriteListBack = new List<Sprite>(sprites);
			break;
		default:
			break;
		}
	}

	public Sprite GetRandomSprite(GroundSpriteType spriteType)
	{
		switch (spriteType)
		{
		case GroundSpriteType.Common:
			// Integer Random.Range excludes its upper bound, so with Count 3 the index is 0, 1 or
			// 2.
			return (spriteListCommon.Count > 0) ? spriteListCommon[Random.Range(0, spriteListCommon.Count)] : null;
		case GroundSpriteType.Front:
			return (spriteListFront.Count > 0) ? spriteListFront[Random.Range(0, spriteListFront.Count)] : null;
		case GroundSpriteType.Back:
			return (spriteListBack.Count > 0) ? spriteListBack[Random.Range(0, spriteListBack.Count)] : null;
		default:
			return null;
		}
	}
}
