using UnityEngine;

// Moves its image's pivot onto its anchor (keeping the image in place), so that a new native size grows from the anchor.
public class MoveImagePivotToAnchor : MonoBehaviour
{
    public void Refresh()
    {
        var rectTransform = (RectTransform)transform;
        var pivot = (rectTransform.anchorMin + rectTransform.anchorMax) / 2;
        var size = rectTransform.rect.size;
        var delta = pivot - rectTransform.pivot;
        rectTransform.pivot = pivot;
        rectTransform.anchoredPosition += new Vector2(delta.x * size.x, delta.y * size.y);
    }
}
