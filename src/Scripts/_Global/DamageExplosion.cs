/*
 * Damages once the units inside an ellipse around its position, then destroys itself. A unit
 * explosion strikes at once, with half-axes scaled by its strength. A lightning strike waits a
 * pause in fixed time, then uses the dealer's template melee damage, or a set damage when there is
 * no dealer. Both paths skip the dealer, dead units and units of the ignored team.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

// Damages once the units in an ellipse around its position: a unit's explosion, growing with its strength, or a lightning strike.
public class DamageExplosion : MonoBehaviour
{
    public class ExplosionInfo
    {
        public ExplosionInfo(int strength, ICommonBehaviour dealer, int damage)
        {
            Strength = strength;
            Dealer = dealer;
            Damage = damage;
        }

        public int Strength { get; private set; }
        public ICommonBehaviour Dealer { get; private set; }
        public int Damage { get; private set; }
        public UnitTeam IgnoreTeam { get; set; }
    }

    [SerializeField]
    private Vector2 halfSize = new Vector2(30f, 20f);
    [SerializeField]
    private Vector2 lightningHalfSize = new Vector2(60f, 40f);
    [SerializeField]
    private int lightningDamage = 50;

    public void InitUnitExplosion(ExplosionInfo info)
    {
        // Strength scales both half-axes: strength 2 with the default half size gives 60 by 40.
        Explode(info.Dealer, info.Damage, DamageType.Explosion, halfSize * info.Strength, info.IgnoreTeam);
        Destroy(gameObject);
    }

    public void InitLightingExplosion(CommonUnitBehaviour dealer, float pause)
    {
        StartCoroutine(CoLightning(dealer, pause));
    }

    private IEnumerator CoLightning(CommonUnitBehaviour dealer, float pause)
    {
        var endTime = Time.fixedTime + pause;
        // With a pause of zero or less the loop body never runs, so the strike lands within the
        // InitLightingExplosion call.
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        // Without a dealer, the strike uses lightningDamage and skips only units of UnitTeam.None.
        if (dealer != null)
        {
            Explode(dealer, dealer.Creature.Template.MeleeDamage.Value, DamageType.Explosion, lightningHalfSize, dealer.Team);
        }
        else
        {
            Explode(null, lightningDamage, DamageType.Explosion, lightningHalfSize, UnitTeam.None);
        }
        Destroy(gameObject);
    }

    private void Explode(ICommonBehaviour dealer, int damage, DamageType damageType, Vector2 size, UnitTeam ignoreTeam)
    {
        Vector3 center = transform.position;
        foreach (var unit in GameController.Instance.UnitRegister.Units.ToList())
        {
            if (unit == dealer || unit.IsDead || unit.Team == ignoreTeam)
            {
                continue;
            }

            // Offsets are normalised by the half-axes, so the test is a unit circle. With half
            // size 30 by 20, a unit 15 and 10 away gives 0.25 + 0.25 = 0.5 and is hit; one 30 and
            // 10 away gives 1.25 and is skipped.
            float x = (unit.XYZ.x - center.x) / size.x;
            float z = (unit.XYZ.z - center.z) / size.y;
            if (x * x + z * z > 1f)
            {
                continue;
            }

            // A unit exactly at the centre's X is pushed to the positive side, unlike in
            // BoxColliderExplosion.
            AttackManager.DoAttack(dealer, unit, damage, damageType, unit.XYZ.x >= center.x ? 1 : -1);
        }
    }
}
