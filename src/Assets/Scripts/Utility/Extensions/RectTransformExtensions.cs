/*
 * Shortcuts that change one coordinate of a UI rect's position, size or pivot, plus helpers for
 * its world centre and for the screen's safe area.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	public static void SetAnchoredPosX(this Transform transform, float x)
	{
		// The transform has to be a RectTransform; otherwise the cast throws.
		var rectTransform = (RectTransform)transform;
		Vector2 position = rectTransform.anchoredPosition;
		position.x = x;
		rectTransform.anchoredPosition = position;
	}

	public static void SetAnchoredPosY(this Transform transform, float y)
	{
		var rectTransform = (RectTransform)transform;
		Vector2 position = rectTransform.anchoredPosition;
		position.y = y;
		rectTransform.anchoredPosition = position;
	}

	public static void SetSizeDeltaY(this RectTransform rectTransform, float y)
	{
		Vector2 size = rectTransform.sizeDelta;
		size.y = y;
		rectTransform.sizeDelta = size;
	}

	// Changes the pivot and keeps the rect where it is.
	public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
	{
		Vector2 size = rectTransform.rect.size;
		// A 200 by 100 rect moving its pivot from (0.5, 0.5) to (0, 0) has a delta of (-0.5,
		// -0.5), so its anchored position shifts by (-100, -50) and the rect stays in place.
		Vector2 delta = pivot - rectTransform.pivot;
		rectTransform.pivot = pivot;
		rectTransform.anchoredPosition += new Vector2(delta.x * size.x, delta.y * size.y);
	}

	public static Vector3 GetWorldCenter(this RectTransform rectTransform)
	{
		var corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		// Corner 0 is bottom-left and corner 2 is top-right, so their midpoint is the centre.
		return (corners[0] + corners[2]) / 2f;
	}

	// Moves the rect inward from the given screen edge by the safe area inset there.
	public static void ApplySafeAreaInsetToRectTransform(this RectTransform rectTransform, ScreenUtils.Edge edge)
	{
		float inset = ScreenUtils.GetSafeAreaInsetForHUD(edge);
		bool horizontal = edge == ScreenUtils.Edge.Left || edge == ScreenUtils.Edge.Right;
		// Left and bottom insets push right and up; right and top insets push left and down.
		float sign = edge == ScreenUtils.Edge.Left || edge == ScreenUtils.Edge.Bottom ? 1f : -1f;
		rectTransform.anchoredPosition += horizontal ? new Vector2(sign * inset, 0f) : new Vector2(0f, sign * inset);
	}
}
