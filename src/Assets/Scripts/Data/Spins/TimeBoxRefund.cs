/*
 * Gives spins back for a timed box that the save left opening or ready to claim. The refund is the
 * saved day number times a per-day amount from the web config. Any missing setting or save value
 * ends the check with no refund.
 */
using SaveGame;


public class TimeBoxRefund
{
    public enum BoxState
    {
        None,
        Locked,
        Opening,
        ReadyToClaim,
        Claimed,
    }


    public void CheckSave(ILoader loaderServer)
    {
        if (WebConfigParams.Instance.TimeBoxesRefundAmountPerDay <= 0)
        {
            return;
        }

        int activeDay;
        if (!loaderServer.LoadItem("TimeBoxes.activeDayID", out activeDay, 0))
        {
            return;
        }

        string activeDayStateStr;
        if (!loaderServer.LoadItem("TimeBoxes.activeDayState", out activeDayStateStr, (string)null))
        {
            return;
        }

        // A state of None, including the fallback passed to the parse, ends the check.
        BoxState activeDayState = EnumUtils.TryParse(activeDayStateStr, BoxState.None, true);
        if (activeDayState == BoxState.None)
        {
            return;
        }

        if (activeDayState == BoxState.ReadyToClaim || activeDayState == BoxState.Opening)
        {
            // Day 3 with 5 per day adds 15 spins. Locked and Claimed boxes add nothing.
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Spins, activeDay * WebConfigParams.Instance.TimeBoxesRefundAmountPerDay);
        }
    }
}
