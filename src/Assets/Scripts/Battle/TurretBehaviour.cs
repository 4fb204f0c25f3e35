/*
 * Sets a turret up from its upgrade levels and drives it with one coroutine. Init builds its
 * CreatureInstance, overrides weapon damage, reads the reload time, registers the unit and starts
 * CoStates. CoStates polls FindTarget each fixed step while the battle is in progress, calls
 * Shoot, then waits reloadSeconds, and ends once IsDead is true. Attacked leaves the death
 * decision to CommonAttacked and, on death, disables the collider, spawns an explosion, raises the
 * death event and destroys the turret.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

// A turret put on the road: shoots the nearest enemy in its range and on its line of fire until it is destroyed, with the
// hit points, reload time and damage of its upgrade level.
public class TurretBehaviour : CommonBaseBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private BoxCollider boxCollider;

    private float reloadSeconds;

    public override CreatureTemplate.CreatureType CreatureType => CreatureTemplate.CreatureType.item_turret;

    protected override void Awake()
    {
        base.Awake();
        // Collider bounds are in world space, so the footprint includes the object's scale.
        Width = boxCollider.bounds.extents.x * 2f;
        Depth = boxCollider.bounds.extents.z * 2f;
    }

    public override void Init(UnitTeam team)
    {
        base.Init(team);
        Spawner.SetLayerByTeam(team, gameObject);

        // The creature has its level's hit points, and the turret takes its damage on them.
        CreatureTemplate template = UnitsManager.Instance.GetCreature(CreatureType);
        int hp = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HitPoints);
        // The bonus is the gap to the template; with MaxHP 100 and upgraded hit points 150 the
        // bonus is 50.
        Creature = new CreatureInstance(template, new UnitUpgradeManager.BonusBattle { Health = hp - (int)template.MaxHP }, false);
        Creature.Weapon.Damage.Value = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.Damage);
        reloadSeconds = BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.ReloadTime);
        HealthPoints = Creature.HealthPoints;
        HealthBar.Init(HealthPoints, false, false);
        InitSounds();

        Type = UnitType.Support;
        GameController.Instance.UnitRegister.RegisterUnit(this);

        StartCoroutine(CoStates());
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);
        // The base handler runs first, then CommonAttacked reports whether this hit killed the
        // turret.
        bool died = CommonAttacked(dealer, damage, dmgType, dmgDirX, options);
        if (died)
        {
            // Disabled first so the dying turret stops colliding while it is torn down.
            boxCollider.enabled = false;
            GameController.Instance.Explosions.SpawnSmallDeathExploson(XYZ);
            RaiseDied();
            Destroy();
        }

        return died;
    }

    private IEnumerator CoStates()
    {
        while (!IsDead)
        {
            ICommonBehaviour target = FindTarget();
            // No target or a battle not in progress means polling again next step, with no reload
            // started.
            if (target == null || GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            Shoot(target);
            float endTime = Time.fixedTime + reloadSeconds;
            // Reload is counted in fixed time and cut short on death; with reloadSeconds 1.5 after
            // a shot at 10.0, the next comes at about 11.5.
            while (!IsDead && Time.fixedTime < endTime)
            {
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    private ICommonBehaviour FindTarget()
    {
        Weapon weapon = Creature.Weapon;
        // Keeps living non-base enemies within RangeRadius along x whose Front-to-Back depth span
        // contains the turret's z, then takes the nearest along x, or null when none qualify.
        return GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team)
            .Where(u => !u.IsDead && u.Type != UnitType.Base && Mathf.Abs(u.XYZ.x - XYZ.x) <= weapon.RangeRadius && u.Front <= XYZ.z && XYZ.z <= u.Back)
            .OrderBy(u => Mathf.Abs(u.XYZ.x - XYZ.x))
            .FirstOrDefault();
    }

    private void Shoot(ICommonBehaviour target)
    {
        Weapon weapon = Creature.Weapon;
        // Fires right when the target is level with or right of the turret.
        int directionX = target.XYZ.x >= XYZ.x ? 1 : -1;
        animator.Play(ClipData.HashFire, 0, 0f);
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.WeaponShoot(AudioSource, weapon.Type));

        // One bullet per charge, each shifted by OffsetX toward the target; with zero charges the
        // animation and sound still play but no bullet is made.
        for (int i = 0; i < weapon.Charges; i++)
        {
            Bullet bullet = Instantiate(GameController.Instance.Bullet);
            bullet.transform.position = XYZ + new Vector3(weapon.OffsetX * directionX, 0f, 0f);
            bullet.Init(this, weapon, XYZ, weapon.ShootAngle, gameObject.layer, directionX, Team);
        }
    }
}
