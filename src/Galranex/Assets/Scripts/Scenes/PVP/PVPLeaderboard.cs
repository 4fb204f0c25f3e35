/*
 * Holds one leaderboard entry: position, nick, score, defeated flag and Gcid, all set in the
 * constructor and read-only from outside because the setters are private.
 */
using UnityEngine;

public class PVPPlayer
{
    public PVPPlayer(int position, string nick, int score, bool wasDefeated, string gcid)
    {
        this.Position = position;
        this.Nick = nick;
        this.Score = score;
        this.WasDefeated = wasDefeated;
        this.Gcid = gcid;
    }

    public int Position { get; private set; }
    public string Nick { get; private set; }
    public int Score { get; private set; }
    public bool WasDefeated { get; private set; }
    public string Gcid { get; private set; }
}
