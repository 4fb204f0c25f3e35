/// <summary>
/// Contract for UI-triggered actions: reward claim, status request, deck edit, save and cancel, and
/// starting a room fight or a fight against a user.
/// </summary>
public interface IViewMediator
{
    void RewardClaimed();

    void GetStatus();

    void CancelSaveDeck();

    void SaveDeck();

    void EditDeck();

    void BeginFightRoom();

    void BeginFightUser(string userId, string nick);
}
