/*
 * A singleton holding the player's privacy consent state, saved only through the server saver. On
 * load, a missing value means NeedAccept. Accept raises Accepted only when the state actually
 * changes, while WithdrawConsent resets the state without any event.
 */
using System;
using Core;
using Core.Logger;
using Core.Messages;
using Core.Extensions;
using UnityEngine;

public class PrivacyManager : SaveGame.ISaveable
{
    private static PrivacyManager instance = new PrivacyManager();
    public static PrivacyManager Instance
    {
        get { return PrivacyManager.instance; }
    }

    /// <summary>
    /// Fired when consent is given.
    /// </summary>
    public event Action Accepted = delegate() { };

    /// <summary>
    /// Count is not a real state; it is the number of states, used for the modulo on load.
    /// </summary>
    public enum State { NeedAccept, AcceptedByUser, Count };
    public PrivacyManager.State PrivacyState { get; private set; }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("Privacy.IsAccepted", (int)PrivacyState);
    }

    public void CleanupBeforeOnLoad() { }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        PrivacyManager.State newState;
        int stateInt;
        if (loaderServer.LoadItem("Privacy.IsAccepted", out stateInt))
        {
            // Maps any stored value into the known range. Example: with Count 2, a stored 2
            // becomes NeedAccept and a stored 3 becomes AcceptedByUser.
            newState = (PrivacyManager.State)(stateInt % (int)PrivacyManager.State.Count); // модуло на случай если состояний будет больше
        }
        else
        {
            newState = PrivacyManager.State.NeedAccept;
        }

        PrivacyState = newState;
    }

    public void Accept()
    {
        // Calling Accept again after acceptance does not re-raise Accepted.
        if (PrivacyState != State.AcceptedByUser)
        {
            PrivacyState = State.AcceptedByUser;
            Accepted();
        }
    }

    public void WithdrawConsent()
    {
        PrivacyState = State.NeedAccept;
    }
}
