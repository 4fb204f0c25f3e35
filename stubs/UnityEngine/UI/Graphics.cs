// Stand-in for the graphics of UnityEngine.UI (Unity's UI package): Graphic, MaskableGraphic, Image, RawImage, Text,
// VertexHelper, mesh effects and masks. Plain state: a dirty graphic rebuilds its mesh once a frame (OnPopulateMesh and
// the mesh modifiers run), and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public interface IMaskable
    {
        void RecalculateMasking();
    }

    // The graphics whose mesh or material is dirty; they are rebuilt after Update, as Unity does before rendering.
    internal static class CanvasUpdates
    {
        static readonly List<Graphic> dirty = new List<Graphic>();
        static bool hooked;

        internal static void Register(Graphic graphic)
        {
            if (!hooked)
            {
                EngineLoop.EngineUpdate += Run;
                hooked = true;
            }
            if (!dirty.Contains(graphic)) dirty.Add(graphic);
        }

        internal static void Run()
        {
            var graphics = dirty.ToArray();
            dirty.Clear();
            foreach (var g in graphics)
            {
                if (g == null || !g.IsActive() || g.canvas == null) continue;
                try
                {
                    g.Rebuild();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        protected static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture;
        static readonly VertexHelper s_VertexHelper = new VertexHelper();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] bool verticesDirty;
        [NonSerialized] bool materialDirty;
        [NonSerialized] bool drawn;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = (Material)Assets.Blank(typeof(Material), "Default UI Material");
                return s_DefaultUI;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The nearest enabled Canvas at or above this object.
        public Canvas canvas
        {
            get { return GetComponentsInParent<Canvas>(true).FirstOrDefault(c => c.enabled); }
        }

        // The graphic's place in its canvas's drawing order once its mesh has been built; -1 until then or when not drawn.
        public int depth
        {
            get
            {
                var c = canvas;
                if (!drawn || !IsActive() || c == null) return -1;
                return Array.IndexOf(c.GetComponentsInChildren<Graphic>(), this);
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture
        {
            get { return s_WhiteTexture; }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        // There is no layout to redo.
        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            verticesDirty = true;
            CanvasUpdates.Register(this);
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive()) return;
            materialDirty = true;
            CanvasUpdates.Register(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_WhiteTexture == null) s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            drawn = false;
            base.OnDisable();
        }

        internal void Rebuild()
        {
            drawn = true;
            if (verticesDirty)
            {
                verticesDirty = false;
                UpdateGeometry();
            }
            if (materialDirty)
            {
                materialDirty = false;
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity's Graphic passes the modified material and mainTexture
        /// to the CanvasRenderer here.
        /// </summary>
        protected virtual void UpdateMaterial()
        {
        }

        // Fills the mesh (OnPopulateMesh, then each enabled IMeshModifier); it is not drawn.
        protected virtual void UpdateGeometry()
        {
            var vh = s_VertexHelper;
            vh.Clear();
            var r = rectTransform;
            if (r != null && r.rect.width >= 0f && r.rect.height >= 0f) OnPopulateMesh(vh);
            foreach (var modifier in GetComponents<IMeshModifier>())
            {
                if (!(modifier is Behaviour b) || b.isActiveAndEnabled) modifier.ModifyMesh(vh);
            }
            vh.Clear();
        }

        // A quad over the rectangle in this graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public Rect GetPixelAdjustedRect()
        {
            // No pixel snapping happens here. The rectangle comes back unchanged even under a
            // pixel-perfect canvas, whereas Unity's GetPixelAdjustedRect rounds it to whole pixels
            // there.
            var r = rectTransform;
            return r == null ? Rect.zero : r.rect;
        }

        // Pixel snapping only matters for drawing.
        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            return point;
        }

        public virtual void SetNativeSize()
        {
        }

        // Whether the raycast filters on this object and above (CanvasGroup, Mask, ...) let a hit through.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            var ignoreParentGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                var stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    var filter = c as ICanvasRaycastFilter;
                    if (filter == null || (c is Behaviour b && !b.enabled)) continue;
                    var group = c as CanvasGroup;
                    if (group != null)
                    {
                        if (ignoreParentGroups) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }

        // The colour fade of a Selectable transition, applied at once to the CanvasRenderer.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        /// <summary>
        /// The duration and ignoreTimeScale arguments are ignored, and the colour is set in one
        /// step. Unity tweens the CanvasRenderer colour over duration seconds instead.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var current = canvasRenderer.GetColor();
            var next = useRGB ? targetColor : current;
            next.a = useAlpha ? targetColor.a : current.a;
            canvasRenderer.SetColor(next);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IMaterialModifier
    {
        [SerializeField] bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (m_Maskable == value) return;
                m_Maskable = value;
                SetMaterialDirty();
            }
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            // Always returns the base material, unlike Unity's MaskableGraphic, which returns a
            // stencil material when the graphic is maskable and sits under a Mask.
            return baseMaterial;
        }

        public virtual void RecalculateMasking()
        {
            SetMaterialDirty();
        }
    }

    /// <summary>
    /// Image draws Graphic's plain quad whatever its type, fill settings or preserveAspect are,
    /// whereas Unity's Image builds simple, sliced, tiled and filled meshes from the sprite and its
    /// UVs.
    /// </summary>
    public class Image : MaskableGraphic, ILayoutElement, IBlankArt
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] int m_FillOrigin;

        protected Image()
        {
        }

        // A blank image shows a blank sprite, as a prefab's image shows its sprite.
        void IBlankArt.FillBlankArt()
        {
            if (m_Sprite == null) m_Sprite = (Sprite)Assets.Blank(typeof(Sprite), name);
        }

        Sprite activeSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; SetVerticesDirty(); }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; SetVerticesDirty(); }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; SetVerticesDirty(); }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                var v = Mathf.Clamp01(value);
                if (m_FillAmount == v) return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture
        {
            get
            {
                var s = activeSprite;
                return s != null ? s.texture : s_WhiteTexture;
            }
        }

        // The sprite's size in pixels, with the anchors brought together.
        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // The sprite's rectangle in pixels is used unchanged. Unity divides it by the image's
            // pixelsPerUnit, so the sizes differ whenever the sprite's pixels per unit and the
            // canvas's reference pixels per unit differ.
            rt.sizeDelta = s.rect.size;
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get { return 0f; }
        }

        public virtual float preferredWidth
        {
            // This stub gives the sprite's full pixel width for every type. Unity divides by
            // pixelsPerUnit, and for Sliced and Tiled images it gives only the width of the
            // sprite's borders.
            get { var s = activeSprite; return s == null ? 0f : s.rect.width; }
        }

        public virtual float flexibleWidth
        {
            get { return -1f; }
        }

        public virtual float minHeight
        {
            get { return 0f; }
        }

        public virtual float preferredHeight
        {
            get { var s = activeSprite; return s == null ? 0f : s.rect.height; }
        }

        public virtual float flexibleHeight
        {
            get { return -1f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        /// <summary>
        /// The quad keeps UVs from 0 to 1 whatever this rectangle is, whereas Unity's RawImage maps
        /// its vertices onto uvRect.
        /// </summary>
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage()
        {
        }

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return m_Texture != null ? m_Texture : s_WhiteTexture; }
        }

        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // The size is not rounded to whole pixels, unlike Unity's RawImage, which rounds the
            // width and height with Mathf.RoundToInt.
            rt.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height);
        }
    }

    // Text without glyphs: its preferred size is estimated from the characters and the font size.
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] bool m_BestFit;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] float m_LineSpacing = 1f;
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;

        protected Text()
        {
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                SetAllDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; SetVerticesDirty(); }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; SetVerticesDirty(); }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; SetVerticesDirty(); }
        }

        public bool alignByGeometry
        {
            get { return m_AlignByGeometry; }
            set { m_AlignByGeometry = value; SetVerticesDirty(); }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; SetVerticesDirty(); }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; SetVerticesDirty(); }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; SetVerticesDirty(); }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set { m_VerticalOverflow = value; SetVerticesDirty(); }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; SetVerticesDirty(); }
        }

        // An average glyph is taken as half the font size wide.
        float CharWidth
        {
            get { return m_FontSize * 0.5f; }
        }

        string[] Lines()
        {
            var s = m_Text ?? "";
            // Any span in angle brackets is dropped here. Unity's rich text removes only the tags
            // it recognises and shows other bracketed text as typed.
            if (m_RichText) s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
            return s.Split('\n');
        }

        // There are no glyphs to draw.
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get { return 0f; }
        }

        public virtual float preferredWidth
        {
            get { return Lines().Max(l => l.Length) * CharWidth; }
        }

        public virtual float flexibleWidth
        {
            get { return -1f; }
        }

        public virtual float minHeight
        {
            get { return 0f; }
        }

        public virtual float preferredHeight
        {
            get
            {
                var width = rectTransform == null ? 0f : rectTransform.rect.width;
                var lines = 0;
                foreach (var line in Lines())
                {
                    var w = line.Length * CharWidth;
                    lines += m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Math.Max(1, Mathf.CeilToInt(w / width)) : 1;
                }
                return lines * m_FontSize * m_LineSpacing;
            }
        }

        public virtual float flexibleHeight
        {
            get { return -1f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount
        {
            get { return vertices.Count; }
        }

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            vertices[i] = vertex;
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            vertices.Add(v);
        }

        public void AddVert(UIVertex v)
        {
            vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            var start = vertices.Count;
            for (var i = 0; i < 4; i++) vertices.Add(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            var start = vertices.Count;
            vertices.AddRange(verts);
            for (var i = 0; i < verts.Count; i++) indices.Add(start + i);
        }

        // The vertices of each triangle in turn.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in indices) stream.Add(vertices[i]);
        }
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected BaseMeshEffect()
        {
        }

        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    // Adds a copy of the mesh, offset and tinted, under the original.
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;

        protected Shadow()
        {
        }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            // The distance has no limit here, unlike Unity's Shadow, which clamps each component
            // to between -600 and 600.
            set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (var i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    // Four shadows, one at each diagonal.
    public class Outline : Shadow
    {
        protected Outline()
        {
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            var count = verts.Count;
            var d = effectDistance;
            var start = 0;
            foreach (var offset in new[] { d, new Vector2(d.x, -d.y), new Vector2(-d.x, d.y), -d })
            {
                ApplyShadow(verts, effectColor, start, start + count, offset.x, offset.y);
                start += count;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    // A mask lets raycasts through only inside its rectangle; it clips nothing visible here.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        protected Mask()
        {
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        protected RectMask2D()
        {
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }
}
