/*
 * Handles a barrel unit with a clickable button. A click during a battle in progress makes the
 * barrel attack itself, with the option to skip its shield. On death it plays the death clip,
 * spawns an explosion area effect at its position and unregisters itself. If a noise emitter is
 * attached, it also emits the creature's noise.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class RedBarrelBehaviour : BarrelBehaviour, NoiseManager.INoiseEntity
{
    public NoiseManager.NoiseEmitter NoiseEmitter { get; set; }

    private const int ExplosionZ = 200;
    
    [SerializeField]
    private Button barrelButton;
    
    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.item_red_barrel; }
    }

    public override void Init(UnitTeam team)
    {
        base.Init(team);
        
        barrelButton.onClick.AddListener(OnBarrelButtonClicked);
    }

    private void OnBarrelButtonClicked()
    {
        if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
            return;
        
        // The damage is current health plus current shield, and DamagePastShield is set, so one
        // hit covers the whole pool. For example, 40 health and 10 shield give 50 damage.
        AttackManager.DoAttack(this, this, HealthPoints.Current+HealthPoints.ShieldCurrent, DamageType.Melee, -1, o =>
        {
            o[AttackOption.DamagePastShield] = true;
        });
    }

    public override void Die()
    {
        Animator.Play(AnimationDeath, 0, 0);
        // Replaces the handler's callback, so DeadComplete is what the death clip's animation
        // event calls.
        AnimationHandler.AnimationEvent = DeadComplete;
        
        // Mission objects spawn the zero-level explosion template instead of the regular one.
        if (IsMissionObject)
        {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RedBarrelExplosionZeroLvl, XYZ);
        }
        else
        {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RedBarrelExplosion, XYZ);
        }
        
        GameController.Instance.UnitRegister.UnregisterUnit(this);

        if (NoiseEmitter != null)
        {
            var creature = UnitsManager.Instance.GetCreature(CreatureType);
            NoiseEmitter.EmitNoise(creature.Noise);
        }
    }
}
