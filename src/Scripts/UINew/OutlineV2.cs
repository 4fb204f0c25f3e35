/*
 * Draws the text mesh again four times, shifted to each diagonal by the effect distance and tinted
 * with the effect colour. When the extra shadow is on, a fifth copy goes straight down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// An outline round a text (a copy at each diagonal), with an optional thicker shadow under it.
public class OutlineV2 : Shadow
{
    [SerializeField] private bool extraDownShadow;

    public Color EffectColor
    {
        get { return effectColor; }
        set { effectColor = value; }
    }

    public bool ExtraDownShadow
    {
        get { return extraDownShadow; }
        set
        {
            extraDownShadow = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);
        var count = verts.Count;
        var d = effectDistance;
        // With an effect distance of (1, -1), the copies go to (1, -1), (1, 1), (-1, -1) and (-1,
        // 1). The extra shadow goes 2 units straight down, whatever the sign of d.y.
        var offsets = new List<Vector2> { d, new Vector2(d.x, -d.y), new Vector2(-d.x, d.y), -d };
        if (extraDownShadow)
            offsets.Add(new Vector2(0f, -2f * Mathf.Abs(d.y)));

        var start = 0;
        foreach (var offset in offsets)
        {
            // ApplyShadow shifts and recolours the given range in place and appends an unshifted
            // copy after it. Each pass therefore works on the newest copy, and the original text
            // lands last, drawn over every shadow.
            ApplyShadow(verts, effectColor, start, start + count, offset.x, offset.y);
            start += count;
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
