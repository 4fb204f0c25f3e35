/*
 * Fills a PVP unit badge. The icon is picked by team name with a "PVP_" prefix. The level shows
 * the player's upgrade rank for the left team, or the unit level from the current enemy deck for
 * any other team.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FxPVPBadge : MonoBehaviour
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private TextV2 level;

	[SerializeField]
	private SpriteHolder icons;

	[SerializeField]
	private CanvasGroup commonGroup;

	public void Init(CreatureTemplate.CreatureType creatureType, UnitTeam team)
	{
		this.commonGroup.alpha = 1f;
		this.icon.sprite = this.icons.GetSprite("PVP_" + team.ToString());
		int num = 0;
		if (team == UnitTeam.Left)
		{
			num = UnitUpgradeManager.Instance.GetRecord(creatureType).CurrentRank;
		}
		else
		{
			int currentBattleNumber = GameController.Settings.PVPSettings.CurrentBattleNumber;
			// First throws if the enemy deck has no entry for this creature type.
			num = (from x in GameController.Settings.PVPSettings.CurrentEnemy.Deck
			where x.CreatureType == creatureType
			select x).First<PVPUnit>().UnitLevel;
		}
		this.level.text = num.ToString();
	}
}
