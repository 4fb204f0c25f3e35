// Stand-in for the UI types of the Unity engine's UnityEngine namespace (UIModule, TextRenderingModule): Canvas,
// CanvasGroup, CanvasRenderer, RectTransformUtility, UIVertex, RectOffset, text settings, and Font.
// Plain state: nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // A screen-space root canvas covers the screen: its RectTransform is sized to the screen divided by scaleFactor
    // and scaled by scaleFactor, as Unity drives it.
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; DriveRect(); }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : 1f; DriveRect(); }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public bool isRootCanvas
        {
            get { return ParentCanvas() == null; }
        }

        Canvas ParentCanvas()
        {
            var parent = transform.parent;
            return parent == null ? null : parent.GetComponentInParent<Canvas>();
        }

        void OnEnable()
        {
            DriveRect();
        }

        void DriveRect()
        {
            // A ScreenSpaceCamera canvas is laid out here exactly like an overlay one, at the
            // origin and with no rotation. Unity places and turns it in front of worldCamera at
            // its plane distance.
            if (gameObject == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.localRotation = Quaternion.identity;
            rt.localPosition = Vector3.zero;
        }

        // Brings every dirty graphic up to date now (Unity's canvas update before rendering).
        public static void ForceUpdateCanvases()
        {
            CanvasUpdates.Run();
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return m_BlocksRaycasts;
        }
    }

    // Holds the colour that Selectable transitions and CrossFade set; draws nothing.
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] Color m_Color = Color.white;

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public float GetAlpha()
        {
            return m_Color.a;
        }

        public void SetAlpha(float alpha)
        {
            m_Color.a = alpha;
        }
    }

    // Screen points map onto a screen-space root canvas, which covers the screen; the camera is not needed for that.
    public static class RectTransformUtility
    {
        static Vector3 ScreenToWorld(RectTransform rect, Vector2 screenPoint)
        {
            Canvas root = null;
            foreach (var c in rect.GetComponentsInParent<Canvas>(true)) root = c;
            if (root == null || root.renderMode == RenderMode.WorldSpace)
            {
                return new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0f);
            }
            var rootRect = (RectTransform)root.transform;
            var r = rootRect.rect;
            var local = new Vector2(r.xMin + screenPoint.x / Screen.width * r.width, r.yMin + screenPoint.y / Screen.height * r.height);
            return rootRect.TransformPoint(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The cam argument is ignored and the result is always true. Unity casts a ray from a
            // non-null cam onto the rectangle's plane and returns false when that ray misses it.
            localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }

    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero,
            uv1 = Vector4.zero,
            uv2 = Vector4.zero,
            uv3 = Vector4.zero
        };
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left;
        [SerializeField] int m_Right;
        [SerializeField] int m_Top;
        [SerializeField] int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left
        {
            get { return m_Left; }
            set { m_Left = value; }
        }

        public int right
        {
            get { return m_Right; }
            set { m_Right = value; }
        }

        public int top
        {
            get { return m_Top; }
            set { m_Top = value; }
        }

        public int bottom
        {
            get { return m_Bottom; }
            set { m_Bottom = value; }
        }

        public int horizontal
        {
            get { return m_Left + m_Right; }
        }

        public int vertical
        {
            get { return m_Top + m_Bottom; }
        }
    }

    // A font asset: it has no glyphs here, so text sizes are estimated from the font size.
    public sealed class Font : Object
    {
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }
}
