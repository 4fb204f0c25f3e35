/*
 * Holds the Zombiepedia page sprites and creates the render textures that pages are drawn into.
 */
using UnityEngine;

/// <summary>
/// Спрайты Зомбипедии и создание текстур для рендера страниц.
/// </summary>
public class ZombiepediaScriptable : ScriptableObject
{
    [SerializeField]
    private Sprite pageLeft;

    [SerializeField]
    private Sprite pageLeftShaded;

    public Sprite Page_left
    {
        get { return pageLeft; }
    }

    public Sprite Page_left_shaded
    {
        get { return pageLeftShaded; }
    }

    public static RenderTexture MakeTexture(string name, int width, int height)
    {
        // Depth 0 means no depth buffer. Create allocates the texture right away rather than on
        // first use.
        var texture = new RenderTexture(width, height, 0);
        texture.name = name;
        texture.Create();
        return texture;
    }
}
