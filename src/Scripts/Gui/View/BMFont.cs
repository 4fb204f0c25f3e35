using UnityEngine;

// A bitmap font asset: its glyphs are drawn from a texture atlas.
public class BMFont : ScriptableObject
{
}
