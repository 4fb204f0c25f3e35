/*
 * Places a barrel in a mission. In the editor it is a visual child with no health bar. In game it
 * is a real barrel on the left team. ConvertToInfo writes the barrel's rounded x and z back as
 * mission data.
 */
using UnityEngine;

public class MissionObjectBarrel : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private BarrelBehaviour barrelPrefab;

    [SerializeField]
    private string originalName;

    public MissionInfo.MissionObject ConvertToInfo()
    {
        var temp = new MissionInfo.MissionObject();
        temp.Name = originalName;
        var barrel = GetComponentInChildren<BarrelBehaviour>();
        // If the holder was moved, its offset is folded into the barrel and the holder is reset to
        // zero. The holder's y is mapped to z and doubled. A holder at (10, 5) moves a barrel at
        // (100, 0, 40) to (110, 0, 50).
        if (transform.position.x != 0 || transform.position.y != 0)
        {
            barrel.transform.position += new Vector3(this.transform.position.x, 0, this.transform.position.y / 0.5f);
            this.transform.position = Vector3.zero;
        }
        temp.X = Mathf.RoundToInt(barrel.transform.position.x);
        temp.Z = Mathf.RoundToInt(barrel.transform.position.z);
        return temp;
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        originalName = configData.Name;
        var barrel = Instantiate(barrelPrefab, this.transform);
        barrel.transform.position = new Vector3(configData.X, 0, configData.Z);
        // The editor copy has no health bar.
        DestroyImmediate(barrel.HealthBar.gameObject);
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        var unitBehaviour = Instantiate(barrelPrefab, transform);
        unitBehaviour.transform.position = new Vector3(configData.X, 0, configData.Z);
        // The flag is set before Init, so Init already sees the barrel as a mission object.
        unitBehaviour.IsMissionObject = true;
        unitBehaviour.Init(UnitTeam.Left);
    }
}
