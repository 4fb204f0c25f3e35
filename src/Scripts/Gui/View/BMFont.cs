/*
 * Lays out text in a bitmap font, turning each drawn glyph into four UI vertices. ToLetters reads
 * text into coloured characters, optionally honouring nested color tags. SplitLines breaks them at
 * newlines and, when wrapping, at spaces, and GetWidth sums glyph advances. The preferred width,
 * the preferred height and Fill all run through these steps. Glyph lookup by character is built
 * lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A bitmap font asset: its glyphs are drawn from a texture atlas.
public class BMFont : ScriptableObject
{
    [Serializable]
    public class Glyph
    {
        /// <summary>
        /// All values are in pixels: x and y give the rectangle's top-left in the texture with y
        /// counted from the top, the offsets are from the pen position, and xadvance is the pen
        /// step.
        /// </summary>
        public int id;
        public int x;
        public int y;
        public int width;
        public int height;
        public int xoffset;
        public int yoffset;
        public int xadvance;
    }

    // A character to draw and its colour.
    private struct Letter
    {
        public char Char;
        public Color32 Color;
    }

    [SerializeField] private Material material;
    [SerializeField] private int lineHeight;
    [SerializeField] private List<Glyph> glyphs = new List<Glyph>();

    /// <summary>
    /// Built on the first GetGlyph from glyphs; when ids repeat, the first entry wins. Later
    /// changes to glyphs are not picked up.
    /// </summary>
    private Dictionary<int, Glyph> glyphsById;

    public Material Material { get { return material; } }

    private Glyph GetGlyph(char c)
    {
        if (glyphsById == null)
            glyphsById = glyphs.GroupBy(g => g.id).ToDictionary(g => g.Key, g => g.First());

        Glyph glyph;
        // Characters with no glyph give null; they take no width and draw nothing.
        glyphsById.TryGetValue(c, out glyph);
        return glyph;
    }

    private float GetWidth(IEnumerable<Letter> line)
    {
        // Width is the sum of advances; glyph offsets and the last glyph's drawn width do not
        // count.
        return line.Select(l => GetGlyph(l.Char)).Where(g => g != null).Sum(g => g.xadvance);
    }

    // Splits at the line breaks and, when wrapping, before a word that would pass the width.
    private List<List<Letter>> SplitLines(List<Letter> letters, bool wrap, float width)
    {
        // There is always at least one line, so empty text still counts as one line.
        var lines = new List<List<Letter>> { new List<Letter>() };
        foreach (var letter in letters)
        {
            var line = lines[lines.Count - 1];
            if (letter.Char == '\n')
            {
                lines.Add(new List<Letter>());
                continue;
            }

            line.Add(letter);
            // Checked only after a non-space letter, so a trailing space never starts a wrap.
            if (wrap && letter.Char != ' ' && GetWidth(line) > width)
            {
                var lastSpace = line.FindLastIndex(l => l.Char == ' ');
                // Moves the word after the last space to a new line and drops that space; later
                // letters then go to the new line. With no space, or only one at index 0, the line
                // stays wider than the limit. Example with width 50 and 10-wide glyphs: typing
                // "abc def" passes the width at e (60), leaving "abc" and carrying "de".
                if (lastSpace > 0)
                {
                    lines.Add(line.GetRange(lastSpace + 1, line.Count - lastSpace - 1));
                    line.RemoveRange(lastSpace, line.Count - lastSpace);
                }
            }
        }
        return lines;
    }

    private static List<Letter> ToLetters(string text, Color32 color, bool richText)
    {
        var letters = new List<Letter>();
        var colors = new Stack<Color32>();
        colors.Push(color);
        for (int i = 0; i < text.Length; i++)
        {
            if (richText && text[i] == '<')
            {
                // Only color=... and /color tags are consumed; any other tag, or a < with no later
                // >, is kept as plain text.
                var end = text.IndexOf('>', i);
                var tag = end > i ? text.Substring(i + 1, end - i - 1) : null;
                Color tagColor;
                // The value may be quoted, and the quotes are trimmed; ColorUtility accepts colour
                // names or #hex.
                if (tag != null && tag.StartsWith("color=") && ColorUtility.TryParseHtmlString(tag.Substring(6).Trim('"'), out tagColor))
                {
                    colors.Push(tagColor);
                    i = end;
                    continue;
                }
                // The base colour is never popped, so an unmatched /color is drawn as text.
                if (tag == "/color" && colors.Count > 1)
                {
                    colors.Pop();
                    i = end;
                    continue;
                }
            }
            letters.Add(new Letter { Char = text[i], Color = colors.Peek() });
        }
        return letters;
    }

    public float GetPreferredWidth(string text, TextAnchor alignment)
    {
        // Width of the longest line, never wrapped.
        return SplitLines(ToLetters(text, Color.white, true), false, 0f).Max(l => GetWidth(l));
    }

    public float GetPreferredHeight(string text, TextAnchor alignment, int lineSpacing, bool wrap, float width)
    {
        var lines = SplitLines(ToLetters(text, Color.white, true), wrap, width).Count;
        // Example: 3 lines with lineHeight 20 and spacing 4 give 3*20 + 2*4 = 68.
        return lines * lineHeight + (lines - 1) * lineSpacing;
    }

    public void FillVerts(string text, TextGenerationSettings settings, List<UIVertex> verts)
    {
        // Without rich text, color tags are drawn literally in settings.color.
        Fill(ToLetters(text, settings.color, false), settings, verts);
    }

    public void FillVertsColored(string text, TextGenerationSettings settings, List<UIVertex> verts)
    {
        Fill(ToLetters(text, settings.color, true), settings, verts);
    }

    // Four vertices a glyph, the lines placed in the extents (around the pivot) as the anchor says.
    private void Fill(List<Letter> letters, TextGenerationSettings settings, List<UIVertex> verts)
    {
        verts.Clear();
        var extents = settings.generationExtents;
        var wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
        var lines = SplitLines(letters, wrap, extents.x);
        // A lineSpacing of 1 adds nothing; 1.5 with lineHeight 20 adds 10 between lines.
        var spacing = lineHeight * (settings.lineSpacing - 1f);
        var blockHeight = lines.Count * lineHeight + (lines.Count - 1) * spacing;

        var xMin = -settings.pivot.x * extents.x;
        var yMin = -settings.pivot.y * extents.y;
        // TextAnchor runs row by row from the upper left. The value % 3 gives the column as 0, 0.5
        // or 1 (left to right), and the value / 3 gives the row, mapped to y as 1, 0.5 or 0 (top
        // to bottom). MiddleCenter (4) gives (0.5, 0.5).
        var anchor = new Vector2((int)settings.textAnchor % 3 / 2f, 1f - (int)settings.textAnchor / 3 / 2f);
        // Top of the text block: the top of the extents for upper anchors, centred for middle
        // anchors, and placed so the block ends at the bottom for lower anchors.
        var y = yMin + extents.y * anchor.y + blockHeight * (1f - anchor.y);

        var texture = material != null ? material.mainTexture : null;
        // Without a material texture, the size is 1, so UVs carry raw pixel values.
        var textureSize = texture != null ? new Vector2(texture.width, texture.height) : Vector2.one;

        foreach (var line in lines)
        {
            // Each line is aligned on its own, shifted by its free width times the column factor.
            var x = xMin + (extents.x - GetWidth(line)) * anchor.x;
            foreach (var letter in line)
            {
                var glyph = GetGlyph(letter.Char);
                if (glyph == null)
                    continue;

                var left = x + glyph.xoffset;
                // yoffset is measured downward from the line top.
                var top = y - glyph.yoffset;
                var uvLeft = glyph.x / textureSize.x;
                var uvRight = (glyph.x + glyph.width) / textureSize.x;
                // Texture v runs upward, so pixel y measured from the top is flipped.
                var uvTop = 1f - glyph.y / textureSize.y;
                var uvBottom = 1f - (glyph.y + glyph.height) / textureSize.y;
                // Vertex order: bottom-left, top-left, top-right, bottom-right.
                verts.Add(Vertex(left, top - glyph.height, uvLeft, uvBottom, letter.Color));
                verts.Add(Vertex(left, top, uvLeft, uvTop, letter.Color));
                verts.Add(Vertex(left + glyph.width, top, uvRight, uvTop, letter.Color));
                verts.Add(Vertex(left + glyph.width, top - glyph.height, uvRight, uvBottom, letter.Color));
                x += glyph.xadvance;
            }
            // The next line starts lineHeight plus spacing lower.
            y -= lineHeight + spacing;
        }
    }

    private static UIVertex Vertex(float x, float y, float u, float v, Color32 color)
    {
        // simpleVert supplies defaults for the fields not set here.
        var vertex = UIVertex.simpleVert;
        vertex.position = new Vector3(x, y, 0f);
        vertex.uv0 = new Vector4(u, v, 0f, 0f);
        vertex.color = color;
        return vertex;
    }
}
