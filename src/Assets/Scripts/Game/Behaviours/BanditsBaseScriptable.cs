/*
 * Holds a serialized sprite holder and exposes it read-only.
 */
using UnityEngine;

public class BanditsBaseScriptable : ScriptableObject
{
    [SerializeField]
    SpriteHolder sprites;

    public SpriteHolder Sprites
    {
        get
        {
            return sprites;
        }
    }
}
