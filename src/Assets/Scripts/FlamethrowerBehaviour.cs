/*
 * Adds a flame particle effect and a looping flame sound to a ranged human. InitHuman places the
 * effect under the sprite container and mirrors it on every move-direction change. In sand weather
 * it halves the effect's X velocity, and it adds a dedicated looping AudioSource.
 * ClipChangingCallback starts flames and sound on the fire clip and stops them on any other clip.
 * Destroy stops the sound before the base teardown.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class FlamethrowerBehaviour : HumanRangeBehaviour
{
    /// <summary>
    /// The flipped offset and negative X scale mirror the effect for units facing the other way.
    /// 'new' hides same-named statics.
    /// </summary>
    private new static readonly Vector3 FireEffectOffsetNormal = new Vector3(14.0f, 30.0f, -0.1f);
    private new static readonly Vector3 FireEffectOffsetFlipped = new Vector3(-44.0f, 30.0f, -0.1f);
    private new static readonly Vector3 FireEffectScaleNormal = new Vector3(1.0f, 1.0f, 1.0f);
    private new static readonly Vector3 FireEffectScaleFlipped = new Vector3(-1.0f, 1.0f, 1.0f);

    private ParticleSystem FireEffect
    {
        get;
        set;
    }

    private AudioSource FlamethrowerSource
    {
        get;
        set;
    }

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);
        FireEffect = Instantiate(GameController.Instance.BattleEffects.FlamethrowerFire);

        FireEffect.transform.SetParent(info.BattleUnit.SpriteContainer.transform, false);

        Targeter.MoveDirectionSetEvent += OnMoveDirectionSetEvent;

        // Called once directly so the effect is placed for the initial direction before any event
        // arrives.
        OnMoveDirectionSetEvent();

        // Stopped so flames only appear once the fire clip plays.
        FireEffect.Stop();

        if (GameController.Instance.Weather != null && GameController.Instance.Weather.SandEffect.IsEnabled)
        {
            var velLifetime = FireEffect.velocityOverLifetime;
            // Particle modules write through to the system, so changing the copy halves the real X
            // velocity multiplier.
            velLifetime.xMultiplier = FireEffect.velocityOverLifetime.xMultiplier * 0.5f;
        }

        FlamethrowerSource = info.BattleUnit.gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetBattleMixerGroupToSource(FlamethrowerSource);
        FlamethrowerSource.loop = true;
        SoundManager.Instance.AddBattleAudioChecker(FlamethrowerSource, paused => !paused);
    }

    private void OnMoveDirectionSetEvent()
    {
        var dir = Targeter.MoveDirectionX;

        FireEffect.transform.localPosition = dir == 1 ? FireEffectOffsetNormal : FireEffectOffsetFlipped;
        FireEffect.transform.localScale = dir == 1 ? FireEffectScaleNormal : FireEffectScaleFlipped;
    }

    public override void ClipChangingCallback(int clip)
    {
        base.ClipChangingCallback(clip);

        // Clip changes can arrive while FireEffect is still unset; they are ignored until it
        // exists.
        if (FireEffect == null)
        {
            return;
        }

        if (clip == ClipFire)
        {
            FireEffect.Play();
            FlamethrowerSound(true);
        }
        else
        {
            FireEffect.Stop();
            FlamethrowerSound(false);
        }
    }

    private void FlamethrowerSound(bool activate)
    {
        if (FlamethrowerSource == null)
        {
            return;
        }

        // Already in the requested state: nothing to do, so repeated fire clips do not restart the
        // loop.
        if (activate == FlamethrowerSource.isPlaying)
        {
            return;
        }

        if (activate)
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayFlamethrower(FlamethrowerSource));
        }
        else
        {
            SoundManager.Instance.StopPlaying(FlamethrowerSource);
        }
    }

    public override void Destroy()
    {
        FlamethrowerSound(false);
        base.Destroy();
    }

    protected override bool WillOnlyMeleeAttackTarget(ICommonBehaviour target)
    {
        // Outside PvP this never forces melee. In PvP it does when the target's resist to the
        // weapon's damage type is at least 1.
        if (GameController.Settings.Mode != GameController.Mode.PvP)
        {
            return false;
        }

        var willOnlyMeleeAttack = target.GetResist(Creature.Weapon.Damage.Type) >= 1;
        return willOnlyMeleeAttack;
    }
}
