/*
 * On Awake, instantiates every prefab of each entry whose mission ID equals the current mission's
 * ID and parents it under this object. Each mission can then add its own extra objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpecificMissionManager : MonoBehaviour
{
    [Serializable]
    private class SpecificMissionData
    {
        [SerializeField]
        private int missionId;
        [SerializeField]
        private List<MonoBehaviour> prefabs;

        public int MissionId
        {
            get { return missionId; }
        }

        public List<MonoBehaviour> Prefabs
        {
            get { return prefabs; }
        }
    }

    [SerializeField]
    private List<SpecificMissionData> data;

    private void Awake()
    {
        int missionId = GameController.Settings.Mission.Id;
        foreach (SpecificMissionData item in data)
        {
            if (item.MissionId != missionId)
                continue;
            
            foreach (MonoBehaviour prefab in item.Prefabs)
            {
                MonoBehaviour mono = Instantiate(prefab);
                // Passing false keeps each prefab's local placement relative to this object rather
                // than its world placement.
                mono.transform.SetParent(transform, false);
            }
        }
    }
}
