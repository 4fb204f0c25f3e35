using UnityEngine;

// An empty UI element; Init stretches it over its parent.
[RequireComponent(typeof(RectTransform))]
public class UIEmpty : MonoBehaviour
{
    public RectTransform Init()
    {
        var rectTransform = (RectTransform)transform;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        return rectTransform;
    }
}
