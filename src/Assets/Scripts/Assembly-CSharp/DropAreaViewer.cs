/*
 * Places a marker at the battle point under the pointer on each frame while shown, and tints it by
 * a predicate the caller gives to Show. GetFinalPosition gives the point where the item is
 * dropped.
 */
using System;
using UnityEngine;

// The mark on the road where a dragged battle item will land: follows the finger while the item is dragged,
// green where it can be dropped, red where it can't.
public class DropAreaViewer : MonoBehaviour
{
    private const float ItemMinX = -180f;
    private const float ItemMaxX = 230f;

    private static readonly Color CanDropColor = new Color(0.4f, 1f, 0.4f, 0.6f);
    private static readonly Color CantDropColor = new Color(1f, 0.3f, 0.3f, 0.6f);

    [SerializeField] private SpriteRenderer area;
    [SerializeField] private SpriteHolder areaSprites;

    private Func<bool> canDrop;
    private Vector3 battlePoint;

    public bool IsVisible { get; private set; }

    public void Show(CreatureTemplate.CreatureType unitId, Func<bool> canDrop)
    {
        this.canDrop = canDrop;
        area.sprite = areaSprites.GetSprite(unitId.ToString());
        IsVisible = true;
        gameObject.SetActive(true);
        // Placed at once, so the marker doesn't show for a frame at its old spot.
        UpdatePosition();
    }

    public void Hide()
    {
        IsVisible = false;
        gameObject.SetActive(false);
    }

    public Vector3 GetFinalPosition()
    {
        // Recomputed so the result matches the pointer now, not at the last Update. It needs Show
        // to have set canDrop first.
        UpdatePosition();
        return battlePoint;
    }

    private void Update()
    {
        if (IsVisible)
        {
            UpdatePosition();
        }
    }

    private void UpdatePosition()
    {
        Vector3 nonClamped;
        // x is held between -180 and 230, and the shown height comes from ApplySpriteOffsetY for
        // the point's depth z.
        ScreenUtils.TouchPointToBattlePoint(GameController.Instance.MainCamera, Input.mousePosition, true,
            out battlePoint, out nonClamped, ItemMinX, ItemMaxX, 0f);
        transform.position = new Vector3(battlePoint.x, ApplySpriteOffsetY.Get(battlePoint.z), battlePoint.z);
        area.color = canDrop() ? CanDropColor : CantDropColor;
    }
}
