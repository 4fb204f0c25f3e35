/*
 * Subclasses call InitCard to bind a unit, its cooldown tracker and its cost. From then on, Update
 * re-evaluates CanBuyCard every frame to dim the icon, fill the cooldown overlay and set the
 * button's interactable state. Pointer events press the content down only while the card is
 * affordable. The base OnClick only plays the click sound; subclasses that hire call RaiseHired to
 * notify Hired listeners.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A card of the hire panel: the unit's icon and cost, dimmed while the unit can't be bought (courage or rage short,
// cooldown running, battle paused or over). Its button's onClick hires.
public class CommonHireButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// While pressed, the content sits 8 units below its resting height of 0.
    /// </summary>
    private const float PressedOffsetY = -8f;

    [SerializeField] private Button button;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Image unitIcon;
    [SerializeField] private Image unitIconBrown;
    [SerializeField] private Image cooldownFill;
    [SerializeField] private TextV2 costText;
    [SerializeField] private RectTransform content;

    public event Action<CommonHireButton> Hired = b => { };

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    public Image ButtonImage
    {
        get { return buttonImage; }
    }

    protected Image UnitIcon
    {
        get { return unitIcon; }
    }

    protected Image UnitIconBrown
    {
        get { return unitIconBrown; }
    }

    protected CooldownManager CooldownManager { get; private set; }

    protected CreatureTemplate.CostInfo Cost { get; private set; }

    /// <summary>
    /// A subclass that manages button.interactable itself sets this to false so UpdateState leaves
    /// the button alone.
    /// </summary>
    protected bool CheckInteractable { get; set; }

    protected bool PointerInside { get; private set; }

    protected bool IsPressed { get; private set; }

    protected virtual void Awake()
    {
        CheckInteractable = true;
        button.onClick.AddListener(OnClick);
    }

    protected void InitCard(CreatureTemplate.CreatureType unitId)
    {
        // Uses the running battle's cooldown tracker and the unit's configured cost, and keeps the
        // prefab's icons.
        InitCard(unitId, GameController.Instance.CooldownManager, null, null);
    }

    protected void InitCard(CreatureTemplate.CreatureType unitId, CooldownManager cooldownManager, Sprite sprite, CreatureTemplate.CostInfo cost)
    {
        UnitId = unitId;
        CooldownManager = cooldownManager;
        // A null cost falls back to the unit's cost from UnitsManager.
        Cost = cost ?? UnitsManager.Instance.GetUnitCost(unitId);

        // A null sprite leaves whatever icons the prefab already shows.
        if (sprite != null)
        {
            unitIcon.sprite = sprite;
            unitIconBrown.sprite = sprite;
        }

        costText.text = Cost.Amount.ToString();
        // Refreshes at once instead of waiting for the next Update.
        UpdateState();
    }

    public bool CanBuyCard()
    {
        GameController gameController = GameController.Instance;
        // No cost, no GameController, a paused battle, or a battle not in progress each make the
        // card unbuyable before the cooldown or resources are checked.
        if (Cost == null || gameController == null || gameController.IsBattlePaused
            || gameController.BattleState != GameController.BattleStateEnum.InProgress)
        {
            return false;
        }

        return !CooldownManager.IsOnCooldown(UnitId) && gameController.LeftTeam.WaterManager.CanSpendResources(Cost);
    }

    public virtual void CancelAction()
    {
        IsPressed = false;
        UpdateOffset();
    }

    protected void RaiseHired()
    {
        Hired(this);
    }

    protected virtual void OnClick()
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.ButtonClick());
    }

    protected virtual void Update()
    {
        // Before InitCard, Cost is null and the card is left as the prefab set it.
        if (Cost != null)
        {
            UpdateState();
        }
    }

    protected virtual void OnPointerDown()
    {
        IsPressed = true;
        UpdateOffset();
    }

    protected virtual void OnPointerUp()
    {
        IsPressed = false;
        UpdateOffset();
    }

    protected virtual void OnPointerExit()
    {
        UpdateOffset();
    }

    protected virtual void UpdateOffset()
    {
        // A press on a card that can't be bought leaves the content at rest.
        SetOffsetY(IsPressed && CanBuyCard() ? PressedOffsetY : 0f);
    }

    protected void SetOffsetY(float offsetY)
    {
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, offsetY);
    }

    private void UpdateState()
    {
        bool canBuy = CanBuyCard();
        unitIconBrown.gameObject.SetActive(!canBuy);
        // Progress 0 right after a hire fills the overlay completely; a quarter of the way through
        // the cooldown leaves 0.75.
        cooldownFill.fillAmount = 1f - CooldownManager.GetProgress(UnitId);
        if (CheckInteractable)
        {
            button.interactable = canBuy;
        }
    }

    /// <summary>
    /// The interface methods forward to protected virtual ones so subclasses can override pointer
    /// handling without re-implementing the interfaces.
    /// </summary>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        OnPointerDown();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        OnPointerUp();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        PointerInside = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        PointerInside = false;
        OnPointerExit();
    }
}
