/*
 * Adds a corpse-eating cycle to a melee zombie. While resting, if corpses exist and no charge is
 * pending, it may play a suck clip that consumes every corpse. Each corpse adds bonus damage, and
 * the suck also arms one megahit charge. The next attack spends the charge on a megahit clip. Each
 * animation event in that clip spawns a damage explosion of increasing strength.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemonBehaviour : ZombieBehaviour   
{
    /// <summary>
    /// Clip ids resolved once at init from the unit's clip hashes.
    /// </summary>
    private int clipSuck;
    private int clipMegahit;

    private bool hasMegahitCharge;

    /// <summary>
    /// Bonus damage added by each consumed corpse. It is never reduced, so it accumulates over
    /// every suck and applies to all later megahit explosions.
    /// </summary>
    private int extraDamage;

    /// <summary>
    /// Strength for the next megahit explosion. It is reset to 1 when each megahit starts.
    /// </summary>
    private int explosionStrength = 1;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        clipSuck = BattleUnit.GetClip(ClipData.HashSuck);
        clipMegahit = BattleUnit.GetClip(ClipData.HashMegahit);
    }

    protected override IEnumerator CoRest()
    {
        // Random.Range(0, 100) yields 0 to 99, so a probability of 30 passes for 30 of 100 values.
        // A value of 0 never passes and 100 or more always does.
        if (CanSuck() && Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            IEnumerator suck = CoSuck();
            while (suck.MoveNext())
            {
                yield return suck.Current;
            }
        }
        else
        {
            IEnumerator rest = base.CoRest();
            while (rest.MoveNext())
            {
                yield return rest.Current;
            }
        }
    }

    protected override IEnumerator CoAttack()
    {
        // The charge is cleared before the clip plays, so each suck powers exactly one megahit.
        if (hasMegahitCharge)
        {
            hasMegahitCharge = false;
            IEnumerator megahit = CoMegahit();
            while (megahit.MoveNext())
            {
                yield return megahit.Current;
            }
        }
        else
        {
            IEnumerator melee = base.CoAttack();
            while (melee.MoveNext())
            {
                yield return melee.Current;
            }
        }
    }
    
    private bool CanSuck()
    {
        return !hasMegahitCharge && GameController.Instance.CorpseManager.HasCorpses;
    }

    private IEnumerator CoSuck()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayDemonEating(BattleUnit.AudioSource));
        IEnumerator clip = CoPlayClipOnce(clipSuck, OnSuckEvent);
        while (clip.MoveNext())
        {
            yield return clip.Current;
        }
    }

    /// <summary>
    /// Animation event handler for the suck clip. Corpses are checked again because they may have
    /// gone between the start of the clip and this event.
    /// </summary>
    private void OnSuckEvent()
    {
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);

        if (GameController.Instance.CorpseManager.HasCorpses)
        {
            hasMegahitCharge = true;

            UnitDataScriptableObject bundle = 
                GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType);
            
            // The overlay controller is looked up by name in the creature's unit data bundle. Find
            // gives null if no name matches.
            string animatorName = CreatureType + "_effect";
            RuntimeAnimatorController animator = bundle.Animators.Find(
                p => animatorName.Equals(p.name, System.StringComparison.Ordinal));
            
            CorpseManager corpseManager = GameController.Instance.CorpseManager;
            IEnumerable<Vector3> positions = corpseManager.GetCorpsePositions();
            foreach (Vector3 position in positions)
            {
                AnimatedBattleFx animatedBattleFx = 
                    Instantiate(GameController.Instance.BattleEffects.AnimatedBattleFx);
                animatedBattleFx.transform.SetParent(GameController.Instance.EffectsParent, false);
                animatedBattleFx.transform.localPosition = position;
                animatedBattleFx.Init(animator, new Vector3(0,  -8f, -0.01f));
                // Every corpse gets an overlay effect and adds DemonBonusDmg. Three corpses add
                // three times the bonus.
                extraDamage += BattleParams.Instance.DemonBonusDmg;
            }

            corpseManager.FadeAllCorpses();
        }
    }

    private IEnumerator CoMegahit()
    {
        explosionStrength = 1;
        IEnumerator clip = CoPlayClipOnce(clipMegahit, OnMegahitAnimEvent);
        while (clip.MoveNext())
        {
            yield return clip.Current;
        }
    }

    private void OnMegahitAnimEvent()
    {
        if (explosionStrength == 1)
        {
            Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
        }

        // Events get strengths 1, 2, 3 and so on because of the post-increment. Only the first
        // also spawns dust.
        SpawnExplosion(explosionStrength++);
    }

    private void SpawnExplosion(int strength)
    {
        DamageExplosion explosion = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        explosion.transform.position = XYZ;
        // Damage is the template melee damage plus all accumulated corpse bonus.
        int damage = Creature.Template.MeleeDamage.Value + extraDamage;
        DamageExplosion.ExplosionInfo info = new DamageExplosion.ExplosionInfo(strength, this, damage);
        // The explosion is told to ignore this unit's own team.
        info.IgnoreTeam = Team;
        explosion.InitUnitExplosion(info);
    }
}
