/*
 * Shows one of six arrow RectTransforms on a balloon frame and moves it. Init picks the arrow for
 * a corner type, shows only that arrow, and only if showCorner is set. It also stores the arrow's
 * layout position, which SetAnchoredOffset then offsets. Init must run first, since until then
 * there is no active corner. With changeAnchor set, it also sets the content's pivot to the
 * matching side.
 */
using UnityEngine;
using UnityEngine.UI;

// The arrows of a balloon's frame: one corner points at what the balloon is about.
public class Corners : MonoBehaviour
{
    public enum CornerType
    {
        Top,
        Bottom,
        Left,
        Right,
        UpperRight,
        LowerRight
    }

    [SerializeField] private RectTransform top;
    [SerializeField] private RectTransform bottom;
    [SerializeField] private RectTransform left;
    [SerializeField] private RectTransform right;
    [SerializeField] private RectTransform upperRight;
    [SerializeField] private RectTransform lowerRight;

    private RectTransform activeCorner;
    /// <summary>
    /// The arrow's position from the layout, kept so that offsets do not add up.
    /// </summary>
    private Vector2 activeCornerPosition;

    public RectTransform ActiveCorner { get { return activeCorner; } }

    // changeAnchor: the content's pivot moves to the corner, so the content grows away from the point it shows.
    public void Init(CornerType cornerType, LayoutGroup content, bool changeAnchor, bool showCorner)
    {
        activeCorner = GetCorner(cornerType);
        activeCornerPosition = activeCorner.anchoredPosition;
        // All six are toggled, so with showCorner false every arrow is hidden, the active one
        // included.
        foreach (var corner in new[] { top, bottom, left, right, upperRight, lowerRight })
        {
            corner.gameObject.SetActive(showCorner && corner == activeCorner);
        }

        if (changeAnchor)
        {
            ((RectTransform)content.transform).pivot = GetPivot(cornerType);
        }
    }

    public void SetAnchoredOffset(Vector2 offset)
    {
        // Each call replaces the last offset: two calls with (10,0) leave the arrow 10 units from
        // its base, not 20.
        activeCorner.anchoredPosition = activeCornerPosition + offset;
    }

    private RectTransform GetCorner(CornerType cornerType)
    {
        switch (cornerType)
        {
            case CornerType.Top: return top;
            case CornerType.Bottom: return bottom;
            case CornerType.Left: return left;
            case CornerType.Right: return right;
            case CornerType.UpperRight: return upperRight;
            // Any other value, LowerRight included, uses the lower-right arrow.
            default: return lowerRight;
        }
    }

    /// <summary>
    /// The pivot sits on the side of the chosen corner, e.g. Top gives (0.5,1) and LowerRight gives
    /// (1,0).
    /// </summary>
    private static Vector2 GetPivot(CornerType cornerType)
    {
        switch (cornerType)
        {
            case CornerType.Top: return new Vector2(0.5f, 1f);
            case CornerType.Bottom: return new Vector2(0.5f, 0f);
            case CornerType.Left: return new Vector2(0f, 0.5f);
            case CornerType.Right: return new Vector2(1f, 0.5f);
            case CornerType.UpperRight: return new Vector2(1f, 1f);
            default: return new Vector2(1f, 0f);
        }
    }
}
