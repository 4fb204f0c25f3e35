// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with its pivot and pixels per unit; a sprite
// with no data is blank (an empty rectangle of a blank texture).
using System;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public enum SpritePackingMode
    {
        Tight = 0,
        Rectangle = 1
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public sealed class Sprite : Object
    {
        Texture2D spriteTexture;
        Rect spriteRect;
        // The pivot in pixels from the rectangle's bottom-left corner, as Sprite.pivot gives it.
        Vector2 pivotPixels;
        float unitPixels = 100f;
        Vector4 spriteBorder;

        // A blank sprite (the engine's placeholder for art with no data).
        internal Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        // pivot is relative to the rectangle (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                spriteTexture = texture,
                spriteRect = rect,
                pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                unitPixels = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
                spriteBorder = border
            };
        }

        public Texture2D texture
        {
            get { return spriteTexture ?? (spriteTexture = new Texture2D()); }
        }

        // A blank sprite given a size by the host (Headless.Art.SpriteSizes): pivot at its centre, a pixel a unit.
        internal void SetBlankSize(Vector2 size)
        {
            spriteRect = new Rect(0f, 0f, size.x, size.y);
            pivotPixels = size * 0.5f;
            unitPixels = 1f;
        }

        public Rect rect
        {
            get { return spriteRect; }
        }

        public Rect textureRect
        {
            get { return spriteRect; }
        }

        public Vector2 textureRectOffset
        {
            get { return Vector2.zero; }
        }

        public Vector2 pivot
        {
            get { return pivotPixels; }
        }

        public float pixelsPerUnit
        {
            get { return unitPixels; }
        }

        public Vector4 border
        {
            get { return spriteBorder; }
        }

        public bool packed
        {
            get { return false; }
        }

        public Texture2D associatedAlphaSplitTexture
        {
            get { return null; }
        }

        // Local bounds in world units, around the pivot.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(spriteRect.width / unitPixels, spriteRect.height / unitPixels, 0.2f);
                var center = new Vector3((spriteRect.width * 0.5f - pivotPixels.x) / unitPixels, (spriteRect.height * 0.5f - pivotPixels.y) / unitPixels, 0f);
                return new Bounds(center, size);
            }
        }

        public Vector2[] uv
        {
            get
            {
                float w = Math.Max(1, texture.width), h = Math.Max(1, texture.height);
                return new[]
                {
                    new Vector2(spriteRect.xMin / w, spriteRect.yMax / h),
                    new Vector2(spriteRect.xMax / w, spriteRect.yMax / h),
                    new Vector2(spriteRect.xMin / w, spriteRect.yMin / h),
                    new Vector2(spriteRect.xMax / w, spriteRect.yMin / h)
                };
            }
        }
    }
}
