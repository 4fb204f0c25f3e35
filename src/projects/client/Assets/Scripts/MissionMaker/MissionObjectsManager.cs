using System.Collections.Generic;
using UnityEngine;

// Places the battle's mission objects (barrels, a radio, props) on the battlefield, each from the prefab of its name.
public class MissionObjectsManager : MonoBehaviour
{
    // An object of a mission: the mission maker saves it to the config and loads it back; the battle inits it from the config.
    public interface IMissionObject
    {
        MissionInfo.MissionObject ConvertToInfo();
        void InitEditor(MissionInfo.MissionObject configData);
        void InitGame(MissionInfo.MissionObject configData);
    }

    [SerializeField] private List<GameObject> missionObjectPrefabs = new List<GameObject>();

    private void Start()
    {
        var mission = GameController.Settings.Mission;
        if (mission == null)
            return;

        foreach (var data in mission.MissionObjects)
        {
            var prefab = missionObjectPrefabs.Find(p => p.name == data.Name);
            if (prefab == null)
            {
                Debug.LogWarning("MissionObjectsManager: no prefab for mission object " + data.Name);
                continue;
            }

            var instance = Instantiate(prefab, transform, false);
            instance.GetComponent<IMissionObject>().InitGame(data);
        }
    }
}
