/*
 * Shows one shop box with its title, large sprite, contents preview and an open button that glows
 * and shows a count badge while unopened packs of that box exist. Init picks the box type, and
 * that type gates the subscription to the shop's pack-count event. Sub and Unsub track it with
 * isSubbed, so OnEnable, OnDisable and repeated Init calls never register twice. The reward panel
 * is fetched once, and its info toggle drives a balloon that this panel owns and closes when
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class CasePanel : MonoBehaviour
{
    [SerializeField] private GreenButton buttonOpen;
    [SerializeField] private TextV2 textButtonOpen;
    [SerializeField] private Image imageCase;
    [SerializeField] private Image imageNotifHasPacks;
    [SerializeField] private TextV2 textPacksCount;
    [SerializeField] private TextV2 textTitle;
    [SerializeField] private TextV2 textContains;
    [SerializeField] private PrefabInstance rewardPanelInstance;

    [SerializeField] private SpriteHolder spriteHolderShopBoxesBig;

    /// <summary>
    /// Shop.Box.Count stands for no box chosen yet, and Sub refuses to subscribe until Init
    /// replaces it.
    /// </summary>
    private Shop.Box boxType = Shop.Box.Count;
    private RewardPanel rewardPanel;
    private bool isSubbed;
    private BalloonMessage balloonMessage;

    public Image ImageBox => imageCase;
    public Action ButtonOpenClicked { get; set; }
    public Action<CasePanel> ToggleInfoClicked { get; set; }
    public Shop.Box BoxType => boxType;

    void Awake()
    {
        // The lambda reads ButtonOpenClicked at click time, so the handler may be assigned after
        // Awake.
        buttonOpen.onClick.AddListener(() => ButtonOpenClicked());
        textButtonOpen.text = LocalizationManager.Instance.Get("gui.btn.open");
        textContains.text = LocalizationManager.Instance.Get("contains");
    }

    public void Init(Shop.Box boxType)
    {
        // Resubscribing after the type changes makes Sub refresh the button for the new box
        // straight away.
        Unsub();
        this.boxType = boxType;
        Sub();

        textTitle.text = LocalizationManager.Instance.Get("shopbox." + boxType.ToString().ToLowerInvariant());
        // Only the LegBox title is yellow; every other box gets white.
        textTitle.color = boxType == Shop.Box.LegBox ? new Color32(255, 242, 0, 255) : new Color32(255, 255, 255, 255);
        // The instance is fetched and its toggle handler attached only on the first Init, so later
        // calls don't stack handlers.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();

            rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
        }
        InitRewardPanel(boxType, rewardPanel, true);
        imageCase.sprite = spriteHolderShopBoxesBig.GetSprite("box_" + boxType.ToString());
        imageCase.SetNativeSize();
    }

    void OnEnable()
    {
        Sub();
    }
    
    void OnDisable()
    {
        Unsub();
        CloseAllBalloons();
    }

    void OnAssistantPacksCountChanged()
    {
        UpdateOpenButton();
    }

    private void Sub()
    {
        // While the component is disabled nothing is subscribed; OnEnable retries once it is
        // enabled again.
        if (boxType != Shop.Box.Count && enabled && !isSubbed)
        {
            isSubbed = true;
            Shop.Instance.AssistantPacksCountChanged += OnAssistantPacksCountChanged;
            // Calling the handler once syncs the badge and glow with the current count instead of
            // waiting for the next change.
            OnAssistantPacksCountChanged();
        }
    }

    private void Unsub()
    {
        if (!isSubbed)
            return;

        Shop.Instance.AssistantPacksCountChanged -= OnAssistantPacksCountChanged;
        isSubbed = false;
    }

    private void UpdateOpenButton()
    {
        var count = Shop.Instance.GetUnopenedAssistantPacksCount(boxType);
        var hasPacks = count > 0;
        // The replacer is on only when the count is zero or less.
        buttonOpen.GetComponent<MaterialGroupReplacer>().enabled = false == hasPacks;
        imageNotifHasPacks.gameObject.SetActive(hasPacks);
        textPacksCount.text = count.ToString();
        buttonOpen.RequireGlow = hasPacks;
    }

    private void OnToggleInfoClicked(Toggle toggle)
    {
        // At most one balloon exists; switching on while one is open spawns nothing new.
        if (balloonMessage == null && toggle.isOn)
        {
            var text = LocalizationManager.Instance.Get("shop.boxInfo." + boxType.ToString());
            balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, rewardPanel.ToggleInfo.transform,
                Corners.CornerType.Bottom, true, 3, true, true);
            // присоедняем к кнопке и закрываем баллон при закрытии окна с помощью клика по калестку
            balloonMessage.Closed += () =>
            {
                // When the balloon closes, the toggle is switched back off, provided the panel and
                // toggle still exist.
                if (rewardPanel != null && rewardPanel.ToggleInfo != null)
                    rewardPanel.ToggleInfo.isOn = false;
            };

            // добавляем элемент игнорирующий лейаут, чтобы не мучаться с костылями
            balloonMessage.GetOrAddComponent<LayoutElement>().ignoreLayout = true;
            // перемещаем на самый верх, чтобы не было проблем с отображением
            balloonMessage.transform.SetParent(transform.parent.parent, true);
        }
        else if (balloonMessage != null && !toggle.isOn)
        {
            CloseAllBalloons();
        }

        // The outward event fires only when the toggle turns on.
        if (toggle.isOn)
            ToggleInfoClicked(this);
    }

    public void CloseAllBalloons()
    {
        if (balloonMessage != null)
        {
            balloonMessage.Close();
            // Dropping the reference lets the next toggle-on spawn a fresh balloon.
            balloonMessage = null;
        }
    }

    private void InitRewardPanel(Shop.Box boxType, RewardPanel panel, bool showInfoButton)
    {
        var rewardsData = Shop.Instance.GetBoxRewards(boxType);
        var count = Shop.Instance.GetChestCountInBoxPack(boxType);

        var reward = new QuestReward();

        // Each guaranteed entry uses one chest slot of the pack; e.g. 5 chests with 2 guaranteed
        // leaves 3 shown as random common items, and none are added once the slots are used up.
        foreach (var garanted in rewardsData.Data.Where(d => d.Guaranteed))
        {
            reward += garanted.Reward;
            count--;
        }
        
        var rand = new QuestReward();

        if (count > 0)
        {
            new QuestReward.RandomElement
            {
                Count = count,
                ItemCategory = QuestReward.RandomElement.Category.Item,
                AvailableTypes = new HashSet<ItemType>()
                {
                    ItemType.CommonItem,
                },
            }.AddTo(rand.RandomItems);
        }

        reward += rand;
        panel.Set(reward, true, false);
    }
}
