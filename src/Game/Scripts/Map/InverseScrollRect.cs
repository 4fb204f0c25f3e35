using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A scroll rect whose content moves against the finger, for views (the map) where the content drives a camera.
// The content may go past its edges by no more than the elastic clamped zone.
public class InverseScrollRect : ScrollRect
{
    protected Vector2 elasticClampedZoneSize;

    private Vector2 pointerStartPosition;
    private Vector2 contentStartPosition;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        pointerStartPosition = eventData.position;
        contentStartPosition = content.anchoredPosition;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            return;

        var position = contentStartPosition - (eventData.position - pointerStartPosition);
        var limit = (content.rect.size - viewRect.rect.size) / 2 + elasticClampedZoneSize;
        position.x = Mathf.Clamp(position.x, -Mathf.Max(limit.x, 0f), Mathf.Max(limit.x, 0f));
        position.y = Mathf.Clamp(position.y, -Mathf.Max(limit.y, 0f), Mathf.Max(limit.y, 0f));
        SetContentAnchoredPosition(position);
    }
}
