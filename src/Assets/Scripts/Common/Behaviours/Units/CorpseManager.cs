/*
 * On each death reported by the unit register, a corpse effect is placed where the unit stood,
 * with a lifetime chosen by its visual type. For types in the resurrection table that did not die
 * by fire, a coroutine runs on the game controller; after the table's delay it removes the corpse
 * and spawns the mapped unit through the chosen team's spawner. The corpse list and the
 * corpse-to-coroutine map are kept in step by RemoveCorpse, which lifetime end, resurrection and
 * FadeAllCorpses all go through. Static helpers pick the team a spawned unit joins in each game
 * mode, and decal spawning places a timed sprite effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The bodies left on the road: corpses of fallen units, the ones that rise again as other units, and ground decals.
public class CorpseManager
{
	/// <summary>
	/// Spawn decals get the creature's vertical animation offset applied to their sprite; Death
	/// decals keep the sprite at the position given.
	/// </summary>
	public enum Decal
	{
		Spawn,
		Death
	}

	/// <summary>
	/// What a dead creature type rises as, and how many seconds of fixed time pass before it does.
	/// </summary>
	public class ResurrectingInfo
	{
		public ResurrectingInfo(CreatureTemplate.CreatureType resurrectTo, float delay)
		{
			ResurrectTo = resurrectTo;
			Delay = delay;
		}

		public CreatureTemplate.CreatureType ResurrectTo { get; private set; }
		public float Delay { get; private set; }
	}

	/// <summary>
	/// Seconds a corpse stays for ordinary types; GetCorpseLifeTime gives bosses the 20-second
	/// value instead.
	/// </summary>
	private const float CorpseLifeTime = 10f;
	private const float BossCorpseLifeTime = 20f;
	private const float DecalVisibleTime = 5f;
	private const float DecalHidingTime = 2f;

	/// <summary>
	/// Keyed by the dead unit's CreatureType, not its visual type. For example, an h_farmer that
	/// dies rises as z_naked after 3 seconds, while z_undead and z_soldier rise as themselves after
	/// 4. A type missing from this table leaves only a corpse.
	/// </summary>
	private static readonly Dictionary<CreatureTemplate.CreatureType, ResurrectingInfo> Resurrecting = new Dictionary<CreatureTemplate.CreatureType, ResurrectingInfo>
	{
		{ CreatureTemplate.CreatureType.h_naked, new ResurrectingInfo(CreatureTemplate.CreatureType.z_naked, 3f) },
		{ CreatureTemplate.CreatureType.h_farmer, new ResurrectingInfo(CreatureTemplate.CreatureType.z_naked, 3f) },
		{ CreatureTemplate.CreatureType.h_builder, new ResurrectingInfo(CreatureTemplate.CreatureType.z_builder, 3f) },
		{ CreatureTemplate.CreatureType.h_cop, new ResurrectingInfo(CreatureTemplate.CreatureType.z_cop, 3f) },
		{ CreatureTemplate.CreatureType.h_cheechmarin, new ResurrectingInfo(CreatureTemplate.CreatureType.z_cheechmarin, 3f) },
		{ CreatureTemplate.CreatureType.h_firefighter, new ResurrectingInfo(CreatureTemplate.CreatureType.z_firefighter, 3f) },
		{ CreatureTemplate.CreatureType.h_heavyGuard, new ResurrectingInfo(CreatureTemplate.CreatureType.z_heavyGuard, 3f) },
		{ CreatureTemplate.CreatureType.h_swat, new ResurrectingInfo(CreatureTemplate.CreatureType.z_swat, 3f) },
		{ CreatureTemplate.CreatureType.h_glenn, new ResurrectingInfo(CreatureTemplate.CreatureType.h_glenn2, 2f) },
		{ CreatureTemplate.CreatureType.z_undead, new ResurrectingInfo(CreatureTemplate.CreatureType.z_undead, 4f) },
		{ CreatureTemplate.CreatureType.z_soldier, new ResurrectingInfo(CreatureTemplate.CreatureType.z_soldier, 4f) },
	};

	/// <summary>
	/// UnitIgnoresFatalDamageDirection matches the visual type passed in against this set.
	/// </summary>
	private static readonly HashSet<CreatureTemplate.CreatureType> IgnoringFatalDamageDirection = new HashSet<CreatureTemplate.CreatureType>
	{
		CreatureTemplate.CreatureType.z_boss,
		CreatureTemplate.CreatureType.z_cephalopoda,
		CreatureTemplate.CreatureType.z_boomer,
		CreatureTemplate.CreatureType.z_cop,
	};

	/// <summary>
	/// corpses holds every corpse still on the road; resurrections holds only the corpses whose
	/// resurrection wait is still running.
	/// </summary>
	private readonly List<FxCreatureCorpse> corpses = new List<FxCreatureCorpse>();
	private readonly Dictionary<FxCreatureCorpse, Coroutine> resurrections = new Dictionary<FxCreatureCorpse, Coroutine>();

	public CorpseManager()
	{
		// This death event is the only place corpses are created.
		GameController.Instance.UnitRegister.UnitDied += OnUnitDied;
	}

	public bool HasCorpses
	{
		get { return corpses.Count > 0; }
	}

	public static bool IsResurrectingCreature(CreatureTemplate.CreatureType type)
	{
		return Resurrecting.ContainsKey(type);
	}

	public static ResurrectingInfo GetResurrectingInfo(CreatureTemplate.CreatureType type)
	{
		// The dictionary indexer throws for a type that is not in the table, so callers check
		// IsResurrectingCreature first.
		return Resurrecting[type];
	}

	public static float GetCorpseLifeTime(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsBoss(type) ? BossCorpseLifeTime : CorpseLifeTime;
	}

	public static UnitTeam GetSpawnTeamCampaignMission(CreatureTemplate.CreatureType unitId)
	{
		// In the campaign, zombies and bandits join the right team and all others the left, so a
		// resurrected z_cop spawns on the right.
		return UnitsManager.IsZombie(unitId) || UnitsManager.IsBandit(unitId) ? UnitTeam.Right : UnitTeam.Left;
	}

	public static UnitTeam GetSpawnTeamPVPMission(CreatureTemplate.CreatureType unitId, UnitTeam deadUnitTeam)
	{
		// In PvP a zombie spawns neutral, while a non-zombie such as h_glenn2 keeps the team the
		// dead unit fought for.
		return UnitsManager.IsZombie(unitId) ? UnitTeam.Neutral : deadUnitTeam;
	}

	public static UnitTeam GetSpawnTeamCommonMission(CreatureTemplate.CreatureType unitId)
	{
		return UnitsManager.IsZombie(unitId) ? UnitTeam.Right : UnitTeam.Left;
	}

	public static UnitTeam GetSpawnTeamBanditsMission(CreatureTemplate.CreatureType unitId)
	{
		// Zombies are tested first, so a type that counts as both zombie and bandit goes to the
		// neutral team.
		if (UnitsManager.IsZombie(unitId))
		{
			return UnitTeam.Neutral;
		}

		return UnitsManager.IsBandit(unitId) ? UnitTeam.Right : UnitTeam.Left;
	}

	public bool UnitIgnoresFatalDamageDirection(CreatureTemplate.CreatureType visualType)
	{
		return IgnoringFatalDamageDirection.Contains(visualType);
	}

	public IEnumerable<Vector3> GetCorpsePositions()
	{
		// ToList takes a snapshot, so corpses removed later do not change what the caller is
		// enumerating.
		return corpses.Select(c => c.transform.position).ToList();
	}

	public void FadeAllCorpses()
	{
		// Iterates over a copy because RemoveCorpse removes from corpses. Removal also stops any
		// resurrection that is pending.
		foreach (var corpse in corpses.ToList())
		{
			RemoveCorpse(corpse);
			corpse.Hide(true);
		}
	}

	public void SpawnDecal(CreatureTemplate.CreatureType visualType, Decal decal, Vector3 xyz, int lookDirectionX, Sprite sprite)
	{
		FxDecal fx = SpawnDecal(sprite, xyz, lookDirectionX);
		if (decal == Decal.Spawn)
		{
			CreatureTemplate.ApplyAnimOffsetY(visualType, fx.SpriteRenderer.transform);
		}
	}

	public FxDecal SpawnDecal(Sprite sprite, Vector3 xyz, int lookDirectionX)
	{
		// The int look direction becomes scaleX, so -1 mirrors the sprite horizontally and 1
		// leaves it as it is.
		return SpawnDecal(sprite, xyz, lookDirectionX, Vector3.zero);
	}

	public FxDecal SpawnDecal(Sprite sprite, Vector3 xyz, float scaleX, Vector3 spriteLocalPosition)
	{
		// The decal is parented to EffectsParent while keeping its world position. It is then
		// shown for 5 seconds and hidden over 2.
		FxDecal fx = Object.Instantiate(GameController.Instance.BattleEffects.FxDecal);
		fx.transform.SetParent(GameController.Instance.EffectsParent, true);
		fx.transform.position = xyz;
		fx.SpriteRenderer.transform.localPosition = spriteLocalPosition;
		fx.Scale = new Vector3(scaleX, 1f, 1f);
		fx.Init(sprite, DecalVisibleTime, DecalHidingTime);
		return fx;
	}

	private void OnUnitDied(ICommonBehaviour behaviour)
	{
		var unit = behaviour as CommonUnitBehaviour;
		// Units that disintegrated, and units without a BattleUnit, leave no corpse and so cannot
		// resurrect.
		if (unit == null || unit.Disintegrated || unit.BattleUnit == null)
		{
			return;
		}

		FxCreatureCorpse corpse = Object.Instantiate(GameController.Instance.BattleEffects.FxCreatureCorpse);
		corpse.transform.SetParent(GameController.Instance.EffectsParent, true);
		corpse.transform.position = unit.XYZ;
		corpse.Scale = unit.Scale;
		// This handler is detached again in RemoveCorpse, which is also where the corpse leaves
		// the list.
		corpse.CorpseLifeTimeEnded += OnCorpseLifeTimeEnded;
		corpse.Init(unit.VisualType, GetCorpseLifeTime(unit.VisualType));
		corpses.Add(corpse);

		// A fire death prevents resurrection. Resurrection is looked up by CreatureType, while the
		// corpse's look and lifetime use VisualType.
		if (IsResurrectingCreature(unit.CreatureType) && unit.FatalDamageType != DamageType.Fire)
		{
			// The coroutine runs on the GameController. Its handle is stored so that RemoveCorpse
			// can stop it if the corpse goes first.
			resurrections[corpse] = GameController.Instance.StartCoroutine(CoResurrect(corpse, unit));
		}
	}

	private IEnumerator CoResurrect(FxCreatureCorpse corpse, CommonUnitBehaviour unit)
	{
		// Everything needed from the dead unit is read before the wait, so the spawn uses values
		// from the moment of death. The counter passed on is one higher than the dead unit's, and
		// the look direction is the negated death offset.
		var info = GetResurrectingInfo(unit.CreatureType);
		var deadType = unit.VisualType;
		var deadTeam = unit.Team;
		var counter = unit.ResurrectCounter + 1;
		var lookDirectionX = -unit.PositionDirectionOffsetOnDeath;
		var position = corpse.transform.position;

		// Polls fixed time once per FixedUpdate. A death at fixedTime 12.0 with a 3-second delay
		// spawns on the first fixed step at or after 15.0.
		float endTime = Time.fixedTime + info.Delay;
		while (Time.fixedTime < endTime)
		{
			yield return WaitFor.FixedUpdate;
		}

		// From here on the corpse is an ordinary one. If the battle is no longer in progress, it
		// stays until its lifetime ends or FadeAllCorpses runs.
		resurrections.Remove(corpse);
		if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
		{
			yield break;
		}

		RemoveCorpse(corpse);
		corpse.Hide(false);

		// PvP uses the PvP team rule; every other mode uses the campaign rule.
		UnitTeam team = GameController.Settings.Mode == GameController.Mode.PvP
			? GetSpawnTeamPVPMission(info.ResurrectTo, deadTeam)
			: GetSpawnTeamCampaignMission(info.ResurrectTo);
		GameController.Instance.GetTeam(team).Spawner.SpawnUnit(info.ResurrectTo, position.x, position.z, lookDirectionX,
			Colors.DefaultUnitColor, deadType, counter);
	}

	private void OnCorpseLifeTimeEnded(FxCreatureCorpse corpse)
	{
		// A pending resurrection keeps the corpse past its lifetime, and the coroutine removes it
		// when the wait ends.
		if (resurrections.ContainsKey(corpse))
		{
			return;
		}

		RemoveCorpse(corpse);
		corpse.Hide(true);
	}

	/// <summary>
	/// Every caller goes through this to take a corpse out of tracking: it stops and forgets the
	/// resurrection, detaches the lifetime handler and drops the corpse from the list. Hiding is
	/// left to the caller.
	/// </summary>
	private void RemoveCorpse(FxCreatureCorpse corpse)
	{
		Coroutine resurrection;
		if (resurrections.TryGetValue(corpse, out resurrection))
		{
			GameController.Instance.StopCoroutine(resurrection);
			resurrections.Remove(corpse);
		}

		corpse.CorpseLifeTimeEnded -= OnCorpseLifeTimeEnded;
		corpses.Remove(corpse);
	}
}
