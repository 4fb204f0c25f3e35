/*
 * A terrain asset that stores a folder path, a list of sprite sets, and the filename tokens that
 * mark background and foreground sprite kinds. The folder path and set list are serialized and
 * changed through the accessor and list methods. GetGroundType classifies an asset path by which
 * ground enum name it contains. GetRandomSprite picks a random sprite of a given kind from a set
 * chosen by a 1-based id.
 */
using System.Collections.Generic;
using UnityEngine;


public class GroundsSpriteHolder : ScriptableObject
{
    [SerializeField]
    private string folderPath;

    [SerializeField]
    private List<SpriteSet> spriteSetList;

    /// <summary>
    /// This table has no SerializeField, so every instance starts with it. For example, Background
    /// with Back maps to "_bgb_".
    /// </summary>
    private Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>> spriteIdentities
            = new Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>>()
        {
            {
                SpriteSet.GroundType.Background, new Dictionary<SpriteSet.GroundSpriteType, string>()
                {
                    {SpriteSet.GroundSpriteType.Common, "_bg_"},
                    {SpriteSet.GroundSpriteType.Back, "_bgb_"},
                    {SpriteSet.GroundSpriteType.Front, "_bgf_"}
                }
            },
            {
                SpriteSet.GroundType.Foreground, new Dictionary<SpriteSet.GroundSpriteType, string>()
                {
                    {SpriteSet.GroundSpriteType.Common, "_fg_"},
                    {SpriteSet.GroundSpriteType.Back, "_fgb_"},
                    {SpriteSet.GroundSpriteType.Front, "_fgf_"}
                }
            }
        };

    public Dictionary<SpriteSet.GroundType, Dictionary<SpriteSet.GroundSpriteType, string>> SpriteIdentities
    {
        get { return spriteIdentities; }
    }

    public void AddSpriteSet(SpriteSet spriteSet)
    {
        // The list may be null on a fresh asset, so it is created on first add.
        if (spriteSetList == null)
        {
            spriteSetList = new List<SpriteSet>();
        }

        spriteSetList.Add(spriteSet);
    }

    public void ClearSpriteSetList()
    {
        if (spriteSetList != null)
        {
            spriteSetList.Clear();
        }
    }

    public string GetFolderPath()
    {
        return folderPath;
    }

    public void SetFolderPath(string path)
    {
        folderPath = path;
    }

    public SpriteSet.GroundType GetGroundType(string assetPath)
    {
        foreach (SpriteSet.GroundType gType in System.Enum.GetValues(typeof(SpriteSet.GroundType)))
        {
            // The first enum value whose name appears in the path is chosen, and the match is
            // case-sensitive. For example, ".../Foreground/..." gives Foreground.
            if (assetPath.Contains(gType.ToString()))
            {
                return gType;
            }
        }

        Debug.LogWarning("No suitable 'GroundType' found. Be sure that the folder name contains 'Background' or 'Foreground'");
        // When no name matches, the warning is logged and Background is returned as the fallback.
        return SpriteSet.GroundType.Background;
    }

    public Sprite GetRandomSprite(int setId, SpriteSet.GroundSpriteType spriteType)
    {
        // setId is 1-based, so id 1 reads index 0. An id of 0, or one past the list's count,
        // throws ArgumentOutOfRangeException.
        return spriteSetList[setId - 1].GetRandomSprite(spriteType);
    }
}
