/*
 * Shows a single box in the time-boxes menu. Init sets the visuals that depend on the index:
 * sticker hue, open-box sprite and position, and a random bottom sticker. It then calls Refresh.
 * Refresh always runs the base refresh, but redraws the reward panel and box section only when the
 * box state differs from the last one drawn, which keeps the menu's once-a-second calls cheap.
 * Clicking claim plays a blink built from temporary sticker copies that fade out and are
 * destroyed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoxesMenuPanel : BaseTimeBoxesMenuPanel {
    [SerializeField] TextV2 textReward;
    [SerializeField] PrefabInstance rewardPanelInstance;
    [SerializeField] Image imageBoxOpen;
    [SerializeField] PositionChanger imgBoxOpenPositions;
    [SerializeField] SpriteHolder spriteHolderOpenBoxes;
    [SerializeField] Image imageStickerTop;
    [SerializeField] Image imageStickerBottom;
    [SerializeField] SpriteHolder spriteHolderStickerBottom;
    [SerializeField] SectionSelector boxSections;

    [SerializeField] Animator animatorBoxOpening;
    [SerializeField] List<RuntimeAnimatorController> boxOpeningAnimators;

    [SerializeField] Material materialBlink;

    /// <summary>
    /// Created on first access and cached in rewardPanel.
    /// </summary>
    RewardPanel RewardPanel => rewardPanel ?? (rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>());

    RewardPanel rewardPanel;
    int idLerpColor;

    /// <summary>
    /// Null means nothing has been drawn yet; Init resets it to force a full redraw.
    /// </summary>
    TimeBoxes.BoxState? lastRefreshState;
    
    protected override void Awake() {
        base.Awake();

        // Looked up once so Blink can set the colour by ID.
        idLerpColor = Shader.PropertyToID("_LerpColor");
        textReward.text = LocalizationManager.Instance.Get("quest.reward");
    }

    public override void Init(TimeBoxInfo boxInfo, int index) {
        base.Init(boxInfo, index);
        
        InitStickerHue();
        InitBoxImage();
        
        imageStickerBottom.sprite = spriteHolderStickerBottom.GetRandomSprite();

        lastRefreshState = null;
        Refresh();
    }

    void InitStickerHue() {
        // True for indices 0, 2, 4…, which get the hue shader on both stickers.
        var oddPanel = Index % 2 == 0;
        imageStickerTop.GetComponent<HueShader>().enabled = oddPanel;
        imageStickerBottom.GetComponent<HueShader>().enabled = oddPanel;
    }

    void InitBoxImage() {
        // Example: Index 1 loads "boxopen_1" and selects position slot 1.
        var key = $"boxopen_{Index}";
        imageBoxOpen.sprite = spriteHolderOpenBoxes.GetSprite(key);
        imageBoxOpen.SetNativeSize();
        imgBoxOpenPositions.PositionIndex = Index;
    }

    public override void Refresh() {
        base.Refresh();
        
        // Skips the redraw when the state is the same as last drawn.
        if (lastRefreshState == BoxInfo.State)
            return;

        RewardPanel.Reset();
        RewardPanel.Set(BoxInfo.Reward, false, false);

        // Section 0 is for ready-to-claim; Opening uses 1 for indices 0–1 and 2 for the rest;
        // other states keep the current section.
        if (BoxInfo.State == TimeBoxes.BoxState.ReadyToClaim) {
            boxSections.ActiveSectionIndex = 0;
        } else if (BoxInfo.State == TimeBoxes.BoxState.Opening) {
            boxSections.ActiveSectionIndex = Index < 2 ? 1 : 2;

            if (Index < 2) {
                // boxOpeningAnimators needs at least two entries, one for each of the first two
                // indices.
                animatorBoxOpening.runtimeAnimatorController = boxOpeningAnimators[Index];
            }
        }

        lastRefreshState = BoxInfo.State;
    }

    protected override void OnButtonClaimClicked() {
        Blink();
        base.OnButtonClaimClicked();
    }

    public override void AnimateFlyingReward(QuestReward reward, Image spinsFlyDestination) {
        base.AnimateFlyingReward(reward, spinsFlyDestination);
        // Uses the field directly; it is filled by the RewardPanel access in Refresh, so Init must
        // have run.
        rewardPanel.AnimateFlyingReward(reward);
    }

    void Blink() {
        var topCopy = Instantiate(imageStickerTop);
        topCopy.transform.SetParent(imageStickerTop.transform.parent, false);
        // Puts the copies above their originals so the blink draws over them.
        topCopy.transform.SetAsLastSibling();
        var bottomCopy = Instantiate(imageStickerBottom);
        bottomCopy.transform.SetParent(imageStickerBottom.transform.parent, false);
        bottomCopy.transform.SetAsLastSibling();

        topCopy.material = materialBlink;
        bottomCopy.material = materialBlink;
        // Sets the colour on the shared material asset, affecting every image using materialBlink.
        materialBlink.SetColor(idLerpColor, Color.white);
        // Both copies fade to transparent white together over 1.3 seconds, then are destroyed when
        // the sequence completes.
        var sequence = DOTween.Sequence()
            .Append(topCopy.DOColor(new Color32(255, 255, 255, 0), 1.3f))
            .Insert(0, bottomCopy.DOColor(new Color32(255, 255, 255, 0), 1.3f));
        sequence.OnComplete(() => {
            Destroy(topCopy.gameObject);
            Destroy(bottomCopy.gameObject);
        });
    }
}
