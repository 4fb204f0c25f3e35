/*
 * A loot box that opens when tapped, after a timeout measured in fixed time from Awake, or when
 * the battle ends in PvP. Opening happens at most once. The animator is disabled and advanced by
 * hand each physics step. Opening may grant the reward, then plays a pickup animation whose events
 * are counted. The first event hides the button, the second spawns the earned-item icon, and later
 * ones fade the icon, then raise Opened and destroy the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FxLootItem : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private SpriteRenderer icon;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AnimationEventHandler animationHandler;

    [SerializeField]
    private FxEarnedItem earnedItemIcon;

    [SerializeField]
    private SpriteRenderer lighting;

    /// <summary>
    /// The number of animation events treated as pickup steps; any event after these counts as
    /// completion.
    /// </summary>
    private const int cHandlersCount = 2;
    private PaintManager.Paint paint = PaintManager.Paint.none;
    private InGameCurrencies currency = InGameCurrencies.None;
    private CollectableItem item;
    private CarPartId carPart;
    /// <summary>
    /// The default of 2 s applies only until Init replaces it.
    /// </summary>
    private float timeToAutoPick = 2.0f;
    private float started;
    private bool giveItemOnOpen;
    private bool isAlreadyOpened;
    private int itemCount;
    private int handlerCount;

    public event Action Opened = () => { };

    private void Awake()
    {
        isAlreadyOpened = false;
        started = Time.fixedTime;

        // With the animator disabled, it moves only through the manual Update in FixedUpdate; Play
        // at normalized time 0 sets the starting state.
        animator.enabled = false;
        animator.Play("start_items", 0, 0.0f);
    }

    private void Start()
    {
        button.onClick.AddListener(OpenTheBox);
    }

    public void Init(System.Object item, int itemCount, float timeToAutoPick, bool giveItemOnOpen)
    {
        this.itemCount = itemCount;
        this.timeToAutoPick = timeToAutoPick;
        this.giveItemOnOpen = giveItemOnOpen;

        // The loot is sorted by its runtime type into one of three fields; the others keep their
        // initial values.
        if (item is CollectableItem)
            this.item = (CollectableItem)item;
        else if (item is CarPartId)
            carPart = (CarPartId)item;
        else if (item is PaintManager.Paint)
            paint = (PaintManager.Paint)item;

        // Items with no collectable and no part info, such as paint, fall back to the CommonItem
        // light.
        ItemType type = ItemType.CommonItem;
        if (this.item != null)
            type = this.item.Type;
        else if (carPart != CarPartId.Wrong)
        {
            var partInfo = CarPartsManager.Instance.GetCarPartInfo(carPart);
            if(partInfo != null)
                type = partInfo.Type;
        }
        lighting.sprite = Game.Instance.LightsStorage.Get(type);

        // This is subscribed only in PvP, and the handler removes itself before opening.
        if (GameController.Settings.Mode == GameController.Mode.PvP)
            GameController.Instance.BattleEnded += OnBattleEnded;
    }

    private void OnBattleEnded()
    {
        GameController.Instance.BattleEnded -= OnBattleEnded;
        OpenTheBox();
    }

    private void FixedUpdate()
    {
        animator.Update(Time.fixedDeltaTime);
        // Once the timeout passes, this runs every step; the guard in OpenTheBox turns the repeats
        // into no-ops.
        if (Time.fixedTime >= started + timeToAutoPick)
        {
            OpenTheBox();
        }
    }

    public void OpenTheBox()
    {
        if (isAlreadyOpened)
        {
            return;
        }

        isAlreadyOpened = true;

        // The reward is keyed by the collectable field only.
        if (giveItemOnOpen)
        {
            QuestReward reward = new QuestReward();
            reward.Items[item] = itemCount;
            reward.Give(false, true);
            GameController.Instance.EventGotItemsCounter.Add(item, itemCount);
        }
        
        animator.Play("start_items_pickup");
        // The handler is set after Play, so only this animation's events advance handlerCount.
        animationHandler.AnimationEvent = OnAnimationEvent;
    }

    private void OnAnimationEvent()
    {
        handlerCount++;

        // With cHandlersCount at 2, events 1 and 2 run the pickup steps, and event 3 or any later
        // one starts the completion fade.
        if (handlerCount <= cHandlersCount)
        {
            OnItemPickupTriggered(handlerCount);
        }
        else
        {
            OnItemPickupCompleted();
        }
    }

    private void OnItemPickupTriggered(int handlerCount)
    {
        if (handlerCount == 1)
        {
            button.gameObject.SetActive(false);
        }
        else
        {
            var readyItem = Instantiate(earnedItemIcon);
            var itemPos = icon.transform.position;
            // The earned icon appears 56 units above the box icon, with z reduced by 0.01.
            itemPos.y += 56.0f;
            itemPos.z += -0.01f;
            readyItem.transform.position = itemPos;

            readyItem.ItemName = GetItemName();
            readyItem.ItemCount = itemCount;
            readyItem.CrackLifeTime = 700;
            readyItem.HidingLifeTime = 300;

            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.DoLoot());

        }
    }

    private string GetItemName()
    {
        // Fields are checked in order: collectable, car part, paint, currency; the first one set
        // gives the name.
        if(item != null)
            return item.Id;
        if(carPart != CarPartId.Wrong)
            return carPart.ToString();
        if(paint != PaintManager.Paint.none)
            return PaintManager.SpriteName(paint);
        if(currency != InGameCurrencies.None)
            return currency.ToString().ToLowerInvariant();
        
        Debug.LogError("FxLootItem: cant get sprite, loot type undefined", this);
        return string.Empty;
    }

    private void OnItemPickupCompleted()
    {
        // Fades only the alpha to 0 over 0.3 s, leaving the RGB channels white.
        DOTween.To(
            () => icon.color,
            c => icon.color = c,
            new Color32(255, 255, 255, 0),
            0.3f).OnComplete(OnFadeCompleted);
    }

    private void OnFadeCompleted()
    {
        // Subscribers are notified before the object is destroyed.
        Opened();
        Destroy(gameObject);
    }
}
