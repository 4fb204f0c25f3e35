/*
 * Draws a UI graphic as a row of equal-width vertical bars, one per raw value. Each bar is
 * coloured by where its value falls between the smallest and largest value in the list.
 * SetRawValues stores the list and marks the vertices dirty. Unity's UI then calls OnPopulateMesh,
 * which rebuilds the whole mesh as one quad per value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackHeatMap : Graphic
{
    private static readonly Color32 Color1 = Color.blue;
    private static readonly Color32 Color2 = Color.cyan;
    private static readonly Color32 Color3 = Color.green;
    private static readonly Color32 Color4 = Color.yellow;
    private static readonly Color32 Color5 = Color.red;

    /// <summary>
    /// A single four-vertex buffer is reused for every quad, so no array is allocated per bar.
    /// </summary>
    private readonly UIVertex[] tempVerts = new UIVertex[4];

    private List<int> rawValues = new List<int>();

    public void SetRawValues(List<int> values)
    {
        // The list is kept by reference. Changing it later does not redraw the graphic until
        // SetRawValues or another dirtying call runs.
        rawValues = values;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // These are the rect edges in local space around the pivot. For example, width 200 with
        // pivot x 0.5 gives left -100 and right 100.
        float left = -rectTransform.pivot.x * rectTransform.rect.width;
        float right = (1f - rectTransform.pivot.x) * rectTransform.rect.width;
        float bottom = -rectTransform.pivot.y * rectTransform.rect.height;
        float top = (1f - rectTransform.pivot.y) * rectTransform.rect.height;

        // An empty list makes this a float division by zero. The loop below then runs zero times,
        // so the mesh is simply cleared.
        float valueWidth = (right - left) / rawValues.Count;

        int minValue = int.MaxValue;
        int maxValue = int.MinValue;
        foreach (var value in rawValues)
        {
            if (value < minValue)
            {
                minValue = value;
            }
            
            if (value > maxValue)
            {
                maxValue = value;
            }
        }

        vh.Clear();
        for (int i = 0; i < rawValues.Count; i++)
        {
            float valueLeft = left + i * valueWidth;
            float valueRight = valueLeft + valueWidth;
            
            int value = rawValues[i];
            // Normalises each value to the 0..1 range. For example, with min 10 and max 30, a
            // value of 25 gives 0.75. When all values are equal, every bar gets 0 and is drawn
            // blue.
            float percent = maxValue > minValue ? (float)(value - minValue) / (maxValue - minValue) : 0f;
            
            Color32 c;
            // The range is split into four equal bands (blue→cyan→green→yellow→red), and each
            // band's local fraction is scaled by 4. For example, percent 0.6 falls in the
            // green→yellow band with t = (0.6 − 0.5) × 4 = 0.4.
            if (percent < 0.25f)
            {
                c = Color32.Lerp(Color1, Color2, percent * 4f);
            }
            else if (percent < 0.5)
            {
                c = Color32.Lerp(Color2, Color3, (percent - 0.25f) * 4f);
            }
            else if (percent < 0.75)
            {
                c = Color32.Lerp(Color3, Color4, (percent - 0.5f) * 4f);
            }
            else
            {
                c = Color32.Lerp(Color4, Color5, (percent - 0.75f) * 4f);
            }
            
            // The corners go bottom-left, top-left, top-right, bottom-right. All four share one
            // colour, so each bar is a flat block.
            var vert1 = UIVertex.simpleVert;
            vert1.position = new Vector3(valueLeft, bottom);
            vert1.color = c;

            var vert2 = UIVertex.simpleVert;
            vert2.position = new Vector3(valueLeft, top);
            vert2.color = c;

            var vert3 = UIVertex.simpleVert;
            vert3.position = new Vector3(valueRight, top);
            vert3.color = c;

            var vert4 = UIVertex.simpleVert;
            vert4.position = new Vector3(valueRight, bottom);
            vert4.color = c;

            tempVerts[0] = vert1;
            tempVerts[1] = vert2;
            tempVerts[2] = vert3;
            tempVerts[3] = vert4;

            vh.AddUIVertexQuad(tempVerts);
        }
    }
}
