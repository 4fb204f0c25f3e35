/*
 * Main PVP window that switches between a room view, a deck editor and a reward view, and sends
 * its requests through PVPManager. Each request locks the window and shows a waiting indicator,
 * and the callback unlocks it. The status callback refreshes the deck and the room, then picks a
 * follow-up screen from the returned status code. StateChanged reports each switch between
 * leaderboard and deck editing: instant on Init and animated otherwise. A single cancellation
 * token is passed to every request.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class PVPMenu : WindowMenu, IViewMediator
{
    public enum MenuMode
    {
        Leaderboard,
        EditTeam
    }

    /// <summary>The menu switched between the room (leaderboard) and the deck editor; the bool: instantly.</summary>
    public event Action<MenuMode, bool> StateChanged = delegate { };

    [SerializeField]
    private RoomView roomView;
    [SerializeField]
    private EditDeckView editDeckView;
    [SerializeField]
    private RewardView rewardView;
    [SerializeField]
    private WaitingIndicator waitingIndicator;

    private Sequence sequence;
    /// <summary>
    /// This single token goes to every request made here, so setting Cancel in OnDestroy flags all
    /// of them at once.
    /// </summary>
    private PVPManager.CancellationToken token = new PVPManager.CancellationToken(); 

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        token.Cancel = true;
        token = null;

        // Stops any delayed reward sequence that is still pending.
        TweenUtils.KillAndNull(ref sequence);
    }

    public void Init()
    {
        Debug.Log("PVPMenu Init");
        rewardView.Hide();
        editDeckView.Hide();
        roomView.Show();
        StateChanged(MenuMode.Leaderboard, true);
        // This call is not forced and enables the one-second wait before a status-3 reward.
        GetStatus(false, true, null);
    }

    private void InternalLock()
    {
        Lock();
        waitingIndicator.Show();
    }

    private void InternalUnlock()
    {
        Unlock();
        waitingIndicator.Hide();
    }

    void IViewMediator.BeginFightUser(string userId, string nick)
    {
        Debug.Log("PVPMenu BeginFightUser");
        InternalLock();
        PVPManager.Instance.BeginFightUser(userId, nick, token, delegate (Room room)
        {
            InternalUnlock();
            if (room != null)
            {
                roomView.ApplyRoom(room);
            }
        });
    }

    void IViewMediator.BeginFightRoom()
    {
        Debug.Log("PVPMenu BeginFightRoom");
        InternalLock();
        PVPManager.Instance.BeginFightRoom(token, delegate
        {
            InternalUnlock();
        });
    }

    void IViewMediator.EditDeck()
    {
        Debug.Log("PVPMenu EditDeck");
        roomView.Hide(0.3f);
        editDeckView.Show(0.3f);
        StateChanged(MenuMode.EditTeam, false);
    }

    void IViewMediator.RewardClaimed()
    {
        Debug.Log("PVPMenu RewardClaimed");
        rewardView.Hide(0.3f);
        roomView.Show(0.3f);
    }

    void IViewMediator.SaveDeck()
    {
        Debug.Log("PVPMenu SaveDeck");
        // Status is refreshed with force first, and the editor closes only after the response
        // arrives.
        GetStatus(true, false, delegate
        {
            CloseEditDeckView();
        });
    }

    void IViewMediator.CancelSaveDeck()
    {
        Debug.Log("PVPMenu CancelSaveDeck");
        CloseEditDeckView();
    }

    private void CloseEditDeckView()
    {
        editDeckView.Hide(0.3f);
        roomView.Show(0.3f);
        StateChanged(MenuMode.Leaderboard, false);
    }

    void IViewMediator.GetStatus()
    {
        Debug.Log("PVPMenu GetStatus");
        InternalLock();
        // The window locks at once, then waits a random 1 to 3 seconds before sending a forced
        // status request.
        this.CallAfter(UnityEngine.Random.Range(1f, 3f), delegate
        {
            GetStatus(true, false, null);
        });
    }

    private void GetStatus(bool force, bool waitAfterResponse, System.Action onComplete)
    {
        // While the window is inactive in the hierarchy, no request is sent and onComplete is not
        // called, so SaveDeck leaves the deck editor open.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // The room is cleared before the request so that old entries don't show while the window
        // waits.
        roomView.ClearRoom();

        InternalLock();
        PVPManager.Instance.GetStatus(force, token, delegate (Room room, System.Collections.Generic.List<PVPUnit> deck, int statusCode, StatusData statusData)
        {
            InternalUnlock();
            editDeckView.UpdateDeck(deck);
            roomView.UpdateFakeCells(deck);
            roomView.ApplyRoom(room);

            // Code 0 opens the deck editor. Codes 1 and 3 show the reward for the league below the
            // current one; code 3 first waits one second if asked to. Code 4 uses the current
            // league. Any other code leaves the views as they are.
            switch (statusCode)
            {
                case 0:
                    roomView.Hide(0.3f);
                    editDeckView.Show(0.3f);
                    break;

                case 1:
                    ShowReward(room.League - 1, room.League, room.MaxLeague);
                    break;

                case 2:
                    {
                        // The league is clamped to MaxLeague: league 6 with MaxLeague 5 requests
                        // the league 5 reward.
                        int leagueToGetReward = room.League;
                        if (leagueToGetReward > room.MaxLeague)
                        {
                            leagueToGetReward = room.MaxLeague;
                        }
                        MenuManager.Instance.Present<PVPLeagueEndedMenu>(delegate (PVPLeagueEndedMenu m)
                        {
                            m.Init(PVPRewards.Instance.GetReward(PVPRewards.RewardType.SimpleReward, leagueToGetReward), statusData);
                        });
                        break;
                    }

                case 3:
                    // Any earlier pending sequence is killed, so only one delayed reward can be
                    // queued.
                    TweenUtils.KillAndNull(ref sequence);
                    sequence = DOTween.Sequence()
                        .AppendInterval(waitAfterResponse ? 1f : 0f)
                        .AppendCallback(delegate
                        {
                            ShowReward(room.League - 1, room.League, room.MaxLeague);
                        })
                        .OnKill(delegate
                        {
                            // Clears the field once the sequence completes or is killed.
                            sequence = null;
                        });
                    break;

                case 4:
                    ShowReward(room.League, room.League, room.MaxLeague);
                    break;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// The reward shown is the CoolReward for previousLeague; the view also receives both leagues
    /// and the maximum league.
    /// </summary>
    private void ShowReward(int previousLeague, int currentLeague, int maxLeague)
    {
        rewardView.SetData(PVPRewards.Instance.GetReward(PVPRewards.RewardType.CoolReward, previousLeague), previousLeague, currentLeague, maxLeague);
        roomView.Hide(0.3f);
        rewardView.Show(0.3f);
    }
}
