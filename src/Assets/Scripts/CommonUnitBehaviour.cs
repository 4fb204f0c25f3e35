/*
 * Drives one battle unit on top of CommonBehaviour. Agility and aggression are computed from the
 * creature's base values plus removable modifier functions; freeze and morale change them, and the
 * unit also serves as a morale entity. Coroutine helpers play animation clips for idling,
 * pre-attack rest, resurrection and death. Melee attacks go through AttackManager, and hits
 * produce blood, spark and text effects. Death can end in disintegration, a small explosion or
 * conversion into another unit. Awake must create Targeter before any member that reads it, and
 * Attacked stores the fatal direction, type and team that Die, CoDie and SmallExplosionDeath read
 * later.
 */
using DG.Tweening;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class CommonUnitBehaviour : CommonBehaviour, MoraleV2Manager.IMoraleEntity {
	/// <summary>
	/// Immutable death-explosion entry: the area template to spawn, a percent chance compared in
	/// Die against an integer in 0..99, whether burning disintegration also plays, and a horizontal
	/// offset that SmallExplosionDeath multiplies by the fatal damage direction.
	/// </summary>
	private class SmallExplosionInfo {
		public SmallExplosionInfo(Aoe.Template template, float chance, bool burningDisintegration = false, float offsetX = 0f) {
			Template = template;
			Chance = chance;
			BurningDisintegration = burningDisintegration;
			OffsetX = offsetX;
		}

		public Aoe.Template Template {
			get;
			private set;
		}

		public float Chance {
			get;
			private set;
		}

		public bool BurningDisintegration {
			get;
			private set;
		}

		public float OffsetX {
			get;
			private set;
		}
	}

	/// <summary>
	/// A chance of 100 always passes the check in Die, and 50 passes for rolls 0..49. The
	/// h_grenader entry has chance 0, so Die never triggers it; its template and 38 offset apply
	/// only when SmallExplosionDeath is called directly with that type.
	/// </summary>
	private static readonly Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo> UnitsWithSmallExplosionDeath = new Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo> {
		{ CreatureTemplate.CreatureType.h_welder, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100f) },
		{ CreatureTemplate.CreatureType.h_flamethrower, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100f) },
		{ CreatureTemplate.CreatureType.z_firefighter, new SmallExplosionInfo(Aoe.Template.FirefighterExplosion, 100f) },
		{ CreatureTemplate.CreatureType.h_firefighter, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 50f, true) },
		{ CreatureTemplate.CreatureType.z_chineseExpl, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100f) },
		{ CreatureTemplate.CreatureType.h_grenader, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 0f, false, 38f) },
	};

	private CreatureInstance creature;

	private UnitMover unitMover = new UnitMover();
	private FxHealthBar healthBar;
	private FxCritEffect fxCritEffect;
	private float spawnBarOffset;
	private Coroutine delayedFreezeDebuffCancel;
	/// <summary>
	/// End of the post-resurrection immortality window in fixed time; null means no window was ever
	/// opened.
	/// </summary>
	private float? immortalResurrectTimeEnd;

	/// <summary>
	/// Distance the current storm tween has already moved the unit, so each tween step applies only
	/// the difference.
	/// </summary>
	private float pullByStormDelta;
	private Tween pullByStormTween;

	/// <summary>
	/// Modifier functions are re-invoked on every Agility or Aggression read. Because they are
	/// sets, adding the same method-group delegate twice is stored once.
	/// </summary>
	private HashSet<System.Func<int>> agilityModifiers = new HashSet<System.Func<int>>();
	private HashSet<System.Func<int>> aggressionModifiers = new HashSet<System.Func<int>>();

	/// <summary>
	/// Reused buffer that Attack fills through Targeter.GetMeleeAoeTargets.
	/// </summary>
	private List<ICommonBehaviour> aoeTargets = new List<ICommonBehaviour>();

	private TimelessWhileChecker mainCoroutineWhileChecker = new TimelessWhileChecker();

	public BattleUnit BattleUnit {
		get;
		protected set;
	}

	protected int ClipIdle {
		get;
		set;
	}

	protected bool IsNextAttackCritical {
		get;
		set;
	}

	protected int ClipMeleeCritical {
		get;
		set;
	}

	protected bool DenyFireDisintegration {
		get;
		set;
	}

	protected bool FreezeDebuffActive {
		get;
		private set;
	}

	/// <summary>
	/// Idling needs both a resolved idle clip (nonzero id) and a nonzero idle repeat count in the
	/// template.
	/// </summary>
	protected bool HaveIdle {
		get {
			return (ClipIdle != 0) && (Creature.Template.IdleCount != 0);
		}
	}

	protected bool CanRest {
		get {
			return HaveIdle;
		}
	}

	public bool HaveResistForFreezeDebuff {
		get;
		set;
	}

	protected bool DenyStartMainCoroutineOnInit {
		get;
		set;
	}

	public override Vector3 Scale {
		get {
			return BattleUnit.SpriteScale;
		}

		set {
			BattleUnit.SpriteScale = value;
		}
	}

	/// <summary>
	/// True only while fixed time is before the stored end. Example: a resurrect at 10 s with a 2 s
	/// window gives immortality until 12 s.
	/// </summary>
	protected bool IsImmortal {
		get {
			bool result;
			if (immortalResurrectTimeEnd.HasValue)
			{
				float? timeEnd = immortalResurrectTimeEnd;
				result = (timeEnd.HasValue && (Time.fixedTime < timeEnd.GetValueOrDefault()));
			}
			else
			{
				result = false;
			}

			return result;
		}
	}

	#region ICommonBehaviour

	public override CreatureInstance Creature {
		get {
			return creature;
		}

		// Assigning the creature also triggers PositionChecker's clickable-zone check.
		protected set {
			creature = value;
			PositionChecker.CheckBehaviourInClicableZoneLocating(this);
		}
	}

	public override CreatureTemplate.CreatureType CreatureType {
		get {
			return creature.Template.UnitId;
		}
	}

	#endregion

	public CreatureTemplate.CreatureType VisualType {
		get;
		set;
	}

	public UnitRandomizer Randomizer {
		get;
		protected set;
	}

	protected List<int> MeleeAttackClips {
		get;
		set;
	}

	protected UnitMover UnitMover {
		get {
			return unitMover;
		}

		set {
			unitMover = value;
		}
	}

	protected float ExtraMoveX {
		get;
		set;
	}

	protected ICommonBehaviour Target {
		get {
			return unitMover.Target;
		}

		private set {
			unitMover.Target = value;
		}
	}

	protected bool IsAttackingMeleeTarget {
		get {
			return Targeter.IsAttackingMeleeTarget;
		}

		set {
			Targeter.IsAttackingMeleeTarget = value;
		}
	}

	/// <summary>
	/// Starts with an empty handler, so it can be invoked without a null check.
	/// </summary>
	public event System.Action FreezeDebuffActiveChanged = () => { };

	public FxHealthBar HealthBar {
		get {
			return healthBar;
		}
	}

	public int SpawnLookDirectionX {
		get;
		protected set;
	}

	protected CreatureTemplate.CreatureType ResurrectFrom {
		get;
		set;
	}

	/// <summary>
	/// Raised through RaiseRunAwayEvent with this unit as the argument.
	/// </summary>
	public event System.Action<CommonUnitBehaviour> RanAwayFromBattleField = _ => { };

	public UnitTargeter Targeter { get; private set; }

	public HashSet<System.Func<int>> AggressionModifiers {
		get {
			return aggressionModifiers;
		}
	}

	/// <summary>
	/// Zero means no fatal hit has been recorded yet; see Attacked.
	/// </summary>
	public int FatalDamageDirectionX {
		get;
		private set;
	}

	public UnitTeam FatalDamageDealerTeam {
		get;
		private set;
	}

	public DamageType FatalDamageType
	{
		get;
		private set;
	}

	public int ResurrectCounter {
		get;
		private set;
	}

	public virtual bool CanBeFrozen {
		get {
			return true;
		}
	}

	protected virtual int ClipSpecial {
		get {
			return BattleUnit.GetClip(ClipData.HashSpecial);
		}
	}

	/// <summary>
	/// The result is the negated fatal-hit direction, or the negated move direction for visual
	/// types the corpse manager marks as ignoring it. Example: a unit killed by a hit travelling +1
	/// gets -1.
	/// </summary>
	public int PositionDirectionOffsetOnDeath {
		get {
			if (GameController.Instance.CorpseManager.UnitIgnoresFatalDamageDirection(VisualType))
			{
				return -Targeter.MoveDirectionX;
			}

			return -FatalDamageDirectionX;
		}
	}

	/// <summary>
	/// Lazily cached from CreaturesOffsets; zero counts as not loaded, so a type whose lookup
	/// returns 0 is queried on every read, and CreateHealthBar rejects it.
	/// </summary>
	protected float SpawnBarOffset {
		get {
			if (spawnBarOffset == 0f) {
				return spawnBarOffset = CreaturesOffsets.GetSpawnBarOffset(VisualType);
			}
			else {
				return spawnBarOffset;
			}
		}
		private set {
			spawnBarOffset = value;
		}
	}

	public float UnitButtonOffset {
		get {
			return SpawnBarOffset + 15f;
		}
	}

	/// <summary>
	/// A unit moving left (-1) has reached its goal at or past the left team base's right edge, and
	/// a unit moving right at or past the right team base's left edge. IsInsideOwnBase uses the
	/// opposite bases.
	/// </summary>
	protected bool IsEnemyBaseReached {
		get {
			if (Targeter.MoveDirectionX < 0) {
				return XYZ.x <= GameController.Instance.LeftTeam.Base.Right;
			}
			else {
				return XYZ.x >= GameController.Instance.RightTeam.Base.Left;
			}
		}
	}

	protected bool IsInsideOwnBase {
		get {
			if (Targeter.MoveDirectionX < 0) {
				return XYZ.x >= GameController.Instance.RightTeam.Base.Left;
			}
			else {
				return XYZ.x <= GameController.Instance.LeftTeam.Base.Right;
			}
		}
	}

	bool MoraleV2Manager.IMoraleEntity.IsTeammatesDebuffer
	{
		get
		{
			return UnitsManager.IsTeammatesDebuffer(CreatureType);
		}
	}

	/// <summary>
	/// The freeze debuff forces 0; otherwise the base value plus all modifiers is clamped to
	/// 0..100. Example: base 60 with a morale modifier of -30 gives 30.
	/// </summary>
	public int Agility {
		get {
			if (FreezeDebuffActive) {
				return 0;
			}

			int extraModifier = 0;
			foreach (System.Func<int> modifier in agilityModifiers) {
				extraModifier += modifier.Invoke();
			}
			int result = creature.Agility + extraModifier;
			result = Mathf.Clamp(result, 0, 100);
			return result;
		}
	}

	public int Aggression {
		get {
			if (FreezeDebuffActive) {
				return 0;
			}

			int extraModifier = 0;
			foreach (System.Func<int> modifier in aggressionModifiers) {
				extraModifier += modifier.Invoke();
			}
			int result = creature.Aggression + extraModifier;
			result = Mathf.Clamp(result, 0, 100);
			return result;
		}
	}

	/// <summary>
	/// Truncates the x coordinate to an int.
	/// </summary>
	int MoraleV2Manager.IMoraleEntity.MoralePosition
	{
		get
		{
			return (int)XZ.x;
		}
	}

	int MoraleV2Manager.IMoraleEntity.MoraleInitial
	{
		get
		{
			return creature.Template.MoraleV2.InitialMoral;
		}
	}

	int MoraleV2Manager.IMoraleEntity.MoraleAura
	{
		get
		{
			return creature.Template.MoraleV2.BDMoral;
		}
	}

	/// <summary>
	/// The aura distance behind the unit is MoralDistanceBack, so the left side uses it when moving
	/// right and the right side uses it when moving left; with a move direction of 0 both sides use
	/// the forward distance.
	/// </summary>
	int MoraleV2Manager.IMoraleEntity.MoraleAuraLeft
	{
		get
		{
			return Targeter.MoveDirectionX > 0 ? creature.Template.MoraleV2.MoralDistanceBack : creature.Template.MoraleV2.MoralDistanceForward;
		}
	}

	int MoraleV2Manager.IMoraleEntity.MoraleAuraRight
	{
		get
		{
			return Targeter.MoveDirectionX < 0 ? creature.Template.MoraleV2.MoralDistanceBack : creature.Template.MoraleV2.MoralDistanceForward;
		}
	}

	/// <summary>
	/// The this == null check uses Unity's overloaded equality, which is true once the object has
	/// been destroyed.
	/// </summary>
	public override bool IsDead {
		get {
			return creature.HealthPoints.IsEmpty || Disintegrated || (this == null);
		}
	}

	/// <summary>
	/// Both storm tweens are killed before the game object is destroyed.
	/// </summary>
	public override void Destroy() {
		Creature.Speed.KillStormTween();
		TweenUtils.KillAndNull(ref pullByStormTween);
		Destroy(gameObject);
		base.Destroy();
	}

	/// <summary>
	/// Returns 0 for damage types that have no freeze entry in the template.
	/// </summary>
	public override int GetAttackFreeze(DamageType damageType) {
		if (!creature.Template.Freeze.ContainsKey(damageType)) {
			return 0;
		}
		return creature.Template.Freeze[damageType];
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
		// Fatal data is stored once, on the first call made while the unit already counts as dead
		// and no direction is stored yet. A hit with direction 0 leaves the slot open; a null
		// dealer records UnitTeam.None.
		if (IsDead && (FatalDamageDirectionX == 0)) {
			FatalDamageDirectionX = dmgDirX;
			FatalDamageType = dmgType;
			FatalDamageDealerTeam = dealer == null ? UnitTeam.None : dealer.Team;
		}
		return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
	}

	protected virtual void OnDisable() {
		if (GameController.Instance != null)
		{
			GameController.Instance.UnitRegister.UnregisterUnit(this);
		}
	}

	/// <summary>
	/// Targeter must exist before any property that reads it. The integer Range overload excludes
	/// its maximum, so ExtraMoveX is 0..8.
	/// </summary>
	protected virtual void Awake() {
		Targeter = new UnitTargeter();
		ExtraMoveX = UnityEngine.Random.Range(0, 9);
	}

	protected void CheckSlowdownBySandstorm() {
		Creature.Speed.TrySlowdownByStorm(Targeter.MoveDirectionX, Creature.Template.PushInfo);
	}

	public void ApplyPoisonEffect()
	{
		BattleUnit.SetShieldEffects(true);
		healthBar.ChangeDefaultColor(Colors.PoisonColor);
	}

	/// <summary>
	/// Returns true only when the target actually changes; any change resets the melee-attacking
	/// flag.
	/// </summary>
	protected virtual bool SetTarget(ICommonBehaviour newTarget)
	{
		if (newTarget != Target) {
			Target = newTarget;
			IsAttackingMeleeTarget = false;
			return true;
		}

		return false;
	}

	protected void ClearTarget() {
		Target = null;
		IsAttackingMeleeTarget = false;
	}

	/// <summary>
	/// The target is ignored: every target takes the creature's current melee damage.
	/// </summary>
	private int GetDamageForTarget(ICommonBehaviour target) {
		return creature.MeleeDamage.Value;
	}

	/// <summary>
	/// The immortality window opens only when the configured time is positive. The do-while waits
	/// at least one fixed update and stops on death or clip end. The decal is the post-spawn sprite
	/// whose name ends with ResurrectFrom's name, or null if none matches.
	/// </summary>
	protected IEnumerator ProcessResurrect(int resClip) {
		float immortalTimeSeconds = BattleParams.Instance.ImmortalTimeAfterResurrectSeconds;
		if (0f < immortalTimeSeconds) {
			immortalResurrectTimeEnd = Time.fixedTime + immortalTimeSeconds;
		}

		BattleUnit.PlayClip(resClip);
		BattleUnit.SpriteScale = new Vector3(SpawnLookDirectionX, 1f, 1f);
		do {
			yield return WaitFor.FixedUpdate;
		}
		while (!IsDead && !BattleUnit.IsClipEnded);

		UnitDataScriptableObject unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(VisualType);
		Sprite decalSprite = unitData.SpritesAfterSpawn.Find((Sprite o) => o.name.EndsWith(ResurrectFrom.ToString()));

		GameController.Instance.CorpseManager.SpawnDecal(VisualType, CorpseManager.Decal.Spawn, XYZ, SpawnLookDirectionX, decalSprite);

		// shift resurrected unit after spawning unit decal according to spawn legs
		float spawnShift = Creature.Template.SpawnShift * -SpawnLookDirectionX;
		XYZ += new Vector3(spawnShift, 0f, 0f);
		ClearTarget();
	}

	/// <summary>
	/// Without idle it still yields one fixed update, so a calling loop always advances. Otherwise
	/// it plays the clip IdleCount times and stops early on death.
	/// </summary>
	protected IEnumerator CoIdle(int clip) {
		if (!HaveIdle) {
			yield return WaitFor.FixedUpdate;
			yield break;
		}
		for (int i = 0; i < Creature.Template.IdleCount; i++) {
			IEnumerator e = CoPlayClipOnce(clip);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			if (IsDead) {
				break;
			}
		}
	}

	/// <summary>
	/// Same as the other overload, but extraStopCondition is also checked after each full pass of
	/// the clip.
	/// </summary>
	protected IEnumerator CoIdle(int clip, System.Func<bool> extraStopCondition) {
		if (!HaveIdle) {
			yield return WaitFor.FixedUpdate;
			yield break;
		}
		for (int i = 0; i < Creature.Template.IdleCount; i++) {
			IEnumerator e = CoPlayClipOnce(clip);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			if (IsDead || extraStopCondition()) {
				break;
			}
		}
	}

	/// <summary>
	/// Death is checked before each wait, so a unit already dead yields nothing. The event delegate
	/// is cleared only when one was passed.
	/// </summary>
	protected IEnumerator CoPlayClipOnce(int clip, BattleUnit.AnimationEventDelegate onEvent = null) {
		BattleUnit.PlayClip(clip, onEvent);
		do {
			if (IsDead) {
				break;
			}
			yield return WaitFor.FixedUpdate;
		}
		while (!BattleUnit.IsClipEnded);
		if (onEvent != null) {
			BattleUnit.ClearEventDelegate(clip);
		}
	}

	/// <summary>
	/// Any running pull is killed and its progress reset, so each call starts a fresh pull. Frozen
	/// units are not moved.
	/// </summary>
	public void PullByStorm() {
		TweenUtils.KillAndNull(ref pullByStormTween);
		pullByStormDelta = 0f;
		if (IsFrozen) {
			return;
		}

		// Both the 8-unit distance and the 0.2 s duration pass through the template's push resist;
		// a fully resisted distance of 0 or less skips the tween.
		float delta = Creature.Template.PushInfo.ApplyResistTo(8f);
		float scaleSpeed = Creature.Template.PushInfo.ApplyResistTo(0.2f);

		if (delta <= 0f) {
			return;
		}
		// The tweened value runs from the stored delta up to the target, and each step subtracts
		// only the change from x. Example: steps 0→3→8 move x by -3 and then -5, for a total of
		// -8.
		pullByStormTween = DOTween.To(() => pullByStormDelta, v => {
			float diff = v - pullByStormDelta;
			XYZ -= new Vector3(diff, 0f, 0f);
			pullByStormDelta = v;
		}, delta, scaleSpeed)
			.OnKill(() => {
				pullByStormTween = null;
			});
	}

	/// <summary>
	/// Rest is skipped with probability Aggression percent. Example: aggression 70 skips on rolls
	/// 0..69, which is 70 of the 100 possible rolls. Units without idle never rest.
	/// </summary>
	protected virtual IEnumerator CoBeforeMeleeAttack(int clipWait) {
		if (!CanRest) {
			yield break;
		}
		if (Aggression > UnityEngine.Random.Range(0, 100)) {
			yield break;
		}
		IEnumerator idleAggressionEnumerator = CoDoActionBeforeAttack(clipWait);
		while (idleAggressionEnumerator.MoveNext()) {
			yield return idleAggressionEnumerator.Current;
		}
	}

	/// <summary>
	/// After the idle passes, the wait clip keeps repeating for as long as Aggression is 0, for
	/// example while the freeze debuff forces it to 0; death ends the loop.
	/// </summary>
	protected virtual IEnumerator CoDoActionBeforeAttack(int clipWait) {
		IEnumerator idleEnumerator = CoIdle(clipWait);

		while (idleEnumerator.MoveNext()) {
			yield return idleEnumerator.Current;
		}
		if (IsDead) {
			yield break;
		}
		while (Aggression == 0) {
			IEnumerator playOnceEnumerator = CoPlayClipOnce(clipWait);

			while (playOnceEnumerator.MoveNext()) {
				yield return playOnceEnumerator.Current;
			}

			if (IsDead) {
				yield break;
			}
		}
	}

	/// <summary>
	/// A dead target aborts the attack. With a positive AoE radius that the targeter accepts, every
	/// collected target is hit and true is returned if any hit lands; otherwise only a non-null
	/// target inside the melee zone is hit. The unit's move direction is used as the damage
	/// direction, and setCritical tags each attack's options.
	/// </summary>
	protected virtual bool Attack(bool isCritical) {
		if ((Target != null) && (Target.IsDead)) {
			return false;
		}
		bool attacked = false;
		DamageType damageType = creature.MeleeDamage.Type;
		bool canAoeAttackTarget = (creature.Template.AoeRadius > 0f) && Targeter.CanMeleeAoeAttackTarget(Target);
		System.Action<AttackOptions> setCritical = (AttackOptions o) => {
			o[AttackOption.Critical] = isCritical;
		};
		Targeter.GetMeleeAoeTargets(aoeTargets);
		int aoeAttackDirectionX = Targeter.MoveDirectionX;
		if (canAoeAttackTarget) {
			foreach (ICommonBehaviour aoeTarget in aoeTargets) {
                int dmg = GetDamageForTarget(aoeTarget);
                if (AttackManager.DoAttack(this, aoeTarget, dmg, damageType, aoeAttackDirectionX, setCritical)) {
					attacked = true;
				}
			}
			aoeTargets.Clear();
		}
		else {
			if (Target == null) {
				return false;
			}
			if (Targeter.IsTargetInMeleeZone(Target)) {
				int dmg = GetDamageForTarget(Target);
				attacked = AttackManager.DoAttack(this, Target, dmg, damageType, aoeAttackDirectionX, setCritical);
			}
		}
		return attacked;
	}

	/// <summary>
	/// Collects the hashed Melee clip, then Melee1, Melee2 and so on; a missing clip (id 0) stops
	/// the scan only from index 2. Example: with Melee1 and Melee3 only, index 2 is missing, so
	/// Melee3 is never added.
	/// </summary>
	protected virtual void InitAnimationClips() {
		MeleeAttackClips = new List<int>();
		int clip = BattleUnit.GetClip(ClipData.HashMelee);
		if (clip != 0) {
			MeleeAttackClips.Add(clip);
		}
		int clipNameIndex = 1;
		while (true) {
			clip = BattleUnit.GetClip("Melee" + clipNameIndex);
			if (clip != 0) {
				MeleeAttackClips.Add(clip);
			} else if (clipNameIndex >= 2) {
				break;
			}
			++clipNameIndex;
		}

		ClipMeleeCritical = BattleUnit.GetClip(ClipData.HashMeleeCritical);
	}

	/// <summary>
	/// The integer Range excludes its maximum, so every stored clip is equally likely. An empty
	/// list makes the indexer throw.
	/// </summary>
	protected int GetRandomMeleeAttackClip() {
		return MeleeAttackClips[UnityEngine.Random.Range(0, MeleeAttackClips.Count)];
	}

	/// <summary>
	/// Poison damage recolours the text, and critical hits enlarge it 1.5 times. The text is placed
	/// with a random offset above the unit plus the depth-based sprite offset.
	/// </summary>
	protected virtual void SpawnDamageText(int dmg, DamageType dmgType, bool isCritical, ICommonBehaviour dealer)
    {
        FxDamageText damageText = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        if (dmgType == DamageType.Poison) {
            damageText.ChangeColor(Colors.PoisonColor);
        }
        damageText.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(45, 60) + ApplySpriteOffsetY.Get(XYZ.z), -0.02f);
        damageText.Init(dmg);
        if (isCritical) {
            damageText.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        }
    }

    protected void SpawnBloodSplashAndCritText(int directionX)
    {
        FadingBattleFx fxBloodSplash = Instantiate(GameController.Instance.BattleEffects.FxBloodSplash);
        fxBloodSplash.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-2, 8), UnityEngine.Random.Range(41, 49) + ApplySpriteOffsetY.Get(XYZ.z), -0.01f);
        fxBloodSplash.transform.localScale = new Vector3(directionX, 1, 1);
        // The crit effect is created and parented to this unit only once, then respawned on later
        // calls.
        if (fxCritEffect == null)
        {
            fxCritEffect = Instantiate(GameController.Instance.BattleEffects.FxCritEffext);
            fxCritEffect.transform.SetParent(transform, true);
            fxCritEffect.transform.localPosition = fxCritEffect.Offset;
        }
        fxCritEffect.Spawn();
    }

    protected void SpawnBloodShot(int directionX)
    {
        FadingBattleFx fxBloodShot = Instantiate(GameController.Instance.BattleEffects.FxBloodShot);
        fxBloodShot.transform.localScale = new Vector3(-directionX, 1, 1);
        fxBloodShot.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(21, 29) + ApplySpriteOffsetY.Get(XYZ.z), -0.05f);
    }

    protected void SpawnSwatShot(int directionX)
    {
        FadingBattleFx fxSwatShot = Instantiate(GameController.Instance.BattleEffects.FxSwatShot);
        fxSwatShot.transform.localScale = new Vector3(-directionX, 1, 1);
        fxSwatShot.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(21, 29) + ApplySpriteOffsetY.Get(XYZ.z), -0.05f);
    }

    protected enum BloodType
    {
        None,
        Poison,
        Death
    }

    /// <summary>
    /// Each blood type has its own prefab, random offset and facing. Poison and common blood face
    /// against the hit direction, and death blood faces along it. The y position is the offset plus
    /// the fixed depth-based sprite offset, not the unit's own y.
    /// </summary>
    protected void SpawnBlood(int directionX, BloodType type) {
		BattleEffects battleEffects = GameController.Instance.BattleEffects;
		FadingBattleFx effect = null;
		float offsetX = 0f;
		float offsetY = 0f;
		float offsetZ = -0.01f;
		float torsionX = -1f;
		switch (type) {
		case BloodType.Poison:
			effect = battleEffects.FxPoisonBlood;
			offsetX = UnityEngine.Random.Range(-2, 2);
			offsetY = UnityEngine.Random.Range(13, 15);
			torsionX = -directionX;
			break;
		case BloodType.Death:
			effect = battleEffects.FxDeathBlood;
			offsetX = UnityEngine.Random.Range(5, 10);
			offsetY = UnityEngine.Random.Range(-12, -8);
			torsionX = directionX;
			break;
		default:
			effect = battleEffects.FxCommonBlood;
			offsetX = UnityEngine.Random.Range(-22, 22);
			offsetY = UnityEngine.Random.Range(21, 29);
			torsionX = -directionX;
			break;
		}

		var posX = offsetX + XYZ.x;
		var posY = offsetY + ApplyFixedSpriteOffsetY.Get(XYZ.z);
		var posZ = offsetZ + XYZ.z;

		FadingBattleFx fxCommonBlood = Instantiate(effect);
		// Parented to the shared blood holder with world position kept. When the animation
		// freezes, an ApplyParentByCategory component on the effect is enabled if present.
		fxCommonBlood.transform.SetParent(GameController.Instance.BloodHolder.transform, true);
		fxCommonBlood.transform.position = new Vector3(posX, posY, posZ);
		fxCommonBlood.transform.localScale = new Vector3(torsionX, 1, 1);
		fxCommonBlood.AnimationHandler.AnimationFreeze += () => {
			ApplyParentByCategory apply = fxCommonBlood.gameObject.GetComponent<ApplyParentByCategory>();
			if (apply != null) {
				apply.enabled = true;
			}
		};
	}

	/// <summary>
	/// Method-group delegates of the same method on the same instance compare equal, so repeated
	/// applies do not stack and Remove finds the earlier entry.
	/// </summary>
	void MoraleV2Manager.IMoraleEntity.ApplyMoraleDebuff(bool applyDebuff)
	{
		if (applyDebuff)
		{
			agilityModifiers.Add(MoralDebuffAgilityModifier);
			aggressionModifiers.Add(MoralDebuffAggressionModifier);
		}
		else
		{
			agilityModifiers.Remove(MoralDebuffAgilityModifier);
			aggressionModifiers.Remove(MoralDebuffAggressionModifier);
		}

		OnMoralDebuffApplied(applyDebuff);
	}

	/// <summary>
	/// Casting truncates toward zero. Example: agility 61 with penalty 0.5 gives -30.5, which
	/// becomes -30.
	/// </summary>
	private int MoralDebuffAgilityModifier() {
		return (int)(-creature.Agility * creature.Template.MoraleV2.AgilityPenalty);
	}

	private int MoralDebuffAggressionModifier() {
		return (int)(-creature.Aggression * creature.Template.MoraleV2.AggressionPenalty);
	}

	protected bool IsAwayFromBattlefield() {
		float xPos = XYZ.x;
		// we need to wait till all heroes will reach and kill all creeps to not stuck, such approx must work for all missions
		if (Targeter.MoveDirectionX > 0) {
			return xPos > 484f;
		}
		return xPos < -482f;
	}

	protected void RaiseRunAwayEvent() {
		RanAwayFromBattleField(this);
	}

	/// <summary>
	/// A fatal fire hit disintegrates the unit unless this is denied or it already happened. The
	/// unit is then announced as killed and unregistered, and explosive types roll their
	/// death-explosion chance.
	/// </summary>
	protected virtual void Die() {
		if ((!DenyFireDisintegration) && (!Disintegrated) && (FatalDamageType == DamageType.Fire)) {
			MarkDisintegrated();
			BattleUnit.SetBurningDisintegation();
		}

		Randomizer.GiveRageOnDeath();
		Randomizer.UpdateVisualBonusEffect();

		if (BattleUnit != null) {
			BattleUnit.SetShieldEffects(false);
			BattleUnit.DestroyCollider();
		}

		Events.Instance.RaiseUnitKilled(this);
		GameController.Instance.UnitRegister.UnregisterUnit(this);

		// death effects
		SmallExplosionInfo explosionInfo;
		if (UnitsWithSmallExplosionDeath.TryGetValue(CreatureType, out explosionInfo)) {
			if (UnityEngine.Random.Range(0, 100) < explosionInfo.Chance) {
				SmallExplosionDeath(CreatureType);
			}
		}
	}

	/// <summary>
	/// Sparks apply only to Range damage with a resist of at least 0.5.
	/// </summary>
	protected bool NeedSparkSpawn(DamageType dmgType) {
		float resist = GetResist(dmgType);
		return (dmgType == DamageType.Range) && (resist >= 0.5f);
	}

	/// <summary>
	/// Range hits produce a spark alone, or a swat or blood shot plus blood. ImmortalBoss hits
	/// produce a spark only, and all other types produce blood. In the shot branch the dealer is
	/// dereferenced, so it must not be null for those hits.
	/// </summary>
	protected void SpawnDamageEffect(ICommonBehaviour dealer, int damageDirX, int damageValue, DamageType dmgType, bool needSparkSpawn) {
		BloodType bloodType = (dmgType == DamageType.Poison) ? BloodType.Poison : BloodType.None;
		bool spawnBlood = false;
		if (dmgType == DamageType.Range) {
			if (needSparkSpawn) {
				SpawnSpark(damageDirX);
			}
			else {
				if (dealer.CreatureType == CreatureTemplate.CreatureType.h_swat && dmgType == DamageType.Range) {
					SpawnSwatShot(damageDirX);
				} else {
					SpawnBloodShot(damageDirX);
				}
				spawnBlood = true;
			}
		}
		else if (dmgType == DamageType.ImmortalBoss) {
			SpawnSpark(damageDirX);
		}
		else {
			spawnBlood = true;
		}

        if (spawnBlood) {
			// Poison hits with zero damage spawn no blood; any blood spawned on a dead unit
			// becomes death blood.
			if ((damageValue > 0) || (bloodType == BloodType.None)) {
				if (IsDead) {
					bloodType = BloodType.Death;
				}
				SpawnBlood(damageDirX, bloodType);
			}
		}
	}

	private void SpawnSpark(int directionX) {
		FadingBattleFx fxBigSpark = Instantiate(GameController.Instance.BattleEffects.FxBigSpark);
		fxBigSpark.transform.localScale = new Vector3(directionX, 1f, 1f);
		fxBigSpark.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-2, 2), UnityEngine.Random.Range(30, 40) + ApplySpriteOffsetY.Get(XYZ.z), -0.03f);
	}

	/// <summary>
	/// Width and depth both equal the collider diameter. Example: radius 6 gives 12.
	/// </summary>
	public override void SpawnerInitialization(Spawner.SpawnInfo info) {
		base.SpawnerInitialization(info);
		VisualType = info.VisualType;
		ResurrectCounter = info.ResurrectCounter;
		float unitDiameter = info.BattleUnit.CapsuleCollider.radius * 2f;
		Width = unitDiameter;
		Depth = unitDiameter;
	}

	protected void CreateHealthBar() {
		// ReferenceEquals bypasses Unity's null overload, so a bar that was ever assigned, even a
		// destroyed one, blocks re-creation.
		if (!ReferenceEquals(healthBar, null)) {
			return;
		}
		if (SpawnBarOffset == 0f) {
			throw new System.InvalidOperationException("SpawnBarOffset is 0 for unit " + CreatureType);
		}
		healthBar = Instantiate(GameController.Instance.BattleEffects.FxHealthBar);
		// Parented without keeping its world position, so the bar sits SpawnBarOffset above the
		// sprite container's origin.
		healthBar.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
		healthBar.transform.localPosition = new Vector3(0f, SpawnBarOffset, -0.01f);
		healthBar.Init(Creature.HealthPoints, CreatureType == CreatureTemplate.CreatureType.z_cephalopoda, Team == UnitTeam.Left && GameController.Settings.Mode == GameController.Mode.PvP);
		healthBar.ShowHealthWhenFull = GameController.Settings.Mode == GameController.Mode.PvP;

		if (GameController.Settings.Mode == GameController.Mode.PvP && UnitsManager.IsHumanPerson(CreatureType)) {
			healthBar.CreatePVPBadge(CreatureType, Team);
		}
	}

	/// <summary>
	/// The new unit's team depends on the game mode, and unknown modes use UnitTeam.None. It spawns
	/// at the same x, with z shifted by offsetZ, the same move direction, this type as its source
	/// and the same resurrect counter; this unit then raises Died and destroys itself.
	/// </summary>
	public void ConvertTo(CreatureTemplate.CreatureType unitId, float offsetZ = 0f) {
		MarkDisintegrated(); // prevent corpse spawn
		UnitTeam targetTeam = UnitTeam.None;
		switch (GameController.Settings.Mode) {
			case GameController.Mode.Campaign:
				targetTeam = CorpseManager.GetSpawnTeamCampaignMission(unitId);
				break;
			case GameController.Mode.PvP:
				targetTeam = CorpseManager.GetSpawnTeamPVPMission(unitId, Team);
				break;
			case GameController.Mode.WallMart:
			case GameController.Mode.Xmas:
			case GameController.Mode.Rage:
				targetTeam = CorpseManager.GetSpawnTeamCommonMission(unitId);
				break;
			case GameController.Mode.CornFarm:
				targetTeam = CorpseManager.GetSpawnTeamBanditsMission(unitId);
				break;
			default:
				targetTeam = UnitTeam.None;
				break;
		}
		GameController.Instance.GetTeam(targetTeam).Spawner.SpawnUnit(unitId,
			XZ.x, XZ.y + offsetZ, Targeter.MoveDirectionX, Colors.DefaultUnitColor, CreatureType, ResurrectCounter, false);
		RaiseDied();
		Destroy();
	}

	/// <summary>
	/// Non-disintegrated units that DeadConversion maps to a type other than none are converted
	/// instead of dying normally. Otherwise the death clip, if any, plays facing
	/// GetDieAnimationScaleX, the completion hook runs, the clip's delegate is cleared, and Died is
	/// raised.
	/// </summary>
	protected IEnumerator CoDie(int clipDeath) {
		if (!Disintegrated) {
            CreatureTemplate.CreatureType convertedUnitType = BattleParams.Instance.DeadConversion.TryConvert(creature.Template.UnitId);
			if (convertedUnitType != CreatureTemplate.CreatureType.none) {
                ConvertTo(convertedUnitType, 0f);
				yield break;
			}
		}
		if (clipDeath != 0) {
			BattleUnit.SpriteScale = GetDieAnimationScaleX();
			BattleUnit.PlayClip(clipDeath, OnDieAnimEvent);
			do {
				yield return WaitFor.FixedUpdate;
			}
			while (!BattleUnit.IsClipEnded);
			OnDieAnimationComplete();
			BattleUnit.ClearEventDelegate(clipDeath);
		}
		RaiseDied();
	}

	/// <summary>
	/// The parameter is a creature type and must be a key of the table, or the indexer throws.
	/// Example: a grenader whose fatal hit travelled -1 explodes 38 units to the left.
	/// </summary>
	protected void SmallExplosionDeath(CreatureTemplate.CreatureType creature) {
		if (BattleUnit != null) {
			BattleUnit.StopAllMoraleIndications();
		}
		Vector3 posoffset = new Vector3(FatalDamageDirectionX * UnitsWithSmallExplosionDeath[creature].OffsetX, 0f, 0f);
		GameController.Instance.AoeTemplates.Spawn(UnitsWithSmallExplosionDeath[creature].Template, XYZ + posoffset);
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => {
			m.SmallExplosion(BattleUnit.AudioSource);
		});
		MarkDisintegrated();
		if ((!DenyFireDisintegration) && UnitsWithSmallExplosionDeath[creature].BurningDisintegration) {
			BattleUnit.SetBurningDisintegation();
		}
	}

	/// <summary>
	/// The label is built by a lambda, so the type and class string is formatted only when the
	/// checker asks for it.
	/// </summary>
	protected void CheckTimelessWhileInMainCoroutine() {
		mainCoroutineWhileChecker.CheckTimelessWhile(() => {
			return string.Format("{0} {1}", CreatureType, this.GetType());
		});
	}

	/// <summary>
	/// Faces the death animation against the direction of the fatal hit.
	/// </summary>
	protected virtual Vector3 GetDieAnimationScaleX() {
		return new Vector3(-FatalDamageDirectionX, 1f, 1f);
	}

	public override void SetFreezeEffect(bool isFreezeActive) {
		base.SetFreezeEffect(isFreezeActive);

		// Refreezing cancels a pending debuff timer, so the debuff window restarts from the next
		// unfreeze.
		if (isFreezeActive) {
			if (delayedFreezeDebuffCancel != null) {
				StopCoroutine(delayedFreezeDebuffCancel);
				delayedFreezeDebuffCancel = null;
			}
		}
		else {
			// While a timer is already running, another unfreeze neither reapplies the debuff nor
			// extends it.
			if (delayedFreezeDebuffCancel != null) {
				return;
			}

			if (!HaveResistForFreezeDebuff) {
				FreezeDebuffActive = true;
				FreezeDebuffActiveChanged();
			}

			if (IsDead) { // must not start on dead units, otherwise debuff will never be disabled
				return;
			}

			delayedFreezeDebuffCancel = StartCoroutine(DelayedFreezeDebuffCancel());
		}
	}

	/// <summary>
	/// Example: a debuff time of 3 s started at 5 s ends at 8 s. The flag is cleared and the event
	/// raised only if the debuff was set, so resistant units raise nothing. Nulling the handle lets
	/// the next unfreeze start a new timer.
	/// </summary>
	private IEnumerator DelayedFreezeDebuffCancel() {
		float debuffTime = BattleParams.Instance.UnitFreezeDebuffTime;

		float cancellDebuffTime = Time.fixedTime + debuffTime;

		while (Time.fixedTime < cancellDebuffTime) {
			yield return WaitFor.FixedUpdate;
		}
		if (FreezeDebuffActive) {
			FreezeDebuffActive = false;
			FreezeDebuffActiveChanged();
		}

		delayedFreezeDebuffCancel = null;
	}

	/// <summary>
	/// Hook called after every morale debuff change, with true when it was applied.
	/// </summary>
	protected virtual void OnMoralDebuffApplied(bool debuffApplied) {
	}

	/// <summary>
	/// Passed to the death clip as its animation event handler.
	/// </summary>
	protected virtual void OnDieAnimEvent() {
	}

	protected virtual void OnDieAnimationComplete() {
	}

	protected virtual void ResurrectActions() {
	}

	/// <summary>
	/// Throws unless a subclass overrides it.
	/// </summary>
	public virtual IEnumerable<ICommonBehaviour> GetTargets() {
        throw new System.Exception("GetTargets() is not implemented for " + Creature.Template.UnitId);
	}
}
