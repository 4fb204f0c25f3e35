/*
 * A zombie that disintegrates on death and spawns a blood explosion. Each of its death-animation
 * events spawns a damage explosion, with strength rising 1, 2, 3 and the template's melee damage.
 * It reports a poison damage of 4.
 */
using UnityEngine;

public class YellowFatBehaviour : ZombieBehaviour, IPoisonExplosionApplyer
{
    private int expStrength = 1;

    public int PoisonDamage { get { return 4; } }

    #region Battle

    protected override void Die()
    {
        MarkDisintegrated();
        base.Die();

        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    protected override void OnDieAnimEvent()
    {
        // A fourth or later event logs an error and spawns nothing.
        if (expStrength > 3)
        {
            Debug.LogErrorFormat("ExpStrength > {0}; Strength: {1}", 3, expStrength);
            return;
        }

        SpawnExplosion(expStrength);
        expStrength++;
    }

    private void SpawnExplosion(int expStrength)
    {
        var boom = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        boom.transform.position = XYZ;
        var damage = Creature.Template.MeleeDamage.Value;
        boom.InitUnitExplosion(new DamageExplosion.ExplosionInfo(expStrength, this, damage));
    }

    #endregion
}
