/*
 * Holds a serialized list of sprites that can be looked up by index, by exact ordinal name or at
 * random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteHolder.asset", menuName = "Scriptables/SpriteHolder")]
public class SpriteHolder : ScriptableObject
{
    [SerializeField]
    private List<Sprite> sprites;

    public int Count => sprites.Count;

    public Sprite this[int index]
    {
        get
        {
            // An index at or past Count yields null instead of throwing.
            return index < sprites.Count ? sprites[index] : null;
        }
    }

    public bool TryGetSprite(string spriteName, out Sprite sprite)
    {
        // Linear search that returns the first sprite with exactly this name.
        sprite = sprites.Find(s => s.name.Equals(spriteName, StringComparison.Ordinal));
        return sprite != null;
    }

    public Sprite GetSprite(string spriteName)
    {
        var sprite = sprites.Find(s => s.name.Equals(spriteName, StringComparison.Ordinal));

        if (sprite == null)
        {
            // Logs with the asset as context and still returns null.
            Debug.LogError("Sprite not found: " + spriteName, this);
        }
        
        return sprite;
    }

    public Sprite GetSprite(string format, params object[] args)
    {
        return GetSprite(string.Format(format, args));
    }

    public Sprite GetRandomSprite()
    {
        // The int overload of Range excludes its upper bound, so the index runs from 0 to Count -
        // 1.
        var randomIndex = UnityEngine.Random.Range(0, Count);
        return sprites[randomIndex];
    }
}
