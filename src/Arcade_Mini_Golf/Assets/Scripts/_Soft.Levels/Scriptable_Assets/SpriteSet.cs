using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteSet
{
	[SerializeField] private List<Sprite> spriteListCommon;
	[SerializeField] private List<Sprite> spriteListFront;
	
	public enum	GroundSpriteType { Common, Front }

	public enum	GroundType { Foreground, Background }

	public void AddSpriteList(GroundSpriteType type, List<Sprite> sprites)
	{
		switch (type)
		{
		case GroundSpriteType.Common:
			spriteListCommon = new List<Sprite>(sprites);
			break;
		case GroundSpriteType.Front:
			spriteListFront = new List<Sprite>(sprites);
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
			return (spriteListCommon.Count > 0) ? spriteListCommon[Random.Range(0, spriteListCommon.Count)] : null;
		case GroundSpriteType.Front:
			return (spriteListFront.Count > 0) ? spriteListFront[Random.Range(0, spriteListFront.Count)] : null;
		default:
			return null;
		}
	}
}
