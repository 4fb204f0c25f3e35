/*
 * A single shared event hub: gameplay code calls a Raise method (or EnteredInClickableZone) on
 * Instance, and it synchronously invokes the matching event's subscribers. Every event starts with
 * an empty handler, so raising works even when nobody has subscribed. The private constructor
 * keeps the static instance the only object of this class.
 */
using System;

public class Events { 

	#region Events

	/// <summary>
	/// Each Raise method passes its argument straight through: the unit or creature type involved,
	/// or an int that is a water count, a mission id or a noise amount.
	/// </summary>
	public event Action<CommonUnitBehaviour> UnitReceivedFatalDamage = a => { };
	public event Action<CommonUnitBehaviour> UnitKilled = a => { };
	public event Action ZombieKilledByBarrel = () => { };
	public event Action<int> GeneratedWater = a => { };
	public event Action<CreatureTemplate.CreatureType> UnitHired = a => { };
	public event Action<CreatureTemplate.CreatureType> ActionHired = a => { };
	public event Action<int> BattleStart = a => { };
	public event Action<int> BattleNoise = a => { };
	public event Action TutorialUIActiveChanging = () => { };
	public event Action TutorialUIActiveChanged = () => { };
	public event Action<CommonBehaviour> AppearedOnBattlefield = a => { };
	public event Action FinalWaveBegin = () => { };

	#endregion
	/// <summary>
	/// Created when the class is first used; Instance returns this same object on every call.
	/// </summary>
	static Events instance = new Events();

	private Events() {

	}

	public static Events Instance {
		get {
			return instance;
		}
	}

	public void RaiseZombieKilledByBarrel() {
		ZombieKilledByBarrel ();
	}

	public void RaiseUnitReceivedFatalDamage (CommonUnitBehaviour unit) {
		UnitReceivedFatalDamage (unit);
	}

	public void RaiseUnitKilled (CommonUnitBehaviour unit) {
		UnitKilled (unit);
	}

	public void RaiseGeneratedWater (int count) {
		GeneratedWater (count);
	}

	public void RaiseUnitHired (CreatureTemplate.CreatureType unitType) {
		UnitHired (unitType);
	}

	public void RaiseActionHired(CreatureTemplate.CreatureType actionType){
		ActionHired(actionType);
	}

	public void RaiseBattleStart(int missionid) {
		BattleStart(missionid);
	}

	public void RaiseBattleNoise(int noiseAmount) {
		BattleNoise(noiseAmount);
	}

	public void RaiseTutorialUIActiveChanging() {
		TutorialUIActiveChanging();
	}

	public void RaiseTutorialUIActiveChanged() {
		TutorialUIActiveChanged();
	}

	/// <summary>
	/// Raises AppearedOnBattlefield, whose name differs from this method's; subscribers to that
	/// event receive the behaviour passed here.
	/// </summary>
	public void EnteredInClickableZone(CommonBehaviour behaviour){
		AppearedOnBattlefield(behaviour);
	}

	public void RaiseFinalWaveBegin() {
		FinalWaveBegin();
	}
}
