using UnityEngine;

public static class RectTransformExtensions
{
	public static void SetAnchoredPosX(this Transform transform, float x)
	{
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
		Vector2 delta = pivot - rectTransform.pivot;
		rectTransform.pivot = pivot;
		rectTransform.anchoredPosition += new Vector2(delta.x * size.x, delta.y * size.y);
	}

	public static Vector3 GetWorldCenter(this RectTransform rectTransform)
	{
		var corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		return (corners[0] + corners[2]) / 2f;
	}
}
