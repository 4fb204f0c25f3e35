/*
 * Decides when a cross-promotion entry should appear on the quests panel and handles its actions.
 * The class listens to star-total and stamina changes. It raises NeedCheckForCreateButton when the
 * player first reaches the star threshold or runs out of stamina, and listeners then ask
 * IsNeedOnPanel. ShowLater postpones the entry by the configured cooldown. MenuShowed logs
 * analytics, raises HideFromPanel and resets the base state. Every switch handles only DownloadDA,
 * so any other type, including None, throws. Dispose removes the handlers added in the
 * constructor.
 */
using System;
using UnityEngine;

public class CrossPromoQuest : SpecialQuest, IDisposable
{
    public enum PromoType { None, DownloadDA }

    /// <summary>
    /// Empty default delegates let the events be raised without a null check when nobody is
    /// subscribed.
    /// </summary>
    public event Action NeedCheckForCreateButton = delegate {};
    public event Action HideFromPanel = delegate {};

    PromoType promoType;
    DateTime cooldownEnd;

    public CrossPromoQuest(PromoType promoType)
    {
        this.promoType = promoType;

        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
    }

    string GetPrefix()
    {
        // The enum name is part of the prefix, e.g. "Quest.CrossPromoQuest.DownloadDA.", so each
        // promo type keeps separate save keys.
        return $"Quest.CrossPromoQuest.{promoType}.";
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        string prefix = GetPrefix();

        OnSave(prefix, saverLocal, saverServer);
        saverServer.SaveItem(prefix + "cooldownEnd", cooldownEnd);
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        string prefix = GetPrefix();

        OnLoad(prefix, loaderLocal, loaderServer);
        // The MinValue default means a player with no saved value is never on cooldown.
        cooldownEnd = loaderServer.LoadItem(prefix + "cooldownEnd", DateTime.MinValue);
    }

    TimeSpan GetCooldownTime()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                return WebConfigParams.Instance.CrossPromoDA_Cooldown;
        }

        throw new Exception("CrossPromoQuest.GetCooldownTime() unexpected PromoType: " + promoType);
    }

    int GetStarsNeeded()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                return WebConfigParams.Instance.CrossPromoDA_Stars;
        }

        throw new Exception("CrossPromoQuest.GetStarsNeeded() unexpected PromoType: " + promoType);
    }

    public void ShowLater()
    {
        // The end time uses NTPBasedDate, the same clock IsNeedOnPanel compares against.
        cooldownEnd = ConfigAndDateLoader.Instance.NTPBasedDate + GetCooldownTime();
    }

    public void MenuShowed()
    {
        Analytics.Instance.LogEventCrossPromoShowed(promoType);
        HideFromPanel();
        ResetQuest();
    }

    public void OpenLink()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                // If the other app can be opened directly, the link goes there; otherwise the call
                // is logged and the download URL from platform constants is opened.
                if (DeeplinksManager.Instance.CanOpenDeadahead)
                    DeeplinksManager.Instance.OpenDeadahead();
                else
                {
                    Analytics.Instance.LogEventOpenCrossPromoLink(promoType);

                    string url = PlatformConstants.DownloadDA;
                    Application.OpenURL(url);
                }
                return;
        }

        throw new Exception("CrossPromoQuest.OpenLink() unexpected PromoType: " + promoType);
    }

    bool IsEnoughStars(int stars)
    {
        return stars >= GetStarsNeeded();
    }

    void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
    {
        bool oldEnough = IsEnoughStars(oldTotalStars);
        bool newEnough = IsEnoughStars(newTotalStars);
        // Only an upward crossing fires. With a threshold of 10, going from 8 to 12 fires, while
        // 12 to 15 or 12 to 8 does not.
        if (!oldEnough && newEnough) NeedCheckForCreateButton();
    }

    void OnStaminaChanged(int _, int staminaNow)
    {
        // With no map controller present, stamina changes are ignored.
        if (MapController.Instance == null) return;

        // A drop to zero stamina triggers the check unless a battle is being prepared to load.
        if (staminaNow == 0 && !MapController.Instance.PreparingForBattleLoad)
            NeedCheckForCreateButton();
    }

    public bool IsNeedOnPanel()
    {
        if (promoType == PromoType.DownloadDA)
            if (!PlatformConstants.HaveValue(PlatformConstants.Keys.DownloadDA)) // hide if button is disabled in cfg
                return false;
        // The config check comes first, so a disabled link hides even an entry that already
        // appeared. An entry that already appeared then stays visible regardless of cooldown,
        // stars or stamina until ResetQuest clears the flag.
        if (DidAppearOnQuestsPanel) return true;

        var dateNow = ConfigAndDateLoader.Instance.NTPBasedDate;
        if (dateNow < cooldownEnd) return false;

        int stars = MissionsStorage.Instance.GetTotalEarnedStars();
        if (!IsEnoughStars(stars)) return false;

        switch(promoType)
        {
            case PromoType.DownloadDA:
                // DownloadDA is offered only when stamina is empty.
                if (StaminaManager.Instance.Stamina > 0) return false;
                break;
        }

        return true;
    }

    public string GetButtonText()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                return GetTextDA("Button");
        }

        throw new Exception("Undefined promoType for GetButtonText: " + promoType);
    }

    public string GetDescription()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                return GetTextDA("Descr");
        }

        throw new Exception("Undefined promoType for GetDescription: " + promoType);
    }

    public string GetTitle()
    {
        switch(promoType)
        {
            case PromoType.DownloadDA:
                return GetTextDA("Title");
        }

        throw new Exception("Undefined promoType for GetTitle: " + promoType);
    }

    string GetTextDA(string type)
    {
        // The key depends on whether the app can be opened directly, e.g.
        // "gui.menu.crosspromo.DA.Title.Open" versus "...Title.Download".
        string key = DeeplinksManager.Instance.CanOpenDeadahead ? ".Open" : ".Download";
        return LocalizationManager.Instance.Get("gui.menu.crosspromo.DA." + type + key);
    }

    public void Dispose()
    {
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
    }
}
