/*
 * Shows the unit chosen to place into the team: caption, sprite, cost and a golden glow, plus an
 * icon the player can drag. The drag handlers move the icon under the pointer and report the drop
 * target through UnitIconDropped. The caller then runs one of the coroutines to tween the icon
 * back home or to a world position. Press, drag and animation phases push and pop a high frame
 * rate request with FpsManager under this type's name. OnDisable pops that request, puts the icon
 * back and kills the tweens. IsAnimating prevents two move tweens from running at once.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamMenuPanelUnitToUse : MonoBehaviour
{
    public event Action<RaycastResult> UnitIconDropped = a => { };

    public const float IconMoveTweenDuration = 0.35f;

    [SerializeField]
    private TextV2 caption = null;
    [SerializeField]
    private Image imageUnit = null;
    [SerializeField]
    private TextV2 cost = null;
    [SerializeField]
    private SpriteHolder spriteHolderUnits = null;
    [SerializeField]
    private SpriteHolder spriteHolderBattleItems = null;
    [SerializeField]
    private DragEvents dragEvents = null;
    [SerializeField]
    private RectTransform goldenLight = null;

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    /// <summary>
    /// Home position of the drag icon, captured in Start. OnDisable treats a zero value as not yet
    /// recorded.
    /// </summary>
    private Vector3 dragStartPos;

    private Tween tweenScale;
    private Tween tweenMoveIcon;
    private PointerEvents pointerEvents;
    
    public bool IsAnimating { get; private set; }

    void Awake()
    {
        caption.text = LocalizationManager.Instance.Get("gui.menu.team.unittouse.caption");
        dragEvents.BeginDrag.AddListener(OnBeginDrag);
        dragEvents.Drag.AddListener(OnDrag);
        dragEvents.EndDrag.AddListener(OnEndDrag);

        // PointerEvents is added at runtime to the same object as DragEvents, so press and release
        // on the icon are caught.
        pointerEvents = dragEvents.gameObject.AddComponent<PointerEvents>();
        pointerEvents.PointerDown.AddListener(OnPointerDown);
        pointerEvents.PointerUp.AddListener(OnPointerUp);
    }

    void Start()
    {
        dragStartPos = dragEvents.transform.localPosition;
    }

    public void OnDisable()
    {
        if (dragStartPos != Vector3.zero && dragEvents != null)
        {
            dragEvents.transform.localPosition = dragStartPos;
        }

        TweenUtils.KillAndNull(ref tweenScale);
        TweenUtils.KillAndNull(ref tweenMoveIcon, callOnComplete: false);

        FpsManager.Instance.PopFps(GetType().Name);
        IsAnimating = false;
    }

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        UnitId = unitId;
        imageUnit.sprite = GetSprite(unitId);
        CreatureTemplate.CostInfo costInfo = UnitsManager.Instance.GetUnitCost(unitId);
        cost.text = costInfo.Amount.ToString();
        cost.color = Colors.ActiveBattleButtonColors[costInfo.Resource];
        goldenLight.gameObject.SetActive(UnitsManager.Instance.GetUpgradeCategory(UnitId) == CreatureTemplate.CreatureUpgradeCategory.Golden);
    }

    /// <summary>
    /// Human person units use the unit sprite holder and every other id uses the battle item
    /// holder, both looked up by the enum name.
    /// </summary>
    private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
    {
        if (UnitsManager.IsHumanPerson(unitId))
        {
            return spriteHolderUnits.GetSprite(unitId.ToString());
        }

        return spriteHolderBattleItems.GetSprite(unitId.ToString());
    }

    private void OnPointerDown(PointerEventData data)
    {
        FpsManager.Instance.PushHighFps(GetType().Name);
    }

    private void OnPointerUp(PointerEventData data)
    {
        // A running move tween pops its own request when killed, so releasing the pointer leaves
        // the rate alone here.
        if (!IsAnimating)
        {
            FpsManager.Instance.PopFps(GetType().Name);
        }
    }

    private void OnBeginDrag(PointerEventData eventData)
    {
        // Starting a drag during a return stops the return tween where it is, without its
        // completion callback.
        TweenUtils.KillAndNull(ref tweenMoveIcon, callOnComplete: false);

        FpsManager.Instance.PushHighFps(GetType().Name);
        // Turning off raycasts on the dragged icon lets the drop raycast hit what lies under it
        // instead of the icon itself.
        dragEvents.GetComponent<TextV2>().raycastTarget = false;
        var rt = (RectTransform)dragEvents.transform;
        // Shrinks the icon to 85% and lets it spring back to full size over half a second as
        // pickup feedback.
        rt.transform.localScale = Vector3.one * 0.85f;

        tweenScale = rt.DOScale(1f, 0.5f).SetEase(Ease.OutElastic).OnKill(() => tweenScale = null);
    }

    private void OnDrag(PointerEventData eventData)
    {
        var rt = (RectTransform)dragEvents.transform;

        // Converts the screen point into the parent's local space, so setting localPosition places
        // the icon under the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            (RectTransform)rt.parent,
            eventData.position,
            eventData.pressEventCamera,
            out Vector2 pos);

        rt.localPosition = pos;
    }

    private void OnEndDrag(PointerEventData eventData)
    {
        FpsManager.Instance.PopFps(GetType().Name);
        UnitIconDropped(eventData.pointerCurrentRaycast);
        dragEvents.GetComponent<TextV2>().raycastTarget = true;
        TweenUtils.KillAndNull(ref tweenScale);
    }

    public IEnumerator CoAnimateIconToInitialPosition()
    {
        ThrowIfAnimating();
        IsAnimating = true;
        FpsManager.Instance.PushHighFps(GetType().Name);

        // Set by the OnKill callback, which DOTween also fires when the tween finishes. The
        // coroutine therefore ends both on completion and on an outside kill.
        bool killed = false;

        tweenMoveIcon = dragEvents.transform.DOLocalMove(dragStartPos, IconMoveTweenDuration)
            .OnKill(() =>
            {
                tweenMoveIcon = null;
                FpsManager.Instance.PopFps(GetType().Name);
                IsAnimating = false;
                killed = true;
            });

        while (!killed)
        {
            yield return null;
        }
    }

    public IEnumerator CoAnimateIconToPosition(Vector3 worldPos)
    {
        // Any running move tween is killed first, and ThrowIfAnimating then requires that kill to
        // have cleared IsAnimating.
        if (IsAnimating)
        {
            TweenUtils.KillAndNull(ref tweenMoveIcon, callOnComplete: false);
        }

        ThrowIfAnimating();
        IsAnimating = true;

        FpsManager.Instance.PushHighFps(GetType().Name);
        // The target is converted into the parent's local space because the tween moves
        // localPosition.
        var localPos = dragEvents.transform.parent.InverseTransformPoint(worldPos);

        bool killed = false;

        tweenMoveIcon = dragEvents.transform.DOLocalMove(localPos, IconMoveTweenDuration).SetEase(Ease.OutBack).OnKill(() =>
        {
            tweenMoveIcon = null;
            FpsManager.Instance.PopFps(GetType().Name);
            IsAnimating = false;
            killed = true;
        });

        while (!killed)
        {
            yield return null;
        }
    }

    private void ThrowIfAnimating()
    {
        if (IsAnimating)
        {
            throw new InvalidOperationException("TeamMenuPanelUnitToUse.IsAnimating is true");
        }
    }
}
