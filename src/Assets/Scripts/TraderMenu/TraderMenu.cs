/*
 * Trader window that creates its TraderContent on Awake and forwards show, show-completed and hide
 * to it. Init hands this menu and the reward fade image down to the content. Hiding forwards to
 * the content first and then synchronizes if the content asks for it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TraderMenu : WindowMenu
{
    [SerializeField] private TextV2 caption;
    [SerializeField] private PrefabInstance instanceTraderContent;
    [SerializeField] private RawImage craftRewardFade;

    public TraderContent TraderContent { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        // The full-screen close button closes the menu.
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        caption.text = LocalizationManager.Instance.Get("menu.trader.caption");

        TraderContent = instanceTraderContent.GetInstance<TraderContent>();
        TraderContent.gameObject.SetActive(true);
    }

    public void Init(bool showSellMenu = false)
    {
        TraderContent.Init(this, craftRewardFade, showSellMenu);
    }

    public override void Show()
    {
        base.Show();
        TraderContent.OnShow();
    }

    public override void Hide()
    {
        // The content's hide runs before the base hide, and NeedSyncOnHide is read only after
        // both.
        TraderContent.OnHide();
        base.Hide();
        if (TraderContent.NeedSyncOnHide)
        {
            SyncManager.Instance.Synchronize(false);
        }
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        TraderContent.OnShowCompleted();
    }


    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // A restored menu is always initialized with showSellMenu left false, and no state beyond
        // this one is saved.
        initializer = m =>
        {
            ((TraderMenu)m).Init();
        };
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
