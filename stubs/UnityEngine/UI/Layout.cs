// Stand-in for the layout of UnityEngine.UI (Unity's UI package): the layout interfaces, LayoutUtility, LayoutElement,
// the layout groups, ContentSizeFitter and CanvasScaler. Layout groups without layout: they report the sizes their
// children ask for (so LayoutUtility answers), but no layout pass moves or resizes anything.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        public static float GetMinWidth(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.minWidth, 0f);
        }

        public static float GetPreferredWidth(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        }

        public static float GetMinHeight(RectTransform rect)
        {
            return GetLayoutProperty(rect, e => e.minHeight, 0f);
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        }

        // The value of the enabled layout element with the highest priority (the largest among equals); a negative value is unset.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            var value = defaultValue;
            var priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                var p = e.layoutPriority;
                if (p < priority) continue;
                var v = property(e);
                if (v < 0f) continue;
                if (p > priority)
                {
                    value = v;
                    priority = p;
                }
                else if (v > value)
                {
                    value = v;
                }
            }
            return value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleWidth = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        protected LayoutElement()
        {
        }

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            // The setters here only store the value. In Unity, the setters of LayoutElement,
            // LayoutGroup and its subclasses, and ContentSizeFitter also mark the layout for
            // rebuild when the value changes.
            set { m_MinWidth = value; }
        }

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }

        public virtual float flexibleWidth
        {
            get { return m_FlexibleWidth; }
            set { m_FlexibleWidth = value; }
        }

        public virtual float flexibleHeight
        {
            get { return m_FlexibleHeight; }
            set { m_FlexibleHeight = value; }
        }

        public virtual int layoutPriority
        {
            get { return m_LayoutPriority; }
            set { m_LayoutPriority = value; }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The active children that take part in the layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (var i = 0; i < transform.childCount; i++)
                {
                    var child = transform.GetChild(i) as RectTransform;
                    if (child == null || !child.gameObject.activeInHierarchy) continue;
                    var ignorer = child.GetComponent<ILayoutIgnorer>();
                    if (ignorer != null && (!(ignorer is Behaviour b) || b.isActiveAndEnabled) && ignorer.ignoreLayout) continue;
                    list.Add(child);
                }
                return list;
            }
        }

        // The group's (min, preferred) size along an axis, from its children.
        protected abstract Vector2 CalculateSize(int axis);

        /// <summary>
        /// This does nothing here: the group's sizes are worked out again from its children on
        /// every read of minWidth and the other size properties. Unity's LayoutGroup gathers its
        /// children and caches their totals in these calls.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get { return CalculateSize(0).x; }
        }

        public virtual float preferredWidth
        {
            get { return CalculateSize(0).y; }
        }

        public virtual float flexibleWidth
        {
            // This is always 0 here, as is flexibleHeight. In Unity, horizontal and vertical
            // groups report a flexible size summed from their children's, which is at least 1 for
            // each child when force expand is on. Unity's GridLayoutGroup reports -1.
            get { return 0f; }
        }

        public virtual float minHeight
        {
            get { return CalculateSize(1).x; }
        }

        public virtual float preferredHeight
        {
            get { return CalculateSize(1).y; }
        }

        public virtual float flexibleHeight
        {
            get { return 0f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        // No layout pass: children keep where they are.
        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public bool childForceExpandWidth
        {
            get { return m_ChildForceExpandWidth; }
            set { m_ChildForceExpandWidth = value; }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set { m_ChildForceExpandHeight = value; }
        }

        public bool childControlWidth
        {
            get { return m_ChildControlWidth; }
            set { m_ChildControlWidth = value; }
        }

        public bool childControlHeight
        {
            get { return m_ChildControlHeight; }
            set { m_ChildControlHeight = value; }
        }

        public bool childScaleWidth
        {
            get { return m_ChildScaleWidth; }
            set { m_ChildScaleWidth = value; }
        }

        public bool childScaleHeight
        {
            get { return m_ChildScaleHeight; }
            set { m_ChildScaleHeight = value; }
        }

        // Children add up along the group's direction; across it the largest counts.
        protected Vector2 CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            var control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            var across = isVertical ^ (axis == 1);
            var totalMin = pad;
            var totalPreferred = pad;
            var children = rectChildren;
            foreach (var child in children)
            {
                var min = control ? LayoutUtility.GetMinSize(child, axis) : child.sizeDelta[axis];
                var preferred = control ? Mathf.Max(min, LayoutUtility.GetPreferredSize(child, axis)) : min;
                if (useScale)
                {
                    var scale = child.localScale[axis];
                    min *= scale;
                    preferred *= scale;
                }
                if (across)
                {
                    totalMin = Mathf.Max(min + pad, totalMin);
                    totalPreferred = Mathf.Max(preferred + pad, totalPreferred);
                }
                else
                {
                    totalMin += min + m_Spacing;
                    totalPreferred += preferred + m_Spacing;
                }
            }
            if (!across && children.Count > 0)
            {
                totalMin -= m_Spacing;
                totalPreferred -= m_Spacing;
            }
            return new Vector2(totalMin, Mathf.Max(totalMin, totalPreferred));
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup()
        {
        }

        protected override Vector2 CalculateSize(int axis)
        {
            return CalcAlongAxis(axis, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup()
        {
        }

        protected override Vector2 CalculateSize(int axis)
        {
            return CalcAlongAxis(axis, true);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup()
        {
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public Constraint constraint
        {
            get { return m_Constraint; }
            set { m_Constraint = value; }
        }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        // Columns from the constraint (or the square root of the count); rows from the columns that fit the width.
        protected override Vector2 CalculateSize(int axis)
        {
            var count = rectChildren.Count;
            if (axis == 0)
            {
                int minColumns, preferredColumns;
                if (m_Constraint == Constraint.FixedColumnCount)
                {
                    minColumns = preferredColumns = m_ConstraintCount;
                }
                else if (m_Constraint == Constraint.FixedRowCount)
                {
                    minColumns = preferredColumns = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
                }
                else
                {
                    minColumns = 1;
                    preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(count));
                }
                return new Vector2(
                    padding.horizontal + (m_CellSize.x + m_Spacing.x) * minColumns - m_Spacing.x,
                    padding.horizontal + (m_CellSize.x + m_Spacing.x) * preferredColumns - m_Spacing.x);
            }
            int rows;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                rows = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                rows = m_ConstraintCount;
            }
            else
            {
                var width = rectTransform.rect.width;
                var columns = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                rows = Mathf.CeilToInt(count / (float)columns);
            }
            var size = padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            return new Vector2(size, size);
        }
    }

    // Sizes its own RectTransform to its layout size when asked (SetLayoutHorizontal/Vertical); no layout pass asks here.
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        protected ContentSizeFitter()
        {
        }

        public FitMode horizontalFit
        {
            get { return m_HorizontalFit; }
            set { m_HorizontalFit = value; }
        }

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; }
        }

        void HandleSelfFittingAlongAxis(int axis)
        {
            var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fit == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            var size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            // Unity's ContentSizeFitter also registers the fitted size as driven through a
            // DrivenRectTransformTracker, so the editor locks it. Nothing here marks it as driven.
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }
    }

    // Sets its Canvas's scaleFactor from the screen size each frame, as Unity's does.
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96f;
        [SerializeField] protected float m_DefaultSpriteDPI = 96f;

        protected CanvasScaler()
        {
        }

        public ScaleMode uiScaleMode
        {
            get { return m_UiScaleMode; }
            set { m_UiScaleMode = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        public ScreenMatchMode screenMatchMode
        {
            get { return m_ScreenMatchMode; }
            set { m_ScreenMatchMode = value; }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; }
        }

        public Unit physicalUnit
        {
            get { return m_PhysicalUnit; }
            set { m_PhysicalUnit = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // Here a world-space canvas is left as it is. Unity's CanvasScaler still sets the
            // scale factor of a world-space root canvas from its dynamic pixels per unit, and sets
            // its reference pixels per unit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float factor;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    factor = ScaleWithScreenSize();
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    factor = PhysicalScale();
                    break;
                default:
                    factor = m_ScaleFactor;
                    break;
            }
            if (canvas.scaleFactor != factor) canvas.scaleFactor = factor;
            // In constant physical size mode, Unity sets the canvas's reference pixels per unit to
            // m_ReferencePixelsPerUnit times the unit's count per inch, divided by
            // m_DefaultSpriteDPI. Here the canvas always gets m_ReferencePixelsPerUnit unchanged,
            // so m_DefaultSpriteDPI has no effect.
            if (canvas.referencePixelsPerUnit != m_ReferencePixelsPerUnit) canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        float ScaleWithScreenSize()
        {
            var screen = new Vector2(Screen.width, Screen.height);
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y);
                default:
                    var logWidth = (float)Math.Log(screen.x / m_ReferenceResolution.x, 2);
                    var logHeight = (float)Math.Log(screen.y / m_ReferenceResolution.y, 2);
                    return (float)Math.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
            }
        }

        float PhysicalScale()
        {
            var dpi = Screen.dpi > 0f ? Screen.dpi : m_FallbackScreenDPI;
            float perInch;
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters:
                    perInch = 2.54f;
                    break;
                case Unit.Millimeters:
                    perInch = 25.4f;
                    break;
                case Unit.Inches:
                    perInch = 1f;
                    break;
                case Unit.Picas:
                    perInch = 6f;
                    break;
                default:
                    perInch = 72f;
                    break;
            }
            return dpi / perInch;
        }
    }
}
