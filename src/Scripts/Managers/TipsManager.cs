/*
 * Supplies two kinds of hints: tips chosen per context by weight from config entries keyed
 * "tip_<id>", and link hints cycled round-robin from the one after the last shown. Both are off
 * when tips are disabled in local settings. Mission and battle events gate victory link hints, and
 * the last shown link hint is kept in server saves so the rotation resumes in a later session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using SaveGame;

public class TipsManager : CommonReader, ISaveable
{
    private static TipsManager inst = new TipsManager();

    private List<TipInfo> allTips;

    /// <summary>
    /// Subscribes to MissionsStorage and Events from the static initializer, so both singletons
    /// must already exist when TipsManager is first used.
    /// </summary>
    private TipsManager() : base("tip_")
    {
        allTips = new List<TipInfo>();
        MissionsStorage.Instance.MissionWon += OnMissionWon;
        Events.Instance.BattleStart += OnBattleStarted;
    }

    public static TipsManager Instance
    {
        get { return inst; }
    }

    private LinkHint.HintType LastDefeatLinkHint { get; set; }
    private bool VictoryLinkHintAvailable { get; set; }

    private bool IsLinkHintsAvailable
    {
        get { return Settings.Instance.LocalSave.IsTipsEnabled; }
    }

    public string GetTipId(string context)
    {
        if (!Settings.Instance.LocalSave.IsTipsEnabled)
            return null;

        var availableTips = allTips.Where(tip => tip.Context == context).ToArray();

        if (availableTips.Length == 0)
            return null;

        List<Pair<int, TipInfo>> tipPairs = new List<Pair<int, TipInfo>>();
        foreach (var availableTip in availableTips)
        {
            tipPairs.Add(new Pair<int, TipInfo>(availableTip.Weight, availableTip));
        }

        // Hands DropManager.GenerateDrop the candidate count with a per-index tip selector and
        // weight selector, then prefixes the chosen tip's Id with "tip.".
        string tipId = "tip." + DropManager.GenerateDrop(tipPairs.Count, i => tipPairs[i].Elem2, i => tipPairs[i].Elem1).Id;
        return tipId;
    }

    public override void ClearLoadedItems()
    {
        allTips.Clear();
    }

    /// <summary>
    /// The Id is the text after the first underscore, so "tip_12" gives 12; an entry missing level,
    /// probability or context is rejected, while a non-numeric value still throws from Convert.
    /// </summary>
    public override bool LoadItem(string unparsedKey, object value)
    {
        var values = (Dictionary<string, object>)value;
        var splitted = unparsedKey.Split('_');

        var tip = new TipInfo();
        tip.Id = Convert.ToInt32(splitted[1]);
        if (ParseJson2Tip(tip, values))
        {
            allTips.Add(tip);
            return true;
        }
        
        return false;
    }

    private bool ParseJson2Tip(TipInfo info, Dictionary<string, object> dict)
    {
        try
        {
            info.Level = Convert.ToInt32(dict["level"]);
            info.Weight = Convert.ToInt32(dict["probability"]);
            info.Context = dict["context"].ToString();
        }
        catch (KeyNotFoundException)
        {
            return false;
        }
        return true;
    }

    #region LinkHints

    public LinkHint.HintTypeData GetNextLinkHint(LinkHint.HintCategory category)
    {
        if (!IsLinkHintsAvailable)
            return null;

        var linkHintsData = LinkHint.HintTypesData;

        // No available data
        if (linkHintsData.Count == 0)
            return null;

        if (category == LinkHint.HintCategory.victory)
        {
            if (!VictoryLinkHintAvailable)
                return null;
        }

        // The scan starts one past the last shown hint; if that hint is not in the list a warning
        // is logged and the scan starts at index 1. With four entries and the last one at index 3,
        // it wraps to 0.
        int initIndex = linkHintsData.FindIndex(c => c.HintDataType == LastDefeatLinkHint);
        if (initIndex == -1)
        {
            Debug.LogWarning("Hint not found: " + LastDefeatLinkHint);
            initIndex = 0;
        }

        initIndex++;
        if (initIndex >= linkHintsData.Count)
            initIndex = 0;

        int index = initIndex;
        bool next = true;
        // Visits each entry exactly once with wrap-around and falls through to null when no entry
        // matches the category and is available to show.
        while (next)
        {
            if (linkHintsData[index].HintDataCategory == category && linkHintsData[index].IsAvailableToShow())
            {
                // Stored for both categories, so victory and defeat hints share one rotation
                // position.
                LastDefeatLinkHint = linkHintsData[index].HintDataType;

                return linkHintsData[index];
            }
            
            index++;
            if (index >= linkHintsData.Count)
                index = 0;
            if (index == initIndex)
                next = false;
        }

        return null;
    }

    #endregion

    #region ISaveable

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // The none value is never written, so a rotation that was never used leaves the key
        // absent.
        if (LastDefeatLinkHint != LinkHint.HintType.none)
            saverServer.SaveItem("TipsManager.LastDefeatLinkHint", LastDefeatLinkHint.ToString());
    }
    public void CleanupBeforeOnLoad()
    {
        LastDefeatLinkHint = LinkHint.HintType.none;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string lastDefeatLinkHint;
        if (loaderServer.LoadItem("TipsManager.LastDefeatLinkHint", out lastDefeatLinkHint, string.Empty))
        {
            // Passes none as the fallback for a stored name that does not parse.
            LinkHint.HintType lastDeafeat = EnumUtils.TryParse(lastDefeatLinkHint, LinkHint.HintType.none, true);
            LastDefeatLinkHint = lastDeafeat;
        }
    }

    #endregion
    
    private void OnBattleStarted(int missionId)
    {
        VictoryLinkHintAvailable = false;
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        bool wasRecord3Stars = oldStarsRecord == 3;
        bool isNew3Stars = stars == 3;

        // Victory hints unlock only when a three-star win follows an existing three-star record,
        // and the next battle start clears the flag again.
        VictoryLinkHintAvailable = wasRecord3Stars && isNew3Stars;
    }

    public class TipInfo
    {
        public int Id { get; set; }
        public int Level { get; set; }
        public int Weight { get; set; }
        public string Context { get; set; }
    }
}
