/*
 * Runs a boss fight as a fixed chain of coroutine phases. It idles briefly and then stays passive
 * until its health drops to 75 percent. Below that it alternates cooldown-gated area attacks with
 * idling until health reaches 50 percent. A timed phase follows, shown on a countdown, and it ends
 * in an enrage that idles until death. Each phase change opens with a special attack that hits
 * every registered unit except buses, barricades and other cephalopods, and takes a share of the
 * bus's maximum health. The simple attack range, the attack cooldown timestamp and a lazily built
 * hit-blink tween are shared across these methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using static Colors;

public class CephalopodaBehaviour : ZombieBehaviour
{
    /// <summary>
    /// Raised at the start of every special attack, before its animation plays. The empty default
    /// handler lets it be invoked without a null check.
    /// </summary>
    public event System.Action UltimateStrike = () => { };
    
    /// <summary>
    /// Extra sources on the unit, passed together to the hit sound so overlapping hits can play at
    /// once.
    /// </summary>
    private List<AudioSource> audioSources;
    /// <summary>
    /// Time.fixedTime of the last simple attack that was allowed. It starts at 0, so the first
    /// check passes once fixedTime reaches the cooldown.
    /// </summary>
    private float lastSimpleAttackFixTime;
    /// <summary>
    /// Blink-on-hit sequence, created on the first hit and reused by restarting it.
    /// </summary>
    private Sequence maskAnim;
    /// <summary>
    /// Distance at which simple attack damage falls to zero. It is computed when CoMain starts.
    /// </summary>
    private float simpleAttackRange;
    
    protected override void CustomZombieInit()
    {
        audioSources = new List<AudioSource>();
        const int numberOfSfxSources = 4;
        for (int i = 0; i < numberOfSfxSources; i++)
        {
            // Four extra sources are added to the unit's GameObject and routed to the battle mixer
            // group.
            AudioSource audioSource = BattleUnit.gameObject.AddComponent<AudioSource>();
            SoundManager.Instance.SetBattleMixerGroupToSource(audioSource);
            audioSources.Add(audioSource);
        }

        // The sign of the X scale mirrors the sprite to face the move direction.
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
    }

    protected override IEnumerator CoMain()
    {
        // The range is the distance to the bus scaled by 100/80. A bus 80 units away gives a range
        // of 100, so units beyond 1.25 times the bus distance take no simple attack damage.
        simpleAttackRange = Math.Abs(GameController.Instance.BattleBus.transform.position.x - XYZ.x) / 80f * 100f;
        // Each phase is stepped manually and its yields are forwarded, so the phases run in strict
        // order inside this single coroutine.
        IEnumerator anim;
        
        anim = CoStart();
        while (anim.MoveNext()) 
        {
            yield return anim.Current;
        }

        anim = CoPhase1();
        while (anim.MoveNext())
        {
            yield return anim.Current;
        }

        anim = CoPhase2();
        while (anim.MoveNext())
        {
            yield return anim.Current;
        }

        anim = CoPhase3();
        while (anim.MoveNext())
        {
            yield return anim.Current;
        }

        anim = CoEnrage();
        while (anim.MoveNext())
        {
            yield return anim.Current;
        }
    }

    private IEnumerator CoTest()
    {
        while (!IsDead)
        {
            IEnumerator simpleAttack = SimpleAttack();
            while (simpleAttack.MoveNext())
            {
                yield return simpleAttack.Current;
            }

            IEnumerator specialAttack = SpecialAttack(0);
            while (specialAttack.MoveNext())
            {
                yield return specialAttack.Current;
            }
        }
    }

    private IEnumerator CoStart()
    {
        float startTime = Time.fixedTime;
        // Idle3 is repeated until two seconds of fixed time pass or the boss dies. A loop that is
        // already running finishes its current idle first.
        while (!IsDead && Time.fixedTime - startTime < 2f)
        {
            IEnumerator idle = CoIdle(ClipData.HashIdle3);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }
    }
    
    private IEnumerator CoPhase1()
    {
        if (!IsDead)
        {
            // Plays the intro sound and one Idle2 cycle once, then idles without attacking while
            // health stays above 75 percent.
            SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephStart(BattleUnit.AudioSource));
            IEnumerator idle = CoIdle(ClipData.HashIdle2);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }

        while (!IsDead && Creature.HealthPoints.CurrentInPercent > 75f)
        {
            IEnumerator idle = CoIdle(ClipData.HashIdle);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }
    }

    private IEnumerator CoPhase2()
    {
        if (!IsDead)
        {
            IEnumerator specialAttack = SpecialAttack(0.25f);
            while (specialAttack.MoveNext())
            {
                yield return specialAttack.Current;
            }
        }
            
        // Health percent is checked only between actions, so an attack or idle in progress
        // finishes before the phase can end.
        while (!IsDead && Creature.HealthPoints.CurrentInPercent > 50)
        {
            // IsSimpleAttackReady also restarts the cooldown when it returns true. The continue
            // skips the idle so the next cooldown check follows right after the attack.
            if (IsSimpleAttackReady())
            {
                IEnumerator simpleAttack = SimpleAttack();
                while (simpleAttack.MoveNext())
                {
                    yield return simpleAttack.Current;
                }
                continue;
            }
			
            IEnumerator idle = CoIdle(ClipData.HashIdle);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }
    }

    private IEnumerator CoPhase3()
    {
        if (!IsDead)
        {
            IEnumerator specialAttack = SpecialAttack(0.25f);
            while (specialAttack.MoveNext())
            {
                yield return specialAttack.Current;
            }
        }

        // The on-screen timer and this loop use the same cooldown value, so the phase lasts that
        // many seconds of fixed time unless the boss dies.
        GameController.Instance.FinalStrikeUI.ShowTimer(
            TimeSpan.FromSeconds(BattleParams.Instance.CephalopodaFinalStrikeCooldown));
        float phaseStartFixTime = Time.fixedTime;
        while (!IsDead && Time.fixedTime - phaseStartFixTime < BattleParams.Instance.CephalopodaFinalStrikeCooldown)
        {
            if (IsSimpleAttackReady())
            {
                IEnumerator simpleAttack = SimpleAttack();
                while (simpleAttack.MoveNext())
                {
                    yield return simpleAttack.Current;
                }
                continue;
            }
			
            IEnumerator idle = CoIdle(ClipData.HashIdle);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }
    }

    private IEnumerator CoEnrage()
    {
        if (!IsDead)
        {
            // The enrage strike takes 51 percent of the bus's maximum health. After it the boss
            // only idles until it dies.
            IEnumerator specialAttack = SpecialAttack(0.51f);
            while (specialAttack.MoveNext())
            {
                yield return specialAttack.Current;
            }
        }

        while (!IsDead)
        {
            IEnumerator idle = CoIdle(ClipData.HashIdle);
            while (idle.MoveNext())
            {
                yield return idle.Current;
            }
        }
    }

    /// <summary>
    /// The check also claims the attack: a true result stores the current time, so a second call in
    /// the same step returns false.
    /// </summary>
    private bool IsSimpleAttackReady()
    {
        if (Time.fixedTime - lastSimpleAttackFixTime >= BattleParams.Instance.CephalopodaSimpleAttackCooldown)
        {
            lastSimpleAttackFixTime = Time.fixedTime;
            return true;
        }

        return false;
    }
	
    
    protected override bool Attack(bool isCritical)
    {
        // All registered units except buses, barricades and cephalopods are collected into a
        // separate list first, and then each one is attacked.
        GameController.Instance.CameraController.ShakeOnGroundHit(0.5f, 2);

        IEnumerable<ICommonBehaviour> unitsWithBarriers = GameController.Instance.UnitRegister.Units;
        List<ICommonBehaviour> units = new List<ICommonBehaviour>();
        foreach (ICommonBehaviour behaviour in unitsWithBarriers)
        {
            if (behaviour is BusBehaviour ||
                behaviour is BarricadeBehaviour ||
                behaviour is CephalopodaBehaviour)
            {
                continue;
            }
            
            units.Add(behaviour);
        }
        
        foreach (ICommonBehaviour unit in units)
        {
            float delta = Math.Abs(unit.XYZ.x - XYZ.x);
            // Damage falls linearly with horizontal distance. With a range of 100 and a unit 25
            // away it is 0.75 times the configured damage, and at 100 or more it is 0. Each hit
            // unit also gets repeating fire damage at the default interval.
            AttackManager.DoAttack(
                this,
                unit,
                (int)((1-Mathf.Clamp01(delta / simpleAttackRange)) * BattleParams.Instance.CephalopodaSimpleAttackDamage),
                DamageType.Fire,
                -1,
                SetAttackOptions);
            
            GameController.Instance.FireManager.MakeRepeatDamage(
                unit, 
                FireManager.DefaultInterval, 
                BattleParams.Instance.CephalopodaFireRepeatDamage);
        }
        
        // Reports success whatever the number of units hit.
        return true;
    }

    /// <summary>
    /// Given to every attack this boss makes so that no spawn damage effect appears on the targets.
    /// </summary>
    private void SetAttackOptions(AttackOptions options)
    {
        options[AttackOption.DenySpawnDamageEffect] = true;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // Every incoming hit restarts the white blink, even before the base handling runs.
        DoBlinkOnHit();
        
        // The hit sound plays on the boss's own source pool. PlaySound is then set to false in the
        // options handed to the base call.
        if (options.TryGet(AttackOption.PlaySound, true, true))
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.BarricadeAttacked(audioSources));
            options[AttackOption.PlaySound] = false;
        }
        
        if (options.TryGet(AttackOption.DenySpawnDamageEffect, true, true))
        {
            options[AttackOption.DenySpawnDamageEffect] = true;
        }
        
        // Critical is switched off before the base call sees the options.
        if (options.TryGet(AttackOption.Critical, true, true))
        {
            options[AttackOption.Critical] = false;
        }
        
        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }
    
    private IEnumerator SimpleAttack()
    {
        if (IsDead)
            yield break;

        // Plays the melee sound, then forwards the inherited attack coroutine. It does nothing if
        // the boss is already dead.
        SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephMelee(BattleUnit.AudioSource));
        IEnumerator action = CoAttack();
        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }
	
    /// <summary>
    /// Percent is the fraction of the bus's maximum health dealt to the bus. For example, 0.25 of a
    /// maximum of 1000 gives 250 damage.
    /// </summary>
    private IEnumerator SpecialAttack(float percent)
    {
        // Runs when the Fire clip raises its animation event, not when SpecialAttack starts, so
        // the damage lands in sync with the animation.
        BattleUnit.AnimationEventDelegate onSpecialAttackTriggered = () =>
        {
            GameController.Instance.CameraController.ShakeOnGroundHit(0.5f, 8);
            
            ScreenColorOverlay overlay = GameController.Instance.MainCamera.GetComponent<ScreenColorOverlay>();
            Color colorSave = overlay.overlayColor;
            // The overlay flashes white, then black, then back to its saved color, 0.05 seconds
            // per step. It loops twice, for 0.3 seconds in total.
            DOTween.Sequence()
                .Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x, new Color32(255, 255, 255, 255), 0.05f))
                .Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x, new Color32(0, 0, 0, 255), 0.05f))
                .Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x, colorSave, 0.05f))
                .SetLoops(2);
            
            IEnumerable<ICommonBehaviour> unitsWithBarriers = GameController.Instance.UnitRegister.Units;
            List<ICommonBehaviour> units = new List<ICommonBehaviour>();
            foreach (ICommonBehaviour behaviour in unitsWithBarriers)
            {
                if (behaviour is BusBehaviour ||
                    behaviour is BarricadeBehaviour ||
                    behaviour is CephalopodaBehaviour)
                {
                    continue;
                }
            
                units.Add(behaviour);
            }
	        
            foreach (ICommonBehaviour unit in units)
            {
                // Every collected unit takes the fixed ultimate damage, whatever its distance.
                AttackManager.DoAttack(
				this,
				unit,
				BattleParams.Instance.CephalopodaUltDamage,
				DamageType.Fire,
				-1,
                SetAttackOptions);
            }
			
            AttackManager.DoAttack(
                this,
                GameController.Instance.BattleBus.BusBehaviour,
                (int)(GameController.Instance.BattleBus.BusBehaviour.HealthPoints.Max * percent),
                DamageType.Fire,
                -1,
                SetAttackOptions);
        };
	    
        // The event and the sound fire before the clip starts, ahead of the damage delegate.
        UltimateStrike();
        SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephUlt(BattleUnit.AudioSource));
        BattleUnit.PlayClip(ClipData.HashFire, onSpecialAttackTriggered);
	    
        // Waits one fixed step at a time until the clip ends. If the boss dies, it waits one more
        // step and stops early.
        do
        {
            if (IsDead)
            {
                yield return WaitFor.FixedUpdate;
                
                break;
            }

            yield return WaitFor.FixedUpdate;
        } while (!BattleUnit.IsClipEnded);

        // The delegate is removed so that later Fire clips do not deal damage again.
        BattleUnit.ClearEventDelegate(ClipData.HashFire);
    }

    private void InitMasksTween()
    {
        // The sequence is paused and not auto-killed, so it survives completion and can be
        // restarted on every hit.
        maskAnim = DOTween.Sequence().Pause().SetAutoKill(false);
        // The sprite material's lerp color goes to white over 0.05 seconds. It then returns to the
        // default unit color over 0.5 seconds, starting at 0.05.
        maskAnim.Insert(0, DOTween.To(
                () => BattleUnit.AnimatorSprite.material.GetColor(LerpColor.Id), 
                x => {BattleUnit.AnimatorSprite.material.SetColor(LerpColor.Id, x);}, 
                Color.white, 
                0.05f)
        );
        maskAnim.Insert(0.05f, DOTween.To(
                        () => BattleUnit.AnimatorSprite.material.GetColor(LerpColor.Id), 
                        x => {BattleUnit.AnimatorSprite.material.SetColor(LerpColor.Id, x);}, 
                        DefaultUnitColor, 
                        0.5f)
        );
    }    
    
    private void DoBlinkOnHit()
    {
        if(maskAnim == null)
            InitMasksTween();

        if(maskAnim != null)
            maskAnim.Restart();
    }

    private void OnDestroy()
    {
        if (maskAnim != null)
            maskAnim.Kill();
    }

    protected override Vector3 GetDieAnimationScaleX()
    {
        return new Vector3(Targeter.MoveDirectionX, 1f, 1f);
    }

    protected override void Die()
    {
        FxCephalopodaDeathExplosions fx = Instantiate(GameController.Instance.BattleEffects.FxCephalopodaDeathExplosions, GameController.Instance.EffectsParent);
        fx.transform.position = BattleUnit.transform.position;
        fx.PlayExplosions(2);
        
        // The blink is stopped and the color reset, so the corpse does not keep a half-finished
        // white tint.
        TweenUtils.KillAndNull(ref maskAnim);
        BattleUnit.AnimatorSprite.material.SetColor(LerpColor.Id, DefaultUnitColor);
        
        // Unlike the attacks, this uses RightUnits, and each matching unit there takes
        // int.MaxValue fire damage.
        IEnumerable<ICommonBehaviour> unitsWithBarriers = GameController.Instance.UnitRegister.RightUnits;
        List<ICommonBehaviour> units = new List<ICommonBehaviour>();
        foreach (ICommonBehaviour behaviour in unitsWithBarriers)
        {
            if (behaviour is BusBehaviour ||
                behaviour is BarricadeBehaviour ||
                behaviour is CephalopodaBehaviour)
            {
                continue;
            }
            
            units.Add(behaviour);
        }
	        
        foreach (ICommonBehaviour unit in units)
        {
            AttackManager.DoAttack(
                this,
                unit,
                int.MaxValue,
                DamageType.Fire,
                -1,
                SetAttackOptions);
        }
		
        base.Die();
        // The death clip coroutine starts after the base death handling.
        StartCoroutine(CoDie(ClipData.HashDeath));
    }
}
