#region

using System;
using UnityEngine;

#endregion

public interface IPVPServerSide
{
    void GetLeagueData(Action<PVPPlayer[], int, int> callback);

    void GetReward(Action<QuestReward> callback);

    void SaveDeck(System.Collections.Generic.List<CreatureTemplate.CreatureType> units,
        System.Collections.Generic.List<UnitUpgradeManager.BonusBattle> bonuses, System.Collections.Generic.List<int> positions,
        Action<PVPPlayer[], int, int> callback);

    void StartSingleFightBattle(string rivalGcid,
        PVPServerStub.Action<bool, System.Collections.Generic.List<CreatureTemplate.CreatureType>, System.Collections.Generic.List<UnitUpgradeManager.BonusBattle>,
            System.Collections.Generic.List<int>, System.Collections.Generic.List<int>> callback);

    void PostSingleFightBattle(string rivalGcid, bool win);

    void StartMultiFightBattle(Action<bool, System.Collections.Generic.Dictionary<string, PVPPlayerTeamView>> callback);

    void PostMultiFightBattle(System.Collections.Generic.Dictionary<string, bool> wins);
}
