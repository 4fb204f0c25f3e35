/*
 * Moves a projectile in a straight line from where it was spawned and applies its weapon's damage
 * on the first valid hit. Init must run right after spawning: it copies weapon stats, picks a
 * random direction within the spread, sets up sprite and collider, and picks a collision layer.
 * FixedUpdate places the bullet by elapsed time and removes it past its range. OnTriggerEnter
 * filters out targets, then deals plain or fire damage and destroys the bullet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
	[SerializeField] private SpriteRenderer icon; //костыль для Bullet из Shotgun
	[SerializeField] private SpriteHolder   holder;

	private float           bulletSpeed;
	private float           bulletMaxDist;
	private Damage          dmg;
	private Vector3         moveDirection;
	private Vector3         startPos;
	private float           timeLived;
	private int             friendlyLayer;
	private int             friendlyFireMinDist;
	private bool            visibleBullet;
	//позиция выстрелившего в момент выстрела, опредялется по координате Х
	private Vector3         shooterPos;
	private ICommonBehaviour dealer;
	private UnitTeam        dealerTeam;

	private SphereCollider sphereCollider;
    /// <summary>
    /// Sprite and collider heights per weapon type, used only for visible bullets.
    /// </summary>
    private static Dictionary<Weapon.WeaponType, BulletInfo> bulletInfos;
	struct BulletInfo
	{
		public float SpriteOffsetY { get; set; }
		public float BulletPosY { get; set; }
	}

    static Bullet()
    {
			bulletInfos = new Dictionary<Weapon.WeaponType, BulletInfo>
            {
                {Weapon.WeaponType.Shotgun, new BulletInfo{SpriteOffsetY = -1, BulletPosY = 23}},
                {Weapon.WeaponType.Smoker, new BulletInfo{SpriteOffsetY = 0, BulletPosY = 30}},
				{Weapon.WeaponType.Spas, new BulletInfo {SpriteOffsetY = -1, BulletPosY = 24}}
            };
    }
    
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 1);
	}

	private void Awake()
	{
		sphereCollider = GetComponent<SphereCollider>();
	}

	public void Init(ICommonBehaviour dealer, Weapon weapon, Vector3 shooterPos, float shootAngleDegrees, int friendlyLayer,
		int shooterMoveDirectionX,UnitTeam team)
		
	{
		this.dealer = dealer;
		startPos = transform.position;
		bulletSpeed = weapon.BulletSpeed;
		bulletMaxDist = weapon.BulletMaxDist;
		dmg = new Damage(weapon.Damage.Type, weapon.Damage.Value, 0f);

		visibleBullet = weapon.BulletsVisible;

		this.friendlyLayer = friendlyLayer;
		this.shooterPos = shooterPos;
		this.dealerTeam = dealer.Team;
		friendlyFireMinDist = weapon.FriendlyFireMinDist;

		float shootAngle = shootAngleDegrees * Mathf.Deg2Rad;
		// Picks an angle within half the spread on each side: a 30° spread gives an angle between
		// -15° and +15°.
		float randomAngle = UnityEngine.Random.Range(-shootAngle / 2, shootAngle / 2);
		// Direction lies in the XZ plane; the X part takes its sign from the shooter's facing, so
		// a bullet fired to the left has negative X.
		moveDirection = new Vector3(Mathf.Cos(randomAngle) * shooterMoveDirectionX, 0, Mathf.Sin(randomAngle));

		if (visibleBullet)
		{
			icon.sprite = holder.GetSprite("bullet_" + weapon.Type);
			// A visible bullet needs its weapon type as a key here, or the dictionary indexer
			// throws.
			var bulletInfo = bulletInfos[weapon.Type];
			icon.transform.localPosition = new Vector3(0, bulletInfo.SpriteOffsetY, 0);
            sphereCollider.center = new Vector3(0, bulletInfo.BulletPosY, 0);
		}
		else
		{
			icon.gameObject.SetActive(false);
			sphereCollider.center = new Vector3(0, 25, 0);
		}

		// Random.Range(0, 100) returns an int from 0 to 99, so a chance of 25 passes on 25 of the
		// 100 rolls (0 to 24).
		bool friendlyFireEnabled = BattleParams.Instance.FriendlyFireOn && weapon.FriendlyFireChance > UnityEngine.Random.Range(0, 100);

		if (friendlyFireEnabled)
		{
			// On this layer the bullet can hit both teams; otherwise it only collides as its own
			// team's attacker.
			this.gameObject.layer = Layers.LayerAllAttacker;
		}
		else
		{
			this.gameObject.layer =  team == UnitTeam.Left ? Layers.LayerLeftTeamAttacker : Layers.LayerRightTeamAttacker;
		}
	}

	void FixedUpdate()
	{
		// Position is worked out from the start point and elapsed time, not by adding steps;
		// timeLived grows after the move, so the first step leaves it at startPos.
		Vector3 newPosition = startPos + bulletSpeed * timeLived * moveDirection;

		//удаляемся когда пуля улетела на максимальную дистанцию
		if (Mathf.Abs(newPosition.x - startPos.x) > bulletMaxDist)
		{
			Destroy(gameObject);
			return;
		}

		transform.position = newPosition;
		timeLived += Time.fixedDeltaTime;
	}

	private void OnTriggerEnter(Collider coll)
	{

		CommonBehaviour targetObject = coll.GetComponentInParent<CommonBehaviour>();

		if (targetObject == null)
		{
			return;
		}

		// Friendly units within friendlyFireMinDist on X of where the shooter stood are passed
		// through.
		if (coll.gameObject.layer == friendlyLayer && Math.Abs(coll.transform.position.x - shooterPos.x) <= friendlyFireMinDist)
		{

			return;
		}

		// Bases and ignored support units are skipped without destroying the bullet, so it keeps
		// flying.
		if (targetObject.Type == UnitType.Base || UnitsManager.IsSupportUnitIgnoredByBullets(targetObject, dealerTeam))
		{

			return;
		}

		// Zero or negative X counts as leftward.
		int moveDirectionX = moveDirection.x > 0 ? 1 : -1;

		FireManager fireManager = GameController.Instance.FireManager;
		
		switch (dmg.Type)
		{
			case DamageType.Fire:
			{
				// A fire bullet hitting a target that cannot burn deals nothing, yet the bullet is
				// still destroyed below.
				if (FireManager.CanBurnTarget(targetObject))
				{
					fireManager.MakeRepeatDamage(targetObject, FireManager.DefaultInterval, dmg.Value,
						dealer, dealer.CreatureType);
					AttackManager.DoAttack(dealer, targetObject, dmg.Value, dmg.Type, moveDirectionX,
						options =>
						{
							options[AttackOption.TransformPosition] = transform;
							options[AttackOption.PlaySound] = false;
							options[AttackOption.DenySpawnDamageEffect] = true;
						});
				}
				break;
			}
			default:
			{
				AttackManager.DoAttack(dealer, targetObject, dmg.Value, dmg.Type, moveDirectionX,
					options =>
					{
						options[AttackOption.TransformPosition] = transform;
					});

				// A Swat's range hit may also set the target burning, with the chance given as a
				// percent out of 100.
				if (dealer.CreatureType == CreatureTemplate.CreatureType.h_swat)
				{
					if (dmg.Type == DamageType.Range && UnityEngine.Random.Range(0, 100) < BattleParams.Instance.SwatFireChance)
					{
						GameController.Instance.FireManager.MakeRepeatDamage(targetObject, FireManager.DefaultInterval,
							BattleParams.Instance.SwatFireDamage, null);
					}
				}
				break;
			}
		}
		// Destroy is deferred to the end of the frame, so the bullet is deactivated first to take
		// it out of play at once.
		gameObject.SetActive(false);
		Destroy(gameObject);
	}


}
