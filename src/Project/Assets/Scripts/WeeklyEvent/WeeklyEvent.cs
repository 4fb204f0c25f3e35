/*
 * Plain data shapes for the weekly events: the schedule, player and leaderboard results, a saved
 * score per event, and the command envelope with its auth fields. WeeklyEventManager derives from
 * this class and uses these nested types by their short names. The only behaviour is
 * EventScore.ApplyScore.
 */
using System;
using Newtonsoft.Json.Linq;

// The weekly events as the events server tells them: the events, the player's and the top's results, and the commands.
public class WeeklyEvent
{
    public enum EventTypes
    {
        /// <summary>
        /// Stands for "no event" when neither an active nor a next event is known.
        /// </summary>
        None,
        CornFarm,
        WallMart,
        Rage,
        Xmas
    }

    public delegate void RewardSuccessDelegate(bool success, int position, int? score, int? users, Neighbour[] neighbours);

    /// <summary>
    /// The manager treats an event as active while Start &lt;= now &lt; End, comparing against an
    /// integer Unix timestamp.
    /// </summary>
    public class EventInfo
    {
        public int ID { get; set; }
        public EventTypes EventType { get; set; }
        public int Start { get; set; }
        public int Inactive { get; set; }
        public int End { get; set; }
    }

    public class PlayerResults
    {
        public int Attempt { get; set; }
        /// <summary>
        /// Nullable; the manager syncs its local score only when Total has a value.
        /// </summary>
        public int? Best { get; set; }
        public int? Total { get; set; }
    }

    public class TopListPlayer
    {
        public string Id { get; set; }
        public string Nick { get; set; }
        public int Best { get; set; }
        public int Score { get; set; }
        public int[] Deck { get; set; }
    }

    public class Neighbour
    {
        public string Nick { get; set; }
        public int Score { get; set; }
    }

    public class EventServerState
    {
        public EventInfo Current { get; set; }
        public EventInfo Next { get; set; }
        public PlayerResults Me { get; set; }
        public TopListPlayer[] Top { get; set; }
        public TopListPlayer[] Friends { get; set; }
        public int Position { get; set; }
        public int Users { get; set; }
        public int Kills { get; set; }
    }

    /// <summary>
    /// The local per-event score the manager saves. EventID ties it to one event, and a score for
    /// any other event counts as stale.
    /// </summary>
    public class EventScore
    {
        public int EventID { get; set; }
        public EventTypes EventType { get; set; }
        public int Score { get; set; }
        public int Attempts { get; set; }
        public int Best { get; set; }

        /// <summary>
        /// Adds to the running score rather than replacing it, so a battle's kills stack on earlier
        /// results.
        /// </summary>
        public void ApplyScore(int score)
        {
            Score += score;
        }
    }

    public class Auth
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string Sig { get; set; }
        public string Slt { get; set; }
        public UInt64? Ts { get; set; }
        public string Bid { get; set; }
        public string GoogleIdToken { get; set; }
        public string Token { get; set; }
    }

    public class CommandTemplate
    {
        public string Cmd { get; set; }
        public Auth Auth { get; set; }
        public JObject Data { get; set; }
        public int? FakeError { get; set; }
        public string FakeErrorMessage { get; set; }
    }
}
