using System;

// The weekly events' talk with the events server: the state, starting a battle, its result and the reward by top.
public interface IWeeklyEventCommunication
{
    event Action RequestStateSucess;
    event Action RequestStateFail;
    event WeeklyEvent.RewardSuccessDelegate RewardByTopSuccess;
    event Action RewardByTopFail;
    event Action StartSuccess;
    event Action StartFail;
    event Action SendResultsSuccess;
    event Action SendResultsFail;
    event Action StartWaitingIndicator;
    event Action StopWaitingIndicator;

    void CleanupBeforeOnLoad();

    void RequestState(bool isLightRequest, bool isUserActionRequest);

    void RequestRewardByTop();

    void RequestStart();

    void SendResults(int currentBattleScore);
}
