/*
 * Swaps two source colors for two target colors in a sprite by drawing into a private texture copy
 * and showing that copy on the SpriteRenderer. Awake checks that the renderer shows originalSprite
 * or nothing, then assigns originalSprite. Each Repaint starts again from originalSprite, so
 * repeated calls do not stack. The previous copy is destroyed first, as it is in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepaintableSprite : MonoBehaviour
{
    [SerializeField] private Sprite originalSprite;
    private SpriteRenderer spriteRenderer;

    private Sprite cloneSprite;

    public Sprite OriginalSprite { get { return originalSprite; } }
    public SpriteRenderer Renderer { get { return spriteRenderer; } }

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer.sprite != null && spriteRenderer.sprite != originalSprite)
            throw new UnityException(string.Format("Sprites do not match set={0} original={1}", spriteRenderer.sprite, originalSprite));
        if (originalSprite == null)
            throw new UnityException("originalSprite has not been set");
        spriteRenderer.sprite = originalSprite;
    }

    void OnDestroy()
    {
        DestroyCloneSprite();
    }

    private void DestroyCloneSprite()
    {
        if (cloneSprite != null)
        {
            Destroy(cloneSprite.texture);
            Destroy(cloneSprite);
            cloneSprite = null;
        }
    }

    public void Repaint(Color32 color1In, Color32 color2In, Color32 color1Out, Color32 color2Out)
    {
        try
        {
            // GetPixel throws UnityException when the texture is not readable. In that case a
            // warning is logged and the current sprite is kept.
            originalSprite.texture.GetPixel(0, 0);
        }
        catch (UnityException)
        {
            Debug.LogWarning("Sprite is not readable", this);
            return;
        }

        DestroyCloneSprite();

        // The sprite's rect locates its pixels inside a possibly larger texture, and only that
        // region is copied.
        var rect = originalSprite.rect;
        var x = Mathf.RoundToInt(rect.x);
        var y = Mathf.RoundToInt(rect.y);
        var width = Mathf.RoundToInt(rect.width);
        var height = Mathf.RoundToInt(rect.height);

        // копируем текстуру. Это делается, чтобы все, кто ссылается на оригинальный спрайт,
        // были не затронуты 
        var tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        tex.filterMode = FilterMode.Point;

        //делаем замену цветовых пикселов
        var pixels = originalSprite.texture.GetPixels(x, y, width, height);
        for (int i = 0, length = pixels.Length; i < length; i++)
        {
            var color = pixels[i];
            // Matching is exact on float colors, and color1In is tested first, so when both inputs
            // are equal only color1Out is applied.
            if (color == (Color)color1In)
            {
                pixels[i] = color1Out;
            }
            else if (color == (Color)color2In)
            {
                pixels[i] = color2Out;
            }
        }
        tex.SetPixels(pixels);
        tex.Apply();

        var newSprite = Sprite.Create(
            tex,
            new Rect(0, 0, width, height),
            new Vector2(originalSprite.pivot.x / rect.width, originalSprite.pivot.y / rect.height),
            originalSprite.pixelsPerUnit
            );

        cloneSprite = newSprite;
        spriteRenderer.sprite = newSprite;
    }

}
