/*
 * Tracks a sequence of PVP battles against an ordered list of enemies, using CurrentBattleNumber
 * as the index into Enemies. NextBattle records a win and moves to the next enemy.
 * FinishLastBattle records the outcome of the final one. Won indices go into WonBattles, which
 * NewDefeatedUserIds maps to user IDs. PrevDefeatedUserIds comes from enemies flagged as already
 * defeated.
 */
using System.Collections.Generic;
using System.Linq;
using Core;

public class PVPBattleSettings
{
    public enum BattleMode { User, Room }

    public PVPBattleSettings(BattleMode currentMode, List<PVPUnit> currentPlayerDeck, List<PVPEnemy> enemies, int instaPromoteWins, int currentLeague)
    {
        CurrentMode = currentMode;
        CurrentPlayerDeck = currentPlayerDeck;
        Enemies = enemies;
        InstaPromoteWins = instaPromoteWins;
        CurrentLeague = currentLeague;
        CurrentBattleNumber = 0;
        WonBattles = new List<int>();
    }

    public BattleMode CurrentMode { get; private set; }
    public List<PVPUnit> CurrentPlayerDeck { get; private set; }
    /// <summary>
    /// With an empty Enemies list, indexing at 0 throws.
    /// </summary>
    public PVPEnemy CurrentEnemy { get { return Enemies[CurrentBattleNumber]; } }
    public int CurrentBattleNumber { get; private set; }
    public int InstaPromoteWins { get; private set; }
    public int CurrentLeague { get; private set; }

    public List<PVPEnemy> Enemies { get; private set; }
    public List<int> WonBattles { get; private set; }

    public List<string> PrevDefeatedUserIds
    {
        get { return Enemies.Where(e => e.AlreadyDefeated).Select(e => e.UserId).ToList(); }
    }

    public List<string> NewDefeatedUserIds
    {
        get { return WonBattles.Select(i => Enemies[i].UserId).ToList(); }
    }

    public void NextBattle(bool defeatedCurrentEnemy)
    {
        // With 3 enemies, NextBattle is allowed only at indices 0 and 1, and FinishLastBattle only
        // at index 2.
        if (CurrentBattleNumber >= Enemies.Count - 1)
            throw new System.Exception();
        if (defeatedCurrentEnemy)
            WonBattles.Add(CurrentBattleNumber);
        ++CurrentBattleNumber;
    }

    public void FinishLastBattle(bool defeatedCurrentEnemy)
    {
        if (CurrentBattleNumber != Enemies.Count - 1)
            throw new System.Exception();
        if (defeatedCurrentEnemy)
            WonBattles.Add(CurrentBattleNumber);
    }
}
