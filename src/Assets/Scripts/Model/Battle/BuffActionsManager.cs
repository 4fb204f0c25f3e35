/*
 * Runs the three in-battle buffs: a panel click spends one stored buff and starts it, and a
 * per-buff BuffState, indexed by the buff's enum value, tracks its start time, duration and use
 * count. Only one buff is active at a time: ActiveBuff holds it until FixedUpdate sees its state
 * time out, and DeactivateBuff then undoes its effect and raises BuffExpired. The water buff hooks
 * Game.Updated to spawn loot at a fixed interval. The team buff raises melee and weapon damage on
 * left-side units, applied both to units already present (through a coroutine) and to units added
 * later (through the register event). Dispose must be called to detach every event handler this
 * object adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuffActionsManager : IDisposable
{
	private BuffPanel_v2 buffPanel;


	private List<ICommonBehaviour> unitsBuffedWithEnhancedTeam = new List<ICommonBehaviour>();
	private List<BuffState> buffStates = new List<BuffState>(3);

	private bool isWaterDropEnabled;
	private int waterAmountPerDrop;
	private float waterDropInterval;

	/// <summary>
	/// Starts with an empty handler, so DeactivateBuff can raise it without a null check.
	/// </summary>
	public event Action<BuffManager.Type> BuffExpired = type => { };


	public BuffActionsManager(BuffPanel_v2 buffPanel)
	{
		this.buffPanel = buffPanel;
		ActiveBuff = BuffManager.Type.None;

		waterAmountPerDrop = BattleParams.Instance.WaterBuffDropAmount;

		// Seconds between water drops.
		waterDropInterval = BuffManager.Instance.GetBuffRankDependentValue(BuffManager.Type.ImprovedGenerator,
			BuffManager.RankDependentType.Value);

		var buffLevel = BuffManager.Instance.Level;
		// Creates states for enum values 0, 1 and 2, so buffStates[(int)type] finds a buff's
		// state.
		for (int i = 0; i < 3; ++i)
		{
			var type = (BuffManager.Type)i;
			buffStates.Add(new BuffState(type, buffLevel));
		}

		GameController.Instance.UnitRegister.LeftUnitAdded += OnLeftUnitAdded;
		GameController.Instance.UnitRegister.LeftUnitRemoved += OnLeftUnitRemoved;
		GameController.Instance.BattleEnded += OnBattleEnded;

		buffPanel.BuffButtonClicked += OnBuffClicked;
		// buff units already added to battle
		GameController.Instance.StartCoroutine(BuffUnits());
	}

	/// <summary>
	/// Activation count per buff, read from each state.
	/// </summary>
	public IEnumerable<KeyValuePair<BuffManager.Type, int>> UsedBattleBuffs =>
		buffStates.Select(s => new KeyValuePair<BuffManager.Type, int>(s.BuffType, s.UseCount));

	public BuffManager.Type ActiveBuff { get; private set; }

	public void Dispose()
	{
		// Skips unsubscribing when the controller is already gone.
		if (GameController.Instance != null)
		{
			GameController.Instance.UnitRegister.LeftUnitAdded -= OnLeftUnitAdded;
			GameController.Instance.UnitRegister.LeftUnitRemoved -= OnLeftUnitRemoved;
			GameController.Instance.BattleEnded -= OnBattleEnded;
		}

		buffPanel.BuffButtonClicked -= OnBuffClicked;

		// Also detaches the water-drop handler from Game.Updated if it is still attached.
		SetWaterDropEnabled(false);
	}

	public void FixedUpdate(float fixedDeltaTime)
	{
		// IsActive may turn false by itself when its time is up
		if ((ActiveBuff != BuffManager.Type.None) && !buffStates[(int)ActiveBuff].IsActive)
		{
			DeactivateBuff(ActiveBuff);
		}
	}

	#region  EnhancedTeam

	public bool IsUnitBuffedWithEnhancedTeam(ICommonBehaviour unit)
	{
		return unitsBuffedWithEnhancedTeam.Contains(unit);
	}

	#endregion

	private bool IsBuffStartAvailable()
	{
		// Allows a start only while the battle is in progress and no buff is running.
		if ((GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress) || (ActiveBuff != BuffManager.Type.None))
			return false;
		return true;
	}

	#region  Buff activation


	private void OnBuffClicked(BuffManager.Type buffType)
	{
		if (!IsBuffStartAvailable())
		{
			return;
		}

		// Takes one buff out of storage before activating it.
		BuffManager.Instance.AddBuffToStorage(buffType, -1);
		ActivateBuff(buffType);
	}

	/// <summary>
	/// Does not check availability itself; OnBuffClicked does that before calling it.
	/// </summary>
	public void ActivateBuff(BuffManager.Type buffType)
	{
		buffPanel.AnimateClickedBuff(buffType);
		ActiveBuff = buffType;

		// Throws if this buff's timed state is still running.
		buffStates[(int)buffType].Activate();

		switch (buffType)
		{
			case BuffManager.Type.ImprovedGenerator:
				SetWaterDropEnabled(true);
				break;

			case BuffManager.Type.EnhancedTeam:
				GameController.Instance.StartCoroutine(BuffUnits());
				// buffs all units already added to battle
				break;

			case BuffManager.Type.EnergyDrink:
				GameController.Instance.CooldownManager.SetBuffActive(true);
				break;
		}
	}

	private void DeactivateOnBuffAppearanceEffectCompleted(BuffManager.Type type)
	{
		DeactivateBuff(type);
	}

	private void DeactivateBuff(BuffManager.Type buffType)
	{
		// Only the current buff can be deactivated; any other type throws.
		if (ActiveBuff != buffType)
			throw new InvalidOperationException($"{buffType} {ActiveBuff}");
		ActiveBuff = BuffManager.Type.None;

		switch (buffType)
		{
			case BuffManager.Type.ImprovedGenerator:
				SetWaterDropEnabled(false);
				break;

			case BuffManager.Type.EnhancedTeam:
				break;

			case BuffManager.Type.EnergyDrink:
				GameController.Instance.CooldownManager.SetBuffActive(false);
				break;

			// Types other than the three handled buffs throw here, after ActiveBuff was already
			// cleared.
			default:
				throw new InvalidOperationException($"{buffType}");
		}

		BuffExpired(buffType);
	}

	#endregion

	#region  ImprovedGenerator

	private void SetWaterDropEnabled(bool isEnabled)
	{
		if (isWaterDropEnabled == isEnabled)
		{
			return;
		}

		if (isEnabled)
		{
			Game.Instance.Updated += OnUpdated;
			// The first drop comes one second after enabling.
			nextGainTime = Time.fixedTime + 1;
		}
		else
		{
			Game.Instance.Updated -= OnUpdated;
		}

		isWaterDropEnabled = isEnabled;
	}

	private float nextGainTime = 0;

	private void OnUpdated()
	{
		if (nextGainTime <= Time.fixedTime)
		{
			// Advances from the scheduled time rather than from now. If updates lag behind by
			// several intervals, each update drops one water until it catches up.
			nextGainTime += waterDropInterval;
			DropOneWater();
		}
	}

	private void DropOneWater()
	{
		FxLoot fxLoot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
		Vector3 v = new Vector3(0f, 0f, 0f);
		// Drops land between the left base's right edge + 20 and either the right base's left edge
		// − 20 or the barricade − 64. For example, Right = 100 and a barricade at 300 give x = 120
		// and x2 = 236.
		int x = (int)GameController.Instance.LeftTeam.Base.Right + 20;
		int x2 = (int)GameController.BarricadePosition.x - 44 - 20;
		if (GameController.Instance.RightTeam.Base != null)
		{
			x2 = (int)GameController.Instance.RightTeam.Base.Left - 20;
		}

		// The integer Random.Range excludes its maximum, so the +1 makes x2 reachable: 120..236 in
		// the example.
		v.x = UnityEngine.Random.Range(x, x2 + 1);
		v.z = UnityEngine.Random.Range(0f, 92f);
		fxLoot.Init(BattleLoot.InBattleItemType.Water, waterAmountPerDrop);
		fxLoot.transform.position = v;
	}

	#endregion

	#region  EnhancedTeam

	private IEnumerator BuffUnits()
	{
		var candidates = GameController.Instance.UnitRegister.LeftUnits
			.ToList(); // need to copy because the units list may change while iterating

		foreach (var candidate in candidates)
		{
			if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
				break;
			// Skips units that left the register while earlier units were being buffed.
			if (!GameController.Instance.UnitRegister.LeftUnits.Contains(candidate))
				continue;

			if (candidate.IsDead)
				continue;

			OnLeftUnitAdded(candidate);

			// small delay between each unit
			float endTime = Time.fixedTime + 0.5f;
			// Waits 0.5 s of fixed time after each unit, so buffing many units spreads over
			// several seconds.
			while (Time.fixedTime < endTime)
				yield return WaitFor.FixedUpdate;
		}
	}

	private void OnLeftUnitAdded(ICommonBehaviour beh)
	{
		var u = beh as CommonUnitBehaviour;
		if (u == null)
			return;

		// Reads the state at index 0.
		var state = buffStates[0]; // first buff - enhancedTeam(hardcoded)

		// The already-buffed check keeps a unit reached by both the event and the coroutine from
		// being buffed twice.
		if (state.IsActive && !IsUnitBuffedWithEnhancedTeam(u))
		{
			ApplyEnhancedTeam(u);
		}
	}

	private void OnLeftUnitRemoved(ICommonBehaviour beh)
	{
		if (!(beh is CommonUnitBehaviour))
			return;

		var unit = (CommonUnitBehaviour)beh;
		unit.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);

		// Drops the unit so the buffed list holds only units that are still registered.
		unitsBuffedWithEnhancedTeam.Remove(beh);
	}


	private void ApplyEnhancedTeam(CommonUnitBehaviour unit)
	{
		var buffType = BuffManager.Type.EnhancedTeam;
		DoBuffEffect(unit, buffType);


		unitsBuffedWithEnhancedTeam.Add(unit);

		var buffCoeff = BuffManager.Instance.GetBuffCoeff(buffType);
		var c = unit.Creature;
		// The delta is added once per unit; the buffed list guards against applying it again.
		var delta = GetBuffDelta(c.MeleeDamage.Value, buffCoeff);
		c.MeleeDamage.Value += delta;
		if (c.Weapon != null)
		{
			delta = GetBuffDelta(c.Weapon.Damage.Value, buffCoeff);
			c.Weapon.Damage.Value += delta;
		}
	}

	private void DoBuffEffect(CommonUnitBehaviour unit,BuffManager.Type buffType)
	{
		unit.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Rage);

		FxBuff fxBuff = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBuff);
		fxBuff.transform.SetParent(unit.BattleUnit.SpriteContainer.transform, false);
		fxBuff.Init(buffType, true);
	}

	#endregion

	private void OnBattleEnded()
	{
		RemoveBuffIndications();
	}

	private void RemoveBuffIndications()
	{
		// EnhancedTeam
		foreach (var unit in GameController.Instance.UnitRegister.LeftUnits)
		{
			var u = unit as CommonUnitBehaviour;
			if (u != null)
			{
				u.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);
			}
		}
	}

	private int GetBuffDelta(int param, float buffCoeff)
	{
		// Rounds up the extra amount: for example, 10 with a coefficient of 1.25 gives 2.5, which
		// becomes 3.
		return Mathf.CeilToInt(param * (buffCoeff - 1f));
	}

	#region Remaining time

	public TimeSpan GetRemainingTime(BuffManager.Type buffCalled)
	{
		return buffStates[(int)buffCalled].TimeRemaining;
	}

	#endregion

	class BuffState
	{
		public BuffState(BuffManager.Type type, int buffLevel)
		{
			BuffType = type;
			inGameDuration = BuffManager.Instance.GetBuffRankDependentValue(type, BuffManager.RankDependentType.InGameDuration, buffLevel);
		}

		public BuffManager.Type BuffType { get; private set; }

		/// <summary>
		/// A state that was never activated starts at float.MinValue, so it reads as inactive
		/// unless its duration is zero.
		/// </summary>
		public bool IsActive => (inGameDuration == 0) || (Time.fixedTime < startTime + inGameDuration);

		/// <summary>
		/// Clamped at zero, so an expired, unused or zero-duration buff reports no time left.
		/// </summary>
		public TimeSpan TimeRemaining => TimeSpan.FromSeconds(Math.Max(0.0f, startTime + inGameDuration - Time.fixedTime));

		public int UseCount { get; private set; }

		public void Activate()
		{
			// Buffs with zero duration may be activated repeatedly; timed buffs must have expired
			// first.
			if (IsActive && (inGameDuration != 0.0f))
				throw new InvalidOperationException("buff is already active");

			startTime = Time.fixedTime;
			if (!IsActive)
				throw new InvalidOperationException("failed to activate buff");

			UseCount++;
		}

		private float inGameDuration;
		private float startTime = float.MinValue;
	}
}
