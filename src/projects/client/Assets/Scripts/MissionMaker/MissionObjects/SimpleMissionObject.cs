/*
 * A mission object with only a name and a position. Both init paths store the name and place the
 * object at (X, 0, Z). ConvertToInfo writes back the name with x and z rounded, so 12.6 saves as
 * 13.
 */
using UnityEngine;

public class SimpleMissionObject : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private string originalName;

    public MissionInfo.MissionObject ConvertToInfo()
    {
        return new MissionInfo.MissionObject
        {
            Name = originalName,
            X = Mathf.RoundToInt(transform.position.x),
            Z = Mathf.RoundToInt(transform.position.z)
        };
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        CommonInit(configData);
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        CommonInit(configData);
    }

    private void CommonInit(MissionInfo.MissionObject configData)
    {
        originalName = configData.Name;
        transform.position = new Vector3(configData.X, 0, configData.Z);
    }
}
