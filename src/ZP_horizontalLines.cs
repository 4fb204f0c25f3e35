/*
 * Draws nothing until Draw is called. After that, each mesh rebuild fills the rect with horizontal
 * bars of the graphic's colour, each thickness units tall, placed every spacing units going down
 * from the top.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal ruled lines across the rect of a zombiepedia page.
/// </summary>
public class ZP_horizontalLines : Graphic {
    [SerializeField]
    private float spacing = 12f;
    [SerializeField]
    private float thickness = 1f;

    private bool drawn;

    public void Draw() {
        drawn = true;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        if (!drawn) return;
        var rect = rectTransform.rect;
        // With yMin -25, yMax 25 and spacing 12, bars start at y 13, 1, -11 and -23; none sits on
        // the top edge.
        for (float y = rect.yMax - spacing; y >= rect.yMin; y -= spacing) {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(rect.xMin, y), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMin, y + thickness), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, y + thickness), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, y), color, Vector2.zero);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }
    }
}
