/*
 * Shows a confirmation menu that resets a unit's upgrades for a coin price from the web config.
 * Init must give the creature before the reset button is pressed, because ResetUnit reads its
 * UnitId. A paid reset raises ResetButtonPressed and closes the menu; too few coins opens the coin
 * shop instead. Show and Hide fade the panel and a backdrop, and SaveState keeps the creature so a
 * restored menu is rebuilt the same way.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class UnitResetMenu :
    CommonMenu
{
    [SerializeField]
    CanvasGroup
        canvasGroup;


    [SerializeField]
    RawImage
        fadeImage;


    [SerializeField]
    Button
        buttonCancel;


    [SerializeField]
    CostNameplate
        buttonUpgradeCost;


    [SerializeField]
    Button
        buttonReset;


    [SerializeField]
    TextV2
        textBigWarning;


    [SerializeField]
    TextV2
        textQuestion;


    [SerializeField]
    TextV2
        textWarning;


    [SerializeField]
    TextV2
        textButtonCancel;


    CreatureTemplate
        creature;


    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action
        ResetButtonPressed = () => { };


    protected override void Awake()
    {
        base.Awake();

        LoadLocalization();
        // The price is read once here. ResetUnit re-reads it for the check and the charge.
        buttonUpgradeCost.SetCost(InGameCurrencies.Coins, WebConfigParams.Instance.UnitResetPrice);
        buttonCancel.onClick.AddListener(RaiseMenuClosed);
        buttonReset.onClick.AddListener(ResetUnit);
    }


    public void Init(CreatureTemplate creature)
    {
        this.creature = creature;
    }


    void ResetUnit()
    {
        // Equal coins are enough: a price of 100 with 100 coins passes.
        if (WebConfigParams.Instance.UnitResetPrice <= MoneyManager.Instance.Coins)
        {
            UnitUpgradeManager.Instance.ResetStats(creature.UnitId);
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, WebConfigParams.Instance.UnitResetPrice);
            ResetButtonPressed();

            RaiseMenuClosed();
        }
        else
        {
            MenuManager.Instance.Present<CurrenciesMenu>(m => m.Init(InGameCurrencies.Coins),
                MenuManager.PresentMenuOptions.None);
        }
    }


    public override void Hide()
    {
        base.Hide();

        // High FPS lasts for the fade. The pop is in OnKill, which DOTween also runs when the
        // tween completes, so each push is matched.
        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide");

        canvasGroup.alpha = 1;
        // The object is turned off and HideFinished is raised only once the fade reaches zero.
        canvasGroup.DOFade(0, ShowTime)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            })
            .OnKill(() => FpsManager.Instance.PopFps(GetType().Name + "_Hide"));

        HideFade();
    }


    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0, 0.1f);
        }
    }


    public override void Show()
    {
        base.Show();

        ShowFade();

        // Hide leaves alpha at 0, so Show puts it back to 1.
        canvasGroup.alpha = 1;
    }


    public override void ShowFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }


    void LoadLocalization()
    {
        textBigWarning.text = LocalizationManager.Instance.Get("gui.menu.resetStats.BigWarning");
        textQuestion.text = LocalizationManager.Instance.Get("gui.menu.resetStats.Question");
        textWarning.text = LocalizationManager.Instance.Get("gui.menu.resetStats.Warning");
        textButtonCancel.text = LocalizationManager.Instance.Get("gui.menu.resetStats.ButtonCancel");
    }


    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Copied to a local so the initializer rebuilds with the creature held at save time.
        var c = creature;
        initializer = m => ((UnitResetMenu)m).Init(c);
        actionAfterPresent = null;
        stopSavingState = false;
    }
}
