/*
 * Constructing it spawns the current mission's extra car, if the mission has one, and initialises
 * the car with whether it is already opened in the stored mission data. A separate flag records
 * whether an extra-car reward is needed.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class ExtraCarsManager {

	public const string RegexPattern = @"[^0-9]+";
	private bool needExtraCarReward;
	public ExtraCarsManager() {
		MissionInfo info = GameController.Settings.Mission;
		MissionInfo.ExtraCar car = info.ExtraCarInfo;

		// A zero position means the mission has no extra car, so nothing is spawned.
		if (car.Position == Vector3.zero) {
			return;
		}

		// The prefab key is the first run of non-digit characters in the car name, e.g. "Van12"
		// gives "Van".
		GameObject vanObject = (GameObject)GameObject.Instantiate (GameController.Instance.ExtraCarsPrefab.GetPrefab(Regex.Match(car.Name, RegexPattern).Value));
		vanObject.name = car.Name;
		vanObject.transform.position = car.Position;
		Van van = vanObject.GetComponent<Van>();

		van.Init (MissionsStorage.Instance.GetMissionData (info.Id, true).OpenedCars.Contains(car.Name), info);
	}

	public bool NeedExtraCarReward{
		get{
			return needExtraCarReward;
		}
	}

	public void SetNeedExtraReward(){
		needExtraCarReward = true;
	}
}
