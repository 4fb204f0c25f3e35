/*
 * Presents one reward taken from a loot pack and later sends it to its place in the menu. Init
 * stores the pack item, converts its quest reward into a Reward and calls OnItemAppearance, which
 * fills texts, sprites and per-type widgets. It then starts CoAppearanceEffects to reveal them:
 * light and explosion first, then a scale pop of the item image, then fading, sliding texts and
 * characteristic panels. OnEnable hides those widgets again, so each showing starts blank.
 * SendReward, which is public and called from outside, plays the flight toward the matching
 * bottom-panel button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class OpenPlace : MonoBehaviour
{
    private const string DetailComponentKey = "gui.menu.shop.detail";
    private const string CoinsKey = "gui.menu.AssistantPackOpen.safe";
    private const string RareCoinsKey = "gui.menu.AssistantPackOpen.fullSafe";
    /// <summary>
    /// Distance in local units that MoveUpOrDownEffect offsets an element before tweening it back
    /// to its resting position.
    /// </summary>
    private const float MovePxDelta = 3;
    [SerializeField]
    private Image lightSprite;
    [SerializeField]
    private SpriteHolder lightHolder;

    [SerializeField]
    private Image detailSubstrate;
    [SerializeField]
    private GameObject itemsCharactsPlace;
    [SerializeField]
    private HorizontalLayoutGroup groupAwardAmount;

    /// <summary>
    /// The raw pack item, kept next to reward because IsRare picks the light and the buff count is
    /// read from its original Reward.Buffs table.
    /// </summary>
    private FxLootPackItem chest;
    private Reward reward;
    /// <summary>
    /// Resting scale captured in Awake; the pop tween starts from zero and settles on this value,
    /// so Awake must have run before Init.
    /// </summary>
    private Vector3 itemImageInitialScale;

    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Image rewardIcon;
    [SerializeField]
    private CanvasGroup groupItemText;
    [SerializeField]
    private TextV2 itemText;
    [SerializeField]
    private Sprite spriteStaminaSmall;
    [SerializeField]
    private Sprite spriteStaminaBig;
    [SerializeField]
    private Sprite spriteBadgeSmall;
    [SerializeField]
    private Sprite spriteBadgeBig;
    
    [SerializeField]
    private TextV2 textDetailComponent;
    [SerializeField]
    private TextV2 rewardText;
    [SerializeField]
    private CanvasGroup buffsGroup;
    [SerializeField]
    private TextV2 textBuffsCount;
    
    [SerializeField]
    private SpriteHolder itemsHolder;
    [SerializeField]
    private SpriteHolder carPartsHolder;
    [SerializeField]
    private SpriteHolder paintsHolder;

    [SerializeField]
    private FlyingMoneyExplosion explosionPrefab;
    [SerializeField]
    private SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField]
    private Animator animatorBuff;

    private void Awake()
    {
        itemImageInitialScale = itemImage.transform.localScale;
    }

    /// <summary>
    /// Init must run on an active object after OnEnable: OnEnable deactivates the widgets that
    /// OnItemAppearance turns on, and StartCoroutine does not start on an inactive object.
    /// </summary>
    public void Init(FxLootPackItem chest)
    {
        this.chest = chest;
        reward = Reward.FromQuestReward(chest.Reward);
        OnItemAppearance();
    }

    /// <summary>
    /// Hides every optional widget, so a reused panel shows only what the next reward's branch in
    /// OnItemAppearance activates.
    /// </summary>
    private void OnEnable()
    {
        detailSubstrate.gameObject.SetActive(false);
        textDetailComponent.gameObject.SetActive(false);
        groupAwardAmount.gameObject.SetActive(false);
        buffsGroup.gameObject.SetActive(false);
        itemsCharactsPlace.SetActive(false);
        foreach (var panel in smallCharPanels)
        {
            panel.gameObject.SetActive(false);
        }

        lightSprite.gameObject.SetActive(false);
    }

    private void StartLightRotation()
    {
        lightSprite.gameObject.SetActive(true);
        lightSprite.sprite = GetLightSprite(reward, lightHolder, chest.IsRare);
    }

    /// <summary>
    /// Rare items and rare stamina drops get Magenta, car parts Blue, packs and badges Yellow, and
    /// common items or stamina White. forceRare is used only in the default branch, so a rare chest
    /// holding a common item still gets White, while a rare chest holding paint gets Magenta.
    /// </summary>
    public static Sprite GetLightSprite(Reward reward, SpriteHolder lightHolder, bool forceRare = false)
    {
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.Items:
                if (reward.Item.Type == ItemType.RareItem)
                {
                    return lightHolder.GetSprite("Magenta");
                }
                break;
            
            case ChestPlace.ChestType.Stamina:
                if (reward.StaminaDrop.DropType == StaminaManager.StaminaDropType.Rare)
                {
                    return lightHolder.GetSprite("Magenta");
                }
                break;

            case ChestPlace.ChestType.CarPart:
                return lightHolder.GetSprite("Blue");
            
            case ChestPlace.ChestType.Pack:
                return lightHolder.GetSprite("Yellow");

            case ChestPlace.ChestType.Badges:
                return lightHolder.GetSprite("Yellow");

            default:
                return lightHolder.GetSprite(forceRare ? "Magenta" : "White");
        }

        return lightHolder.GetSprite("White");
    }

    /// <summary>
    /// The reveal runs in three steps about 0.1 s apart: everything is first made transparent while
    /// the light and explosion start, then the item image pops in, then the labels and panels fade
    /// and slide in.
    /// </summary>
    private IEnumerator CoAppearanceEffects()
    {
        Color32 hideColor = new Color32(255, 255, 255, 0);
        lightSprite.color = hideColor;
        itemImage.enabled = false;
        
        FadeText(rewardText, false, false);
        FadeGroup(groupItemText, false, false);
        FadeText(textDetailComponent, false, false);
        FadeGroup(buffsGroup, false, false);

        rewardIcon.color = hideColor;
        itemsCharactsPlace.SetActive(false);

        lightSprite.DOFade(1, 0.3f);
        StartLightRotation();

        FlyingMoneyExplosion explosion = Instantiate(explosionPrefab);
        explosion.transform.SetParent(transform, false);
        explosion.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);

        itemImage.enabled = true;
        itemImage.transform.localScale = Vector3.zero;

        // The sender id is unique per instance, so each PushHighFps is matched by the PopFps in
        // OnKill even when several panels animate at once. OnKill also fires on DOTween's default
        // kill at completion.
        string sender = this.GetType().Name + "_AppearanceEffects_" + GetInstanceID();
        FpsManager.Instance.PushHighFps(sender);
        // Scale goes from 0 to 1.15 times the resting scale in 0.15 s, then eases back with
        // OutBack over 0.5 s; a resting scale of 1 peaks at 1.15.
        DOTween.Sequence()
            .Append(itemImage.transform.DOScale(itemImageInitialScale * 1.15f, 0.15f))
            .Append(itemImage.transform.DOScale(itemImageInitialScale, 0.5f).SetEase(Ease.OutBack))
            .OnKill(() => { FpsManager.Instance.PopFps(sender); });

        yield return new WaitForSeconds(0.1f);
        
        FadeText(rewardText, true, false);
        FadeGroup(groupItemText, true, true);
        FadeText(textDetailComponent, true, false);
        FadeGroup(buffsGroup, true, false);

        rewardIcon.DOFade(1, 0.3f);
        MoveUpOrDownEffect(rewardIcon.transform, 0.3f, false);

        InstantiateItemsCharacs();
        MoveUpOrDownEffect(itemsCharactsPlace.transform, 0.3f, false);
    }

    /// <summary>
    /// Shifts the element away from its resting y, then tweens it back over duration. With moveUp
    /// false the delta is -3, so a y of 10 jumps to 13 and slides down to 10; with moveUp true it
    /// jumps to 7 and rises to 10.
    /// </summary>
    private void MoveUpOrDownEffect(Transform t, float duration, bool moveUp)
    {
        float movePixelDelta = moveUp ? MovePxDelta : -MovePxDelta;
        t.localPosition -= new Vector3(0, movePixelDelta, 0);
        t.DOLocalMoveY(t.localPosition.y + movePixelDelta, duration);
    }

    /// <summary>
    /// Expects an OutlineV2 on the text's object. Turning off hides text and outline at once;
    /// turning on fades the text alpha and the outline toward opaque black over 0.3 s while sliding
    /// the text in.
    /// </summary>
    private void FadeText(TextV2 text, bool isTurningOn, bool moveUp)
    {
        OutlineV2 outline = text.GetComponent<OutlineV2>();

        if (isTurningOn)
        {
            const float duration = 0.3f;
            text.DOFade(1f, duration);
            DOTween.To(() => outline.EffectColor, c => { outline.EffectColor = c; },
                Color.black, duration);
            
            MoveUpOrDownEffect(text.transform, duration, moveUp);
        }
        else
        {
            outline.EffectColor = new Color32(0, 0, 0, 0);
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
        }
    }

    private void FadeGroup(CanvasGroup group, bool isTurningOn, bool moveUp)
    {
        if (isTurningOn)
        {
            // Alpha is forced to 0 first, so the group always fades in from invisible even if it
            // was already showing.
            group.alpha = 0;
            const float duration = 0.3f;
            group.DOFade(1f, duration);
            MoveUpOrDownEffect(group.transform, duration, moveUp);
        }
        else
        {
            group.alpha = 0;
        }
    }

    /// <summary>
    /// Each reward type sets the title and turns on its own widgets. Types without a case, such as
    /// packs or coins, leave the image and texts unchanged, but the image is still resized and the
    /// reveal still runs.
    /// </summary>
    private void OnItemAppearance()
    {
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.Items:
                {
                    itemText.text = LocalizationManager.Instance.Get("item." + reward.Item.Id);
                    itemImage.sprite = itemsHolder.GetSprite(reward.Item.Id);
                    break;
                }
            case ChestPlace.ChestType.CarPart:
                {
                    itemText.text = LocalizationManager.Instance.Get("carpart." + reward.CarPart.Id);
                    detailSubstrate.gameObject.SetActive(true);
                    textDetailComponent.gameObject.SetActive(true);
                    textDetailComponent.text = LocalizationManager.Instance.Get(DetailComponentKey);
                    itemImage.sprite =
                        carPartsHolder.GetSprite(reward.CarPart.Id.ToString());
                    break;
                }
            case ChestPlace.ChestType.Paint:
                {
                    itemText.text = LocalizationManager.Instance.Get("item.item_paint");
                    // Paint shows the detail backing but not the detail label that car parts use.
                    detailSubstrate.gameObject.SetActive(true);
                    PaintManager.Paint paint = reward.Paint;
                    itemImage.sprite =
                        paintsHolder.GetSprite(PaintManager.SpriteName(paint));              
                    break;
                }
            case ChestPlace.ChestType.Buff:
                {
                    buffsGroup.gameObject.SetActive(true);
                    string buffNameKey = LocalizationManager.Instance.Get(string.Format("buff.{0}", reward.Buff.BuffType));
                    itemText.text = buffNameKey;
                    animatorBuff.enabled = true;
                    // Plays the animator state named after the buff type, and Update(0) applies
                    // its first frame immediately. This case sets no itemImage sprite itself.
                    animatorBuff.Play(reward.Buff.BuffType.ToString());
                    animatorBuff.Update(0f);
                    // The count is read from the raw chest reward's Buffs table, indexed by the
                    // same buff type.
                    int count = chest.Reward.Buffs[reward.Buff.BuffType];
                    textBuffsCount.text = string.Format("+{0}", count);
                    break;
                }
            case ChestPlace.ChestType.Badges:
                {
                    itemText.text = LocalizationManager.Instance.Get("gui.menu.Badges");
                    itemImage.sprite = spriteBadgeBig;
                    groupAwardAmount.gameObject.SetActive(true);
                    rewardText.text = string.Format("+{0}", reward.Currency.Count);
                    rewardIcon.sprite = spriteBadgeSmall;
                    break;
                }
            case ChestPlace.ChestType.Stamina:
                {
                    itemText.text = LocalizationManager.Instance.Get("gui.menu.fuel");
                    itemImage.sprite = spriteStaminaBig;
                    groupAwardAmount.gameObject.SetActive(true);
                    rewardText.text = string.Format("+{0}", reward.StaminaDrop.Count);
                    rewardIcon.sprite = spriteStaminaSmall;
                    break;
                }
        }

        // Sizes the image rect to the chosen sprite; the pop tween changes only scale, so this
        // size is kept.
        itemImage.SetNativeSize();

        StartCoroutine(CoAppearanceEffects());
    }

    /// <summary>
    /// Flights skip their delay and explosion. Car parts, items and paints first call the owning
    /// manager's ResumeEvent method, then fly their sprite to a bottom-panel button: the upgrade
    /// button for parts and paints, the team button for items. Buffs fly whatever sprite itemImage
    /// holds to the buffs destination. Badges and stamina use their own counted animations, and any
    /// other type only logs a warning.
    /// </summary>
    public void SendReward()
    {
        List<Sprite> rewardSprites = new List<Sprite>();
        FlyingMoney.Options flyingMoneyOptions = FlyingMoney.Options.SkipDelay | FlyingMoney.Options.SkipExplosion;

        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.CarPart:
                rewardSprites.Add(carPartsHolder.GetSprite(reward.CarPart.Id.ToString()));
                
                CarPartsManager.Instance.ResumeEventPartsChanged();
                MenuManager.Instance.FlyingMoney.AnimateItems(transform.position,
                    MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, rewardSprites, null,
                    flyingMoneyOptions);
                break;

            case ChestPlace.ChestType.Items:
                rewardSprites.Add(itemsHolder.GetSprite(reward.Item.Id));
                
                ItemStorage.Instance.ResumeEventItemAdded();
                MenuManager.Instance.FlyingMoney.AnimateItems(transform.position,
                    MenuManager.Instance.BottomButtonsPanel.TeamButton.image, rewardSprites, null, flyingMoneyOptions);
                break;

            case ChestPlace.ChestType.Paint:
                PaintManager.Paint paint = reward.Paint;
                rewardSprites.Add(paintsHolder.GetSprite(PaintManager.SpriteName(paint)));
                
                PaintManager.Instance.ResumeEventPaintsChanged();
                MenuManager.Instance.FlyingMoney.AnimateItems(transform.position,
                    MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, rewardSprites, null,
                    flyingMoneyOptions);
                break;

            case ChestPlace.ChestType.Buff:
                rewardSprites.Add(itemImage.sprite);
                
                MenuManager.Instance.FlyingMoney.AnimateItems(transform.position,
                    MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image, rewardSprites, null,
                    flyingMoneyOptions);
                break;

            case ChestPlace.ChestType.Badges:
                MenuManager.Instance.FlyingMoney.AnimateBadges(transform.position, reward.Currency.Count);
                break;

            case ChestPlace.ChestType.Stamina:
                MenuManager.Instance.FlyingMoney.AnimateStamina(transform.position, reward.StaminaDrop.Count);
                break;
            
            default:
                Debug.LogWarning("Unknown open place reward: " + reward.RewardType);
                break;
        }
    }

    /// <summary>
    /// Only item rewards have characteristic panels. After InitUnitParamPanels fills them from the
    /// item, only the panels still active are animated, each over 0.3 s.
    /// </summary>
    private void InstantiateItemsCharacs()
    {
        if (reward.RewardType != ChestPlace.ChestType.Items)
        {
            return;
        }

        itemsCharactsPlace.SetActive(true);
        
        CollectableItem item = reward.Item;
        SmallCharacteristicPanel.InitUnitParamPanels(item, smallCharPanels);
        
        for (int i = 0; i < smallCharPanels.Length; ++i)
        {
            if (smallCharPanels[i].gameObject.activeSelf)
            {
                smallCharPanels[i].AnimateAppearance(0.3f);
            }
        }
    }
}
