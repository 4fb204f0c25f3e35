/*
 * Helpers that change only the alpha of a UI Graphic's or a SpriteRenderer's color by copying the
 * color, editing it and assigning it back, plus a Color copy helper.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
 
public static class GraphicExtensions
{
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color c = graphic.color;
        c.a = alpha;
        graphic.color = c;
    }
   
    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        Color c = renderer.color;
        c.a = alpha;
        renderer.color = c;
    }

    public static Color Clone(this Color color)
    {
        return new Color(color.r, color.g, color.b, color.a);
    }
}
