using System;
using UnityEngine;

// Asks the player to rate the game after a few won missions, until the player rates it or declines; "later" asks
// again after as many wins. The answer is kept on the device.
public class RateGame
{
    private enum State
    {
        NotAsked,
        Rated,
        Declined
    }

    private const int WinsBeforeAsking = 5;
    private const string StateKey = "RateGame.State";
    private const string WinsKey = "RateGame.Wins";

    private static readonly RateGame instance = new RateGame();

    public static RateGame Instance
    {
        get { return instance; }
    }

    public event Action NeedRateChanged = () => { };

    // Raised when the player has answered the request.
    public event Action Rated = () => { };

    // Counts the wins from the app's start.
    public void Init()
    {
        MissionsStorage.Instance.MissionWon += OnMissionWon;
    }

    private State CurrentState
    {
        get { return (State)PlayerPrefs.GetInt(StateKey, (int)State.NotAsked); }
        set { PlayerPrefs.SetInt(StateKey, (int)value); }
    }

    private int Wins
    {
        get { return PlayerPrefs.GetInt(WinsKey, 0); }
        set { PlayerPrefs.SetInt(WinsKey, value); }
    }

    public bool NeedRate
    {
        get { return CurrentState == State.NotAsked && Wins >= WinsBeforeAsking; }
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        bool needRate = NeedRate;
        Wins++;
        PlayerPrefs.Save();

        if (NeedRate != needRate)
            NeedRateChanged();
    }

    public void RateYes()
    {
        Application.OpenURL(PlatformConstants.WriteReviewAddress);
        Answer(State.Rated);
    }

    public void RateNo()
    {
        Answer(State.Declined);
        HelpShiftHandler.Instance.ShowConversationDialog("Feedback");
    }

    public void RateLater()
    {
        Wins = 0;
        Answer(State.NotAsked);
    }

    private void Answer(State state)
    {
        CurrentState = state;
        PlayerPrefs.Save();
        Rated();
        NeedRateChanged();
    }
}
