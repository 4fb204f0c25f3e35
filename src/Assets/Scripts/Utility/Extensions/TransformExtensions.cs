/*
 * Sets one local coordinate of a transform, or destroys all of its children.
 */
using UnityEngine;

public static class TransformExtensions
{
	public static void SetLocalX(this Transform transform, float x)
	{
		Vector3 position = transform.localPosition;
		position.x = x;
		transform.localPosition = position;
	}

	public static void SetLocalY(this Transform transform, float y)
	{
		Vector3 position = transform.localPosition;
		position.y = y;
		transform.localPosition = position;
	}

	public static void DestroyChilds(this Transform transform)
	{
		DestroyChildren(transform);
	}

	public static void DestroyChildren(this Transform transform)
	{
		// Walks from the last index down, so the indices still to visit stay valid even where a
		// destroyed child leaves the hierarchy at once.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			transform.GetChild(i).gameObject.DestroyUniversal();
		}
	}
}
