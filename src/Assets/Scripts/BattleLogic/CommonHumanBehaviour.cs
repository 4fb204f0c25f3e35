/*
 * Runs a human combat unit through a battle. Spawn setup computes stat bonuses, looks up animation
 * clips and wires targeting, movement and registration. Coroutine helpers then drive melee
 * attacks, target switching, movement, resurrection and a sidestep into a road band. Melee either
 * loops a start clip and then a loop clip, or plays one attack clip; in both cases a clip event
 * calls OnMeleeAttackTriggered, which deals the damage. Incoming hits go through Attacked, which
 * calls Die on a fatal hit. InitHuman must run before any coroutine, since they rely on the clips,
 * Creature, Targeter and UnitMover it sets up.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

public class CommonHumanBehaviour : CommonUnitBehaviour, NoiseManager.INoiseEntity {
    /// <summary>
    /// Upper z bound of the band that MoveAwayFromBusWay moves units into; the lower bound is its
    /// local minDistance of 10.
    /// </summary>
    const float RoadTopAfterBusMoved = 62f;
    /// <summary>
    /// Shared by every instance and never reset here, so each InitHuman call gets a new suffix for
    /// the object name.
    /// </summary>
    static int nameGenerator = 0;

    /// <summary>
    /// float.MaxValue means no move is scheduled; IsMovingAwayFromBusWay compares the fixed time
    /// against this value.
    /// </summary>
    float moveAwayStartTime = float.MaxValue;
    /// <summary>
    /// Target z chosen in MoveAwayFromBusWay and approached step by step in CoMoveAwayFromBusWay.
    /// </summary>
    float randomZAwayFromBusWay;

    /// <summary>
    /// SpawnBalloon does nothing while this is non-null, so a unit shows at most one balloon at a
    /// time.
    /// </summary>
    FxBalloon balloon;

    /// <summary>
    /// Clip handles from BattleUnit.GetClip; a clipMeleeLoopStart of 0 selects the single-clip
    /// melee path instead of the looping one.
    /// </summary>
    int clipMeleeLoopStart, clipMeleeLoop, clipDeath;

    FxEmitRateController healParticlesControler = new FxEmitRateController();
    /// <summary>
    /// Created on the first heal and parented to the sprite container; null until then.
    /// </summary>
    ParticleSystem healParticles;

    /// <summary>
    /// Bag of special logic for specific derived classes. For what it's worth.
    /// </summary>
    protected IEnumerator CustomMainLoopAction { get; set; }

    protected int ClipMove { get; set; }
    protected int ClipResurrect { get; private set; }
    protected int ClipDeath { get; set; }

    /// <summary>
    /// Becomes true only after the start time set by the setter has passed, and stays true until
    /// DidMoveAwayFromBusWay is set.
    /// </summary>
    protected bool IsMovingAwayFromBusWay {
        get {
            return !DidMoveAwayFromBusWay && Time.fixedTime >= moveAwayStartTime;
        }
        private set {
            if(value) {
                // A random delay of 0 to 0.3 s, so units told to move at the same time do not all
                // start on the same step.
                float delay = UnityEngine.Random.Range(0f, 0.3f);
                moveAwayStartTime = Time.fixedTime + delay;
            } else {
                // Setting false cancels a pending or running move by pushing the start time out of
                // reach.
                moveAwayStartTime = float.MaxValue;
            }
        }
    }

    protected bool DidMoveAwayFromBusWay { get; private set; }

    public bool IsMoraleLow { get; private set; }

    protected FxBalloon Balloon {
        get { return balloon; }
    }

    NoiseManager.NoiseEmitter NoiseManager.INoiseEntity.NoiseEmitter { get; set; }

    public override void SpawnerInitialization(Spawner.SpawnInfo info) {
        base.SpawnerInitialization(info);
        InitHuman(info);
    }

    /// <summary>
    /// Order matters here: BattleUnit must be assigned before the clip lookups, and Creature must
    /// exist before TrackSpeed, the health bar and the weapon tweaks. The name becomes the creature
    /// type plus a counter, e.g. the type name followed by _0 for the first unit.
    /// </summary>
    public virtual void InitHuman(Spawner.SpawnInfo info) {
        var team = info.Team;
        var humanType = info.RealType;
        var battleUnit = info.BattleUnit;
        var spawnLookDirectionX = info.SpawnLookDirectionX;
        var resurrectFrom = info.ResurrectFrom;

        Init(team);
        string type = humanType.ToString();
        name = $"{type}_{nameGenerator++}";

        SpawnLookDirectionX = spawnLookDirectionX;
        ResurrectFrom = resurrectFrom;
        BattleUnit = battleUnit;

        UnitUpgradeManager.BonusBattle unitBonus;
        // On the right side in PvP, bonuses come from the opponent's deck entry instead of local
        // upgrades. Health, fortune and either melee or ranged attack are packed into one rank on
        // a fresh upgrade record. First throws if the deck has no entry of this type.
        if(GameController.Settings.Mode == GameController.Mode.PvP && team == UnitTeam.Right) {
            bool isMelee = UnitsManager.Instance.GetCreature(humanType).IsMeleeUnit;
            PVPUnit enemyUnit = GameController.Settings.PVPSettings.CurrentEnemy.Deck.First(x => x.CreatureType == humanType);
            var bonusTotal = new UnitUpgradeManager.BonusTotal();
            bonusTotal.SetValue(UnitUpgradeManager.UpgradeType.Health, enemyUnit.HealthBonus);
            bonusTotal.SetValue(UnitUpgradeManager.UpgradeType.Fortune, enemyUnit.LuckBonus);
            bonusTotal.SetValue(isMelee ? UnitUpgradeManager.UpgradeType.Melee : UnitUpgradeManager.UpgradeType.Ranged, enemyUnit.AttackBonus);
            var record = new UnitUpgradeManager.UnitUpgradeRecord();
            record.GainNextRank(bonusTotal);
            unitBonus = new UnitUpgradeManager.BonusBattle();
            unitBonus.SetFromUpgradeRecord(record);
        } else {
            unitBonus = UnitUpgradeManager.Instance.GetBonusBattle(humanType);
        }

        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(humanType), unitBonus, info.ResurrectCounter > 0);
        BattleUnit.TrackSpeed(Creature.Speed);

        ClipResurrect = BattleUnit.GetClip(ClipData.HashSpawn);
        ClipIdle = BattleUnit.GetClip(ClipData.HashIdle);
        ClipMove = BattleUnit.GetClip(ClipData.HashMove);
        clipMeleeLoopStart = BattleUnit.GetClip(ClipData.HashMeleeLoopStart);
        clipMeleeLoop = BattleUnit.GetClip(ClipData.HashMeleeLoop);
        clipDeath = BattleUnit.GetClip(ClipData.HashDeath);

        Type = UnitType.Human;
        Randomizer = UnitRandomizer.Create(this);

        CreateHealthBar();
        if(Creature.Weapon!=null) {
            // Integer Range excludes its upper bound, so the jitter is -15 to 15. For example, a
            // radius of 200 ends up between 185 and 215.
            Creature.Weapon.RangeRadius += UnityEngine.Random.Range(-15, 16);
            Creature.Weapon.CheckSandstormDebuff();
        }
        InitAnimationClips();

        // Left-team units face +x and right-team units face -x; the same sign mirrors the sprite
        // and is passed to Targeter.Init.
        int dirX = Team == UnitTeam.Left ? 1 : -1;
        BattleUnit.SpriteScale = new Vector3(dirX, 1f, 1f);

        CreatureTemplate.ApplyAnimOffsetY(humanType, BattleUnit.Animator.transform);

        Targeter.Init(dirX, this, GetTargets(), info.FindsTargetsEverywhere, Creature.Template.AoeRadius, Creature.Template.AoeHalfRadiusZ);

        // Only units with an idle clip and a fire resistance below 1 get the fire-zone tracker;
        // all others pass null to UnitMover.
        FireZonesTracker fireTracker = HaveIdle && Creature.Template.DamageResist.GetResist(DamageType.Fire) < 1f ? GameController.Instance.FireZonesTracker : null;
        UnitMover.Init(this, Targeter, fireTracker);
        GameController.Instance.UnitRegister.RegisterUnit(this);
        BattleUnit.PlayClip(ClipMove);

        // While a sandstorm is active, slowdown is checked again on every change of move
        // direction, and once right away for the initial direction.
        if(SandEffect.Active) {
            Targeter.MoveDirectionSetEvent += CheckSlowdownBySandstorm;
            CheckSlowdownBySandstorm();
        }
    }

    public override IEnumerable<ICommonBehaviour> GetTargets() {
        return Targeter.GetHumanTargets();
    }

    /// <summary>
    /// Does nothing unless ResurrectFrom is set. The health bar stays hidden until the resurrect
    /// clip's steps are used up.
    /// </summary>
    protected IEnumerator CoResurrect() {
        if(ResurrectFrom != CreatureTemplate.CreatureType.Empty) {
            HealthBar.HiddenByPreparing = true;
            ResurrectActions();
            IEnumerator CoEnum = ProcessResurrect(ClipResurrect);
            while(CoEnum.MoveNext()) {
                yield return CoEnum.Current;
            }
            HealthBar.HiddenByPreparing = false;
        }
    }

    /// <summary>
    /// If CoSetTarget yields anything, this call only plays that wait and then ends, so the caller
    /// must call again to attack. The attack runs only when target setup finishes without yielding.
    /// </summary>
    protected virtual IEnumerator CoAttackMelee(ICommonBehaviour meleeTarget, int clipWait) {
        var enumSetTarget = CoSetTarget(meleeTarget, clipWait);
        if(enumSetTarget.MoveNext()) {
            do yield return enumSetTarget.Current;
            while(enumSetTarget.MoveNext());
            yield break;
        }

        IsAttackingMeleeTarget = true;
        if(clipMeleeLoopStart == 0) {
            var enumBefore = CoBeforeMeleeAttack(clipWait);
            while(enumBefore.MoveNext()) {
                yield return enumBefore.Current;
            }
        }

        // Checked after the pre-attack wait, because either side may have died during it.
        if(IsDead || Target.IsDead) {
            yield break;
        }

        SpawnBalloon(UnitsManager.IsHumanPerson(this.CreatureType) ? UnitReplics.ReplicType.HumanMelee : UnitReplics.ReplicType.BanditMelee);
        // Looping path: the start clip runs to its end, then the loop clip runs while the target
        // stays in the melee zone widened by ExtraMoveX. The event delegate is cleared on every
        // exit so a stale clip cannot fire OnMeleeAttackTriggered.
        if(clipMeleeLoopStart != 0) {
            int clip = clipMeleeLoopStart;
            BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);
            do {
                if(IsDead || Target == null || Target.IsDead) {
                    BattleUnit.ClearEventDelegate(clip);
                    yield break;
                }
                yield return WaitFor.FixedUpdate;
            } while(!BattleUnit.IsClipEnded);
            BattleUnit.ClearEventDelegate(clip);

            clip = clipMeleeLoop;
            BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);
            while(!IsDead && Target != null && !Target.IsDead && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX)) {
                yield return WaitFor.FixedUpdate;
            }
            BattleUnit.ClearEventDelegate(clip);
        } else {
            // The critical roll happens before the clip is chosen, so GetMeleeClip can pick
            // ClipMeleeCritical and the special sound matches.
            IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
            if(IsNextAttackCritical) SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.SpecialMeleeHit(this,BattleUnit.AudioSource));
            var enumPerform = CoPerformNonLoopMeleeAttack();
            while(enumPerform.MoveNext()) {
                yield return enumPerform.Current;
            }
        }
    }

    protected bool IsNeedCriticalAttack() {
        return ClipMeleeCritical != 0 && IsNextAttackCritical;
    }

    /// <summary>
    /// Uses the critical clip only when the unit has one (non-zero) and the next hit is critical;
    /// otherwise it picks a random attack clip.
    /// </summary>
    protected virtual int GetMeleeClip() {
        int clip;
        if(ClipMeleeCritical != 0 && this.IsNextAttackCritical) {
            clip = ClipMeleeCritical;
        } else {
            clip = GetRandomMeleeAttackClip();
        }
        return clip;
    }

    /// <summary>
    /// If the unit dies mid-clip, this waits one more fixed step and stops without waiting for the
    /// clip to end.
    /// </summary>
    protected virtual IEnumerator CoPerformNonLoopMeleeAttack() {
        int clip = GetMeleeClip();
        BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);
        do {
            if(IsDead) {
                yield return WaitFor.FixedUpdate;
                break;
            }
            yield return WaitFor.FixedUpdate;
        } while(!BattleUnit.IsClipEnded);
        BattleUnit.ClearEventDelegate(clip);
    }

    IEnumerator CoWaitAfterTargetChanged(ICommonBehaviour newTarget, int clipIdle) {
        // Units with a looping melee skip the wait after a target change entirely.
        if(clipMeleeLoopStart != 0) yield break; 
        var enumPart1 = CoWaitAfterTargetChangedPart1( newTarget, clipIdle);
        while(enumPart1.MoveNext()) {
            yield return enumPart1.Current;
        }
        if(IsDead || newTarget.IsDead) {
            yield break;
        }
        var enumPart2 = CoWaitAfterTargetChangedPart2(newTarget, clipIdle);
        while(enumPart2.MoveNext()) {
            yield return enumPart2.Current;
        }
    }

    /// <summary>
    /// Agility acts as a percent chance to skip the idle wait. Range(0, 100) yields 0 to 99, so
    /// agility 30 skips on rolls 0 to 29, and agility 100 or more always skips. Otherwise the unit
    /// idles until CoIdle ends or the new target dies.
    /// </summary>
    protected virtual IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle) {
        var startAgility = this.Agility;
        var agilityChance = UnityEngine.Random.Range(0, 100);
        if(startAgility > agilityChance) {
            yield break;
        }
        var enumIdle = CoIdle(clipIdle, () => newTarget.IsDead);
        while(enumIdle.MoveNext()) {
            yield return enumIdle.Current;
        }
    }

    IEnumerator CoWaitAfterTargetChangedPart2(ICommonBehaviour newTarget, int clipIdle) {
        // With zero agility the idle clip repeats; the loop ends only when either unit dies or
        // Agility changes.
        while(Agility == 0) {
            var CoEnum = CoPlayClipOnce(clipIdle);
            while(CoEnum.MoveNext()) {
                yield return CoEnum.Current;
            }
            if(IsDead || newTarget.IsDead) {
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns true only for the hit that kills. Hits on dead or immortal units are ignored.
    /// Resistance is applied before the critical doubling: 10 damage reduced to 7 becomes 14. If
    /// effective damage is zero, health and damage text are skipped, but the damage effect still
    /// spawns unless denied.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,AttackOptions options) {
        if(IsDead) {
            return false;
        }
        if(IsImmortal) {
            return false;
        }
        bool isCritical = options.TryGet<bool>(AttackOption.Critical, false);
        bool denySpawnDamageEffect = options.TryGet<bool>(AttackOption.DenySpawnDamageEffect, false);
        bool needSparkSpawn = NeedSparkSpawn(dmgType);
        int effectiveDamage = ApplyResistToDamage(dealer, dmgType, damage);

        if(options.TryGet<bool>(AttackOption.PlaySound, true)) {
            switch(dmgType) {
                case DamageType.Poison:
                    SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PoisonDamage(this.BattleUnit.AudioSource));
                    break;
                case DamageType.Range:
                    SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.RangeHit(dealer));
                    break;
                default:
                    SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.MeleeHit(isCritical, dealer));
                    break;
            }
        }

        if(isCritical) {
            effectiveDamage *= 2;
            if(effectiveDamage > 0) {
                SpawnBloodSplashAndCritText(dmgDirX);
            }
        }
        if(effectiveDamage > 0) {
            Creature.HealthPoints.Subtract(effectiveDamage, options.TryGet<bool>(AttackOption.DamagePastShield, false));
            SpawnDamageText(effectiveDamage, dmgType, isCritical, dealer);
        }

        if(!denySpawnDamageEffect) {
            SpawnDamageEffect(dealer, dmgDirX, effectiveDamage, dmgType, needSparkSpawn);
        }

        // The base receives the original, unreduced damage; death is checked only after it runs.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);
        if(IsDead) {
            Events.Instance.RaiseUnitReceivedFatalDamage(this);
            Die();
            return true;
        }
        // A surviving unit gets the chance to turn toward the hit; the direction is negated
        // because dmgDirX points away from the dealer.
        UnitMover.CheckChangeMoveDirByForcedTarget(-dmgDirX, dealer);
        return false;
    }

    protected override void Die() {
        base.Die();
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayHumanDeath(UnitsManager.GetGender(CreatureType)));
        StartCoroutine(CoDie(clipDeath));
        SpawnBalloon(UnitsManager.IsHumanPersonOrUnCollectibleHuman(CreatureType) ? UnitReplics.ReplicType.HumanDead : UnitReplics.ReplicType.BanditDead);
        healParticlesControler.StopMinToMaxEmit(healParticles);
    }

    /// <summary>
    /// Dead units are not healed, and no particles are shown for them.
    /// </summary>
    public override void Heal(int healValue) {
        if(IsDead) {
            return;
        } else {
            Creature.HealthPoints.Restore(healValue);
            if(healParticles == null) {
                healParticles = Instantiate(GameController.Instance.BattleEffects.HealParticles, BattleUnit.SpriteContainer.transform, false);
                // Places the particles 30 units above the sprite origin and slightly behind it on
                // z.
                healParticles.transform.localPosition = new Vector3(0,30,1);
            }
            healParticlesControler.EmitFromMaxToMin(healParticles, FxEmitRateController.EmitReason.UnitHeal);
            return;
        }
    }

    /// <summary>
    /// Same contract as CoAttackMelee: if target setup yields, this call only performs that wait.
    /// </summary>
    protected virtual IEnumerator CoMoveTo(ICommonBehaviour target) {
        var enumSetTarget = CoSetTarget(target, ClipIdle);
        if(enumSetTarget.MoveNext()) {
            do yield return enumSetTarget.Current;
            while(enumSetTarget.MoveNext());
            yield break;
        }
        var enum2 = CoMoveToTarget(target);
        while(enum2.MoveNext()) {
            yield return enum2.Current;
        }
    }

    /// <summary>
    /// Takes one fixed step. It plays the move clip if MoveInterceptStep reports movement;
    /// otherwise it idles for that step.
    /// </summary>
    protected IEnumerator CoMoveToTarget(ICommonBehaviour target) {
        if(UnitMover.MoveInterceptStep(target)) {
            BattleUnit.PlayClipIfNotPlaying(ClipMove);
            yield return WaitFor.FixedUpdate;
        } else {
            yield return CoIdleForOneFixedUpdate();
        }
    }

    protected virtual IEnumerator CoIdleForOneFixedUpdate() {
        BattleUnit.PlayClipIfNotPlaying(ClipIdle);
        yield return WaitFor.FixedUpdate;
    }

    /// <summary>
    /// The wait and melee flag apply only when SetTarget returns true. The melee flag is set only
    /// if both units survive the wait and the target is in the melee zone with no extra margin.
    /// </summary>
    protected IEnumerator CoSetTarget(ICommonBehaviour target, int clipWait) {
        UnitMover.LookAt(target);
        if(SetTarget(target)) {
            IEnumerator CoEnum = CoWaitAfterTargetChanged(target, clipWait);
            while(CoEnum.MoveNext()) {
                yield return CoEnum.Current;
            }

            if(!IsDead && !target.IsDead) {//in case target responds to damage with counter-attack, you can't opt-out
                if(Targeter.IsTargetInMeleeZone(target, 0)) {
                    IsAttackingMeleeTarget = true;
                }
            }
        }
    }

    /// <summary>
    /// When the unit cannot move forward, this yields the idle clip's enumerator itself as a single
    /// value rather than stepping through it as the other helpers do.
    /// </summary>
    protected virtual IEnumerator CoMoveWithoutTarget() {
        if(UnitMover.MoveForward()) {
            BattleUnit.PlayClipIfNotPlaying(ClipMove);
            yield return WaitFor.FixedUpdate;
        } else {
            yield return CoPlayClipOnce(ClipIdle);
        }
    }

    //I want this signature. So it has to be void or early event handler will complain
    protected virtual void OnMeleeAttackTriggered() {
        // Noise is emitted before damage is dealt; the emitter may be unassigned, hence the null
        // check.
        var emitter = (this as NoiseManager.INoiseEntity).NoiseEmitter;
        emitter?.EmitNoise(Creature.Template.Noise);
        var result = Attack(IsNextAttackCritical);
        // On a kill, a zombie target triggers the human kill line and a human target triggers the
        // bandit kill line.
        if(result) {
            if(this.Target.Type == UnitType.Zombie) {
                SpawnBalloon(UnitReplics.ReplicType.HumanMeleeKill);
            } else if(this.Target.Type == UnitType.Human) {
                SpawnBalloon(UnitReplics.ReplicType.BanditMeleeKill);
            }
        }    
    }

    /// <summary>
    /// True only for bandits that have passed their spawner's XPosUnderShooterFire: at or beyond it
    /// in +x for the right team, at or below it for the left team.
    /// </summary>
    protected bool IsBanditLeavingBase() {
        if(UnitsManager.IsBandit(CreatureType)) {
            Team battleSide = GameController.Instance.GetTeam(this.Team);
            float xPosLeavingBase = battleSide.Spawner.XPosUnderShooterFire;
            if(this.Team == UnitTeam.Right ? XYZ.x >= xPosLeavingBase : XYZ.x <= xPosLeavingBase){
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns quietly if a balloon is already showing, the shared cooldown blocks it (unless
    /// ignoreCooldown is passed) or the replic text is empty. The balloon sits at SpawnBarOffset
    /// height, nudged forward on z.
    /// </summary>
    public void SpawnBalloon(UnitReplics.ReplicType replicType, bool ignoreCooldown = false) {
        if(this.balloon != null) return;
        if(!FxBalloon.CanSpawnBalloon(ignoreCooldown)) {
            return;
        }
        string replic = UnitReplics.Instance.GetReplic(replicType);
        if(string.IsNullOrEmpty(replic)) {
            return;
        }
        FxBalloon balloon = Instantiate(GameController.Instance.BattleEffects.FxBalloon);
        balloon.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
        balloon.transform.localPosition = new Vector3(0, SpawnBarOffset, -0.01f);
        balloon.Text = replic;
        this.balloon = balloon;
    }

    /// <summary>
    /// A unit already inside the z range 10 to 62 is marked done without moving. Otherwise a
    /// delayed move to a random z in that range is scheduled.
    /// </summary>
    public virtual void MoveAwayFromBusWay() {
        const float minDistance = 10f;
        if(XYZ.z <= RoadTopAfterBusMoved && XYZ.z >= minDistance) {
            DidMoveAwayFromBusWay = true;
            return;
        }

        IsMovingAwayFromBusWay = true;
        randomZAwayFromBusWay = UnityEngine.Random.Range(minDistance, RoadTopAfterBusMoved);
    }

    /// <summary>
    /// One step per call toward a point diagonal to the current one. The x offset equals the z
    /// distance along the move direction: from z 80 to a target of 40 with direction +1, the point
    /// is 40 ahead in x and 40 lower in z. The move ends once z is within 0.0001 of the target.
    /// </summary>
    protected IEnumerator CoMoveAwayFromBusWay() {
        BattleUnit.PlayClipIfNotPlaying(ClipMove);
        var destDeltaZ = randomZAwayFromBusWay - XYZ.z;
        var destDeltaX = Mathf.Abs(destDeltaZ) * Targeter.MoveDirectionX;
        var destPos = XZ + new Vector2(destDeltaX, destDeltaZ);
        UnitMover.MoveToXZ(destPos.x, destPos.y);
        if(Mathf.Abs(XYZ.z - randomZAwayFromBusWay) <= 0.0001f) {
            IsMovingAwayFromBusWay = false;
            DidMoveAwayFromBusWay = true;
        }
        yield return WaitFor.FixedUpdate;
    }

    /// <summary>
    /// The fear indication shows only while the battle is in progress; lifting the debuff, or
    /// applying it outside battle, stops the indication.
    /// </summary>
    protected override void OnMoralDebuffApplied(bool debuffApplied) {
        IsMoraleLow = debuffApplied;
        if(debuffApplied && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress) {
            BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
        } else {
            BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
        }
    }

    /// <summary>
    /// Heal particle emission stops before the base teardown runs.
    /// </summary>
    protected override void OnDisable() {
        healParticlesControler.StopMinToMaxEmit(healParticles);
        base.OnDisable();
    }
}
