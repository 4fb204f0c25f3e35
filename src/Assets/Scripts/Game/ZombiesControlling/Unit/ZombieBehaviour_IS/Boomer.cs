/*
 * A zombie that idles while a melee target is in reach, and otherwise walks or rests. On death it
 * disintegrates and throws off a body part with a blood explosion. Each of its death animation
 * events also spawns a damaging explosion that is one step stronger than the last. Knockback from
 * any hit always goes against its movement direction.
 */
using System.Collections;
using UnityEngine;

public class BoomerBehaviour : ZombieBehaviour
{
    /// <summary>
    /// Strength of the next death explosion; it starts at 1 and rises with each die animation
    /// event, so the events give 1, then 2, and so on.
    /// </summary>
    private int expStrength = 1;

    protected override void CustomZombieInit()
    {
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
    }

    protected override IEnumerator CoMain()
    {
        while (!IsDead)
        {
            var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            SetTarget(meleeTarget);

            // This loop has no attack step: with a target in reach the boomer only idles.
            if (Target != null)
            {
                IEnumerator action = CoIdle(ClipIdle);
                while (action.MoveNext()) yield return action.Current;
            }
            else if (NeedWalk())
            {
                IEnumerator action = CoWalk();
                while (action.MoveNext()) yield return action.Current;

                // The off-battlefield check runs only after a walk step.
                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
            else
            {
                IEnumerator action = CoRest();
                while (action.MoveNext()) yield return action.Current;
            }
        }
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        //отбрасывание всегда в одну сторону
        return base.Attacked(dealer, damage, dmgType, -Targeter.MoveDirectionX, options);
    }

    protected override void Die()
    {
        // Marked as disintegrated before the base Die runs.
        MarkDisintegrated();
        base.Die();

        SpawnPart();
        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    private void SpawnPart()
    {
        float dirX = 1f;

        // Random.Range(0, 2) returns 0 or 1, so the part flies to either side with equal chance.
        if (Random.Range(0, 2) == 0)
        {
            dirX = -1f;
        }

        // The part is placed 65 to 69 units to the chosen side and -2 to 4 units up, plus the
        // sprite Y offset for this depth.
        Vector3 pos = XYZ + new Vector3(Random.Range(65, 70) * dirX, Random.Range(-2,5) + ApplySpriteOffsetY.Get(XYZ.z), 0f);
        UnitDataScriptableObject dataBundle = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType);

        // The part prefab is looked up by name in the unit data bundle for this creature type.
        var prefab = dataBundle.Prefabs.Find(p => "FxBoomerPart".Equals(p.name));
        var fx = GameObject.Instantiate(prefab).GetComponent<FxBoomerPart>();
        fx.transform.position = pos;
        fx.SetDirection(dirX);
        fx.SetParentZ(XYZ.z);
    }

    protected override void OnDieAnimEvent()
    {
        SpawnExplosion(expStrength);
        expStrength++;
    }

    protected override void OnDieAnimationComplete()
    {
        base.OnDieAnimationComplete();

        if (BattleUnit != null && BattleUnit.ColorController != null)
        {
            BattleUnit.ColorController.InstantHide();
        }
    }

    private void SpawnExplosion(int expStrength)
    {
        var explosion = Object.Instantiate(GameController.Instance.Explosions.DamageExplosion);
        explosion.transform.position = XYZ;
        // Damage comes from the template's melee value, not the creature's current stats.
        var damage = Creature.Template.MeleeDamage.Value;
        explosion.InitUnitExplosion(new DamageExplosion.ExplosionInfo(expStrength, this, damage));
    }
}
