/*
 * Confirms quitting: Yes quits the game, while No, the close button and the fullscreen close area
 * only close the menu.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QuitConfirmMenu : YesNoMenu
{
    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
    }

    protected override void OnClickClose()
    {
        RaiseMenuClosed();
    }

    protected override void OnClickNo()
    {
        RaiseMenuClosed();
    }

    protected override void OnClickYes()
    {
        Game.Quit();
    }

    protected override void SetTexts()
    {
        Description.text = LocalizationManager.Instance.Get("quit.confirm.menu.description");
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Leaves nothing to restore: no initializer, no action after present, and state saving is
        // not stopped.
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }
}
