/*
 * Base UI slot that shows either an empty button or a button holding an item of type T, switched
 * through a SectionSelector: section 0 is empty, 1 holds an item, 2 hides both. Derived classes
 * call Init with their sprite holder and override the sprite getters. After that, SetItem picks
 * the empty or filled look, and clicks are re-raised as ClickedEmpty or ClickedItem unless Locked
 * is set. The Hold and Release methods fake a pressed look by swapping sprites by hand, and
 * needGlow carries the glow choice from SetEmpty to ReleaseEmptyButton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class UpgradeItemSlot<T> : MonoBehaviour where T : class
{
    #region Events

    /// <summary>
    /// Both events start with an empty handler, so raising them needs no null check.
    /// </summary>
    public event Action<UpgradeItemSlot<T>> ClickedEmpty = (a) => {};
    public event Action<UpgradeItemSlot<T>> ClickedItem = (a) => {};

    #endregion

    [SerializeField]
    private Image           itemSprite = null;
    [SerializeField]
    private Button          buttonEmpty = null;
    [SerializeField]
    private Button          buttonWithItem = null;
    [SerializeField]
    private SectionSelector sectionSelectorButtons = null;  //Selects the button between ButtonWithItem and ButtonEmpty by index.
    [SerializeField]
    private PointerEvents   buttonWithItemPointerEvents = null;
    
    [SerializeField]
    private Sprite spriteButtonGreen = null;
    [SerializeField]
    private Sprite spriteButtonGreenDown = null;

    [SerializeField]
    Image emptyButtonImage = null;

    [SerializeField]
    Image closeIcon = null;

    [SerializeField]
    private MaterialGroupReplacer replacer = null;

    /// <summary>
    /// Glow choice from the last SetupGlow call, reapplied to the empty button when it is released.
    /// </summary>
    bool needGlow = false;
    
    /// <summary>
    /// Sprites saved by HoldEmptyButton and HoldItemButton and put back by the matching Release
    /// call; before any Hold they are null.
    /// </summary>
    private Sprite buttonEmptyNormalSprite;
    private Sprite buttonWithItemNormalSprite;

    // Because derived classes contain so specific sprite name designations,
    // we have to set references in the prefabs for its derived slots.
    private SpriteHolder spriteHolderItems;

    private GreenButton itemButtonGreen;
    private GreenButton emptyButtonGreen;

    public T Item { get; private set; }

    protected bool InitSpriteStateForBtnWithItem { get; set; }
    protected Button ButtonWithItem => buttonWithItem;
    protected MaterialGroupReplacer Replacer => replacer;
    protected Image CloseIcon => closeIcon;
    protected bool Locked { get; set; }

    private void Awake()
    {
        // The empty button is optional, and SetEmpty returns early without it.
        if (buttonEmpty != null)
        {
            buttonEmpty.onClick.AddListener(OnButtonEmptyClicked);
        }
        
        buttonWithItem.onClick.AddListener(OnButtonWithItemClicked);
        
        itemButtonGreen = buttonWithItem as GreenButton;
        if (itemButtonGreen != null)
        {
	        // ManualControl is switched on only for the item button, not for the empty one.
	        itemButtonGreen.ManualControl = true;
        }

        emptyButtonGreen = buttonEmpty as GreenButton;
    }

    protected void Init(SpriteHolder spriteHolderItems)
    {
        // Must run before any SetItem with a non-null item, because SetWithItem reads its sprite
        // from this holder.
        this.spriteHolderItems = spriteHolderItems;
        SetItem(null, false);
    }
    
    public void SetItem(T item, bool isEmptyAndGreen)
    {
        Item = item;
        // isEmptyAndGreen only matters for a null item; a filled slot always turns glow off.
        if (item == null)
        {
            SetEmpty(isEmptyAndGreen);
        }
        else
        {
            SetWithItem();
        }
    }
    
    private void OnButtonEmptyClicked()
    {
        // A locked slot swallows clicks without raising either event.
        if (Locked) return;
        ClickedEmpty(this);
    }

    private void OnButtonWithItemClicked()
    {
        if (Locked) return;
        ClickedItem(this);
    }

    //The child of UpgradeItemSlot must define which sprite will be used for ButtonEmpty.
    protected virtual Sprite GetSpriteForEmptyItem()
    {
        return null;
    }

    protected virtual Sprite GetSpriteForHoldEmptyItem()
    {
        return null;
    }

    //The child of UpgradeItemSlot must define which name of the sprite will be used for ButtonWithItem.
    protected virtual string GetSpriteName()
    {
        return null;
    }

    public void AnimateItem(Vector3 destPos, bool setInvisible, Action completeCallback = null)
    {
        // The sprite is read before the slot changes its look, so the flying copy shows the item.
        // The slot switches at once rather than when the animation ends, and Item keeps its value.
        var itemSprites = new List<Sprite> {itemSprite.sprite};
        MenuManager.Instance.FlyingMoney.AnimateItems(itemSprite, destPos, itemSprites, completeCallback);
		
		if (setInvisible)
		{
			SetInvisible();
		}
		else
		{
			SetEmpty(false);
		}
    }

    private void SetEmpty(bool isGreen)
    {
        if (buttonEmpty == null)
        {
            return;
        }

        // Glow follows isGreen, so SetItem(null, true) makes both green buttons glow while section
        // 0 is shown.
        sectionSelectorButtons.ActiveSectionIndex = 0;

        SetupGlow(isGreen);

        // Initial sprite state
        buttonEmpty.image.sprite = spriteButtonGreen;
        var spriteState = buttonEmpty.spriteState;
        spriteState.pressedSprite = spriteButtonGreenDown;
        buttonEmpty.spriteState = spriteState;

        // Sprite state of image in the center
        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForEmptyItem();
            emptyButtonImage.SetNativeSize();
        }
    }

    private void SetWithItem()
    {
        string nameSprite = GetSpriteName();
        // Derived classes must return a name, or filling the slot throws with the item's runtime
        // type.
        if (string.IsNullOrEmpty(nameSprite))
        {
            throw new Exception("Can't get sprite in UpgradeItemSlot. Type: " + Item.GetType());
        }

        itemSprite.sprite = spriteHolderItems.GetSprite(nameSprite);
        itemSprite.SetNativeSize();
        sectionSelectorButtons.ActiveSectionIndex = 1;
        
        SetupGlow(false);

        // Derived classes set this flag to give the item button the same green normal and pressed
        // sprites as the empty one.
        if (InitSpriteStateForBtnWithItem)
        {
            buttonWithItem.image.sprite = spriteButtonGreen;
            var spriteState = buttonWithItem.spriteState;
            spriteState.pressedSprite = spriteButtonGreenDown;
            buttonWithItem.spriteState = spriteState;
        }
    }

    private void SetInvisible()
    {
        sectionSelectorButtons.ActiveSectionIndex = 2;
        SetupGlow(false);
    }

    private void SetupGlow(bool requireGlow)
    {
        if (emptyButtonGreen != null)
        {
            emptyButtonGreen.RequireGlow = requireGlow;
        }

        if (itemButtonGreen != null)
        {
            itemButtonGreen.RequireGlow = requireGlow;
        }

        needGlow = requireGlow;
    }

    public void HoldEmptyButton()
    {
        buttonEmptyNormalSprite = buttonEmpty.image.sprite;
        buttonEmpty.image.sprite = buttonEmpty.spriteState.pressedSprite;
        
        if (emptyButtonImage != null) {
        	emptyButtonImage.sprite = GetSpriteForHoldEmptyItem();
        	emptyButtonImage.SetNativeSize();
        }
        
        if (emptyButtonGreen != null)
        {
            // DenyContentUp stays set until ReleaseEmptyButton clears it, just before
            // MoveContentUp.
            emptyButtonGreen.DenyContentUp = true;
            emptyButtonGreen.MoveContentDown();
        }
    }

    public void HoldItemButton()
    {
        buttonWithItemNormalSprite = buttonWithItem.image.sprite;
        buttonWithItem.image.sprite = buttonWithItem.spriteState.pressedSprite;

        if (itemButtonGreen != null)
        {
            itemButtonGreen.MoveContentDown();
        }
    }

    public void ReleaseEmptyButton()
    {
        buttonEmpty.image.sprite = buttonEmptyNormalSprite;
        
        if (emptyButtonImage != null)
        {
        	emptyButtonImage.sprite = GetSpriteForEmptyItem();
        	emptyButtonImage.SetNativeSize();
        }

        if (emptyButtonGreen != null)
        {
            // Glow is restored from needGlow, the value chosen when the slot was last emptied or
            // filled.
            emptyButtonGreen.RequireGlow = needGlow;
            emptyButtonGreen.DenyContentUp = false;
            emptyButtonGreen.MoveContentUp();
        }
    }

    public void ReleaseItemButton()
    {
        // Unlike the empty button, the item button's release touches neither glow nor
        // DenyContentUp.
        buttonWithItem.image.sprite = buttonWithItemNormalSprite;
        if (itemButtonGreen != null)
        {
            itemButtonGreen.MoveContentUp();
        }
    }
}
