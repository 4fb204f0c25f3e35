/*
 * Editor-only preview of a unit at a mission spawn point. InitEditor needs UnitPreviewSpawnData
 * and shows the creature's icon, checking the enemy icons first and then the human icons.
 * ConvertToInfo returns null, and InitGame always throws, so the preview is never used in a game.
 */
using UnityEngine;

public class MissionObjectUnitPreview : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private SpriteHolder enemyIcons;

    [SerializeField]
    private SpriteHolder humanIcons;

    [SerializeField]
    private SpriteRenderer renderUnit;

    public MissionInfo.MissionObject ConvertToInfo()
    {
        return null;
    }

    public void InitEditor(MissionInfo.MissionObject configData)
    {
        var data = configData as UnitPreviewSpawnData;
        if (data == null)
        {
            // Plain MissionObject data carries no creature, so it is rejected.
            throw new System.Exception("MissionObjectUnitPreview. Invalid configuration data.");
        }
        var creatureName = data.Creature.ToString();
        Sprite sprite;
        // A name found in both holders uses the enemy icon.
        if (enemyIcons.TryGetSprite(creatureName, out sprite))
        {
            renderUnit.sprite = sprite;
        }
        else if (humanIcons.TryGetSprite(creatureName, out sprite))
        {
            renderUnit.sprite = sprite;
        }
        else
        {
            throw new System.Exception("MissionObjectUnitPreview. Sprite not found: " + creatureName);
        }
        transform.position = new Vector3(configData.X, 0, configData.Z);
        // The int Range gives 0 or 1, so the sprite is mirrored half of the time.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            renderUnit.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    public void InitGame(MissionInfo.MissionObject configData)
    {
        throw new System.Exception("MissionObjectUnitPreview. Unit preview available only for editor");
    }

    /// <summary>
    /// Mission object data with the creature type the preview looks up.
    /// </summary>
    public class UnitPreviewSpawnData : MissionInfo.MissionObject
    {
        public CreatureTemplate.CreatureType Creature { get; set; }
    }
}
