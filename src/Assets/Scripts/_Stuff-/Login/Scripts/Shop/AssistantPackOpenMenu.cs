/*
 * Runs the full-screen sequence for opening a purchased box. The closed-case image rises, drops
 * and scales toward the opened-case animator while the backgrounds fade in, and then the
 * opened-case animation plays. When that animation fires its event, the menu posts an achievement,
 * saves user data and spawns a money explosion. If an unopened pack of this type remains, it also
 * rolls the rewards and hands them to the chest place. Init sets the box type that the animation
 * and reward roll both read, and closing is allowed only after the chest place reports that all
 * chests are opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;

public class AssistantPackOpenMenu : CommonMenu
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image backgroundGradient;
    [SerializeField]
    private Image imageClosedCase;
    [SerializeField]
    private Animator animatorOpenedCase;
    [SerializeField]
    private PrefabInstance chestPlaceInstance;
    [SerializeField]
    private FlyingMoneyExplosion prefabExplosion;
    [SerializeField]
    private SpriteHolder spriteHolderShopBoxesBig;


    /// <summary>
    /// Shared by the case's first rise, both background fades and the final canvas fade.
    /// </summary>
    private const float FadeDuration = 0.25f;

    /// <summary>
    /// Captured once in Awake so each Show can put the case back where it started after the tween
    /// has moved it.
    /// </summary>
    private Vector3 imageCaseInitialPos;
    /// <summary>
    /// Gates the fullscreen close button; Show resets it and the chest place's AllChestsOpened
    /// event sets it.
    /// </summary>
    private bool allChestsOpened;
    /// <summary>
    /// Makes DoCloseMenu send rewards and start the fade only once per showing.
    /// </summary>
    private bool isClosingMenu;

    private AnimationEventHandler animatorOpenedCaseHandler;
    private ChestPlace chestPlace;

    private Shop.Box boxType;


    protected override void Awake()
    {
        base.Awake();
        // Subscribed once for the object's lifetime, while the chest and animation events follow
        // OnEnable and OnDisable.
        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);
        imageCaseInitialPos = imageClosedCase.transform.localPosition;
        animatorOpenedCaseHandler = animatorOpenedCase.GetComponent<AnimationEventHandler>();
        chestPlace = chestPlaceInstance.GetInstance<ChestPlace>();
    }

    public override void Show()
    {
        base.Show();
        GetComponent<CanvasGroup>().alpha = 1.0f;
        allChestsOpened = false;
        isClosingMenu = false;
        MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);
        Animate();
    }

    public override void OnBackKeyPressed()
    {
        //does nothing
    }

    public override void Hide()
    {
        base.Hide();
        gameObject.SetActive(false);
        RaiseHideFinished();
    }

    void OnEnable()
    {
        // Awake has already run, so chestPlace and the handler are assigned.
        chestPlace.AllChestsOpened += OnAllChestsOpened;
        animatorOpenedCaseHandler.AnimationEvent += OnOpenCaseAnimationFinished;
    }

    void OnDisable()
    {
        if (chestPlace != null)
        {
            chestPlace.AllChestsOpened -= OnAllChestsOpened;
        }

        animatorOpenedCaseHandler.AnimationEvent -= OnOpenCaseAnimationFinished;
    }

    public void Init(Shop.Box boxType)
    {
        this.boxType = boxType;
        // The sprite key is built from the enum name, so Shop_Box1 looks up "box_Shop_Box1".
        imageClosedCase.sprite = spriteHolderShopBoxesBig.GetSprite("box_" + boxType);
        imageClosedCase.SetNativeSize();
    }

    private void Animate()
    {
        background.color = Colors.TransparantWhite;
        backgroundGradient.color = Colors.TransparantWhite;
        imageClosedCase.gameObject.SetActive(true);
        imageClosedCase.transform.localPosition = imageCaseInitialPos;
        imageClosedCase.transform.localScale = Vector3.one;
        animatorOpenedCase.gameObject.SetActive(false);
        animatorOpenedCase.GetComponent<Image>().color = Color.white;

        // The OnKill callback pops this same key, whether the sequence completes or is killed
        // early.
        FpsManager.Instance.PushHighFps(GetType().Name + "_Animate");

        // The case rises 120 units over 0.25 s, then drops to 80 above the animator over 0.2 s,
        // ending at 0.45 s. Scaling to 2x and the sideways move span 0 to 0.45 s, the backgrounds
        // fade in over the first 0.25 s, and the fall sound plays at 0.4 s.
        DOTween.Sequence() //package state screen, open boxed pack animation
            .Append(
                imageClosedCase.transform.DOLocalMoveY(imageCaseInitialPos.y + 120.0f, FadeDuration).SetEase(Ease.OutQuad)
            )
            .Append(
                imageClosedCase.transform.DOLocalMoveY(animatorOpenedCase.transform.localPosition.y + 80.0f, 0.2f).SetEase(Ease.InQuad))
                .InsertCallback(0.4f, PlaySoundChestFall
            )
            .Insert(
                0.0f,
                imageClosedCase.transform.DOScale(2f, 0.45f)
            )
            .Insert(
                0.0f,
            imageClosedCase.transform.DOLocalMoveX(animatorOpenedCase.transform.localPosition.x, 0.45f))
            .Insert(0.0f, background.DOFade(1.0f, FadeDuration))
            .Insert(0.0f, backgroundGradient.DOFade(1.0f, FadeDuration))
            .OnComplete(OnSequenceCompleted)
            .OnKill(delegate { FpsManager.Instance.PopFps(GetType().Name + "_Animate"); });
    }

    private void PlaySoundChestFall()
    {
        SoundManager.Instance.TryPlayOn<SoundsMap>(delegate(SoundsMap m) { m.PlayChestFall(); });
    }

    private void OnSequenceCompleted()
    {
        imageClosedCase.gameObject.SetActive(false);
        animatorOpenedCase.gameObject.SetActive(true);
        // Plays the animator state named after the box type from its start on layer 0.
        animatorOpenedCase.Play("CaseOpen_" + boxType, 0, 0.0f);
    }

    private void OnOpenCaseAnimationFinished()
    {
        // Raised by the AnimationEventHandler on the opened-case animator; user data is saved
        // before any reward is granted.
        AchievementService.Instance.Post(Achievement.OpenMilitaryPack, 1);
        SaveGameService.Instance.SaveUserData(nameof(AssistantPackOpenMenu) + ".CoPlayAnimations", SaveGameService.SaveMode.LocalAndServer, false);
        PlayExplosion();
        StartCoroutine(CoAnimateChestPlace());
        StartCoroutine(CoFadeCase());
    }

    private void PlayExplosion()
    {
        FlyingMoneyExplosion explosion = Instantiate(prefabExplosion);
        explosion.gameObject.SetActive(true);
        explosion.transform.SetParent(transform, false);
        explosion.transform.localPosition = new Vector3(0.0f, -110.0f, 0.0f);
    }

    private DropManager.RandomSeed GetBoxSeed()
    {
        // Only Shop_Box1 and LegBox map to a seed; any other box type throws.
        switch (boxType)
        {
            case Shop.Box.Shop_Box1: return DropManager.RandomSeed.PackRewards;
            case Shop.Box.LegBox: return DropManager.RandomSeed.LegBoxRewards;

            default: throw new Exception();
        }
    }

    IEnumerator CoAnimateChestPlace()
    {
        yield return new WaitForSeconds(0.1f);

        // The pack count is decremented before rewards are rolled. The chest count sets both how
        // many configs are generated and the spawn positions, and one seed serves generation,
        // resolution and spawning.
        if (Shop.Instance.GetUnopenedAssistantPacksCount(boxType) > 0)
        {
            Shop.Instance.AddUnopenedPack(boxType, -1);
            chestPlace.gameObject.SetActive(true);
            DropManager.RandomSeed randomSeed = GetBoxSeed();
            PossibleRewards rewards = Shop.Instance.GetBoxRewards(boxType);
            int chestCount = Shop.Instance.GetChestCountInBoxPack(boxType);
            List<PossibleRewards.ConfigData> configs = rewards.GenerateList(chestCount, randomSeed);
            List<QuestReward> questRewards = rewards.Resolve(configs, randomSeed);
            chestPlace.Prepare();
            chestPlace.AnimateChestsMove = true;
            chestPlace.GiveRewardAndSpawnChests(questRewards, ChestPlace.GetChestPositions(chestCount), randomSeed);
        }
    }

    IEnumerator CoFadeCase()
    {
        yield return new WaitForSeconds(0.3f);
        // Starts 0.3 s after the event and dims the opened case to 40% opacity over 0.3 s.
        animatorOpenedCase.GetComponent<Image>().DOFade(0.4f, 0.3f);
    }

    private void OnAllChestsOpened()
    {
        allChestsOpened = true;
    }

    private void OnFullscreenCloseButtonClicked()
    {
        // Taps before every chest is opened are ignored.
        if (!allChestsOpened)
        {
            return;
        }

        DoCloseMenu();
    }

    private void DoCloseMenu()
    {
        if (isClosingMenu)
        {
            return;
        }

        isClosingMenu = true;
        MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
        chestPlace.SendAllRewards(false);

        // The delay grows with the chest count, so 5 chests wait 0.75 s before the 0.25 s fade,
        // which then raises RaiseMenuClosed.
        GetComponent<CanvasGroup>().DOFade(0.0f, FadeDuration).SetDelay(0.15f * Shop.Instance.GetChestCountInBoxPack(boxType)).OnComplete(RaiseMenuClosed);
    }
}
