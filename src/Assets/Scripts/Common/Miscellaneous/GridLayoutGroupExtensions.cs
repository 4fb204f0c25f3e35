/*
 * Inserts a new child into a reversed grid layout so that it lands right after the last complete
 * row, counting only children not marked destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GridLayoutGroupExtensions
{
	public static void AddChildRenderOrderRightToLeft(this GridLayoutGroupReverse group, RectTransform t)
	{
		Transform container = group.transform;

		int count = 0;
		foreach (Transform transform in container)
		{
			if (!DestroyListener.IsDestroyCalled(transform.gameObject))
			{
				++count;
			}
		}

		t.SetParent(container, false);

		// Example: with constraintCount 3 and 7 live children, numberRows is 2, so the new child
		// is placed right after the sixth live child.
		int numberRows = count / group.constraintCount;

		int siblingIndex = GetRealSibling(container, numberRows * group.constraintCount);

		t.SetSiblingIndex(siblingIndex);
	}

	private static int GetRealSibling(Transform t, int indexExceptDeleted )
	{
		if( indexExceptDeleted == 0 )
		{
			return 0;
		}

		int i = 0;
		
		for( int j = 0; j < t.childCount; ++j )
		{
			if( DestroyListener.IsDestroyCalled(t.GetChild(j).gameObject))
			{
				continue;
			}

			++i;

			if( i == indexExceptDeleted )
			{
				return j + 1;
			}
		}

		return i;
	}
}
