using System;
using SaveGame;
using UnityEngine;

// Keeps the save game's server part in step with the sync server. That server is not reachable here, so each sync
// takes the offline path: the server part stays in its file on the device, and the user keeps a device-made id.
public class SyncManager
{
    private const string UserIdKey = "SyncManager.UserId";

    private static readonly SyncManager instance = new SyncManager();

    public static SyncManager Instance
    {
        get { return instance; }
    }

    public event Action<bool> IsLoadingFbInboxPermittedChanged = b => { };

    private bool isLoadingFbInboxPermitted;

    private SyncManager()
    {
        IsAllowedToWriteLocalOnSync = true;

        UserId = PlayerPrefs.GetString(UserIdKey, string.Empty);
        if (string.IsNullOrEmpty(UserId))
        {
            UserId = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(UserIdKey, UserId);
            PlayerPrefs.Save();
        }
    }

    public string UserId { get; private set; }

    public bool IsAllowedToWriteLocalOnSync { get; set; }

    public int LoadedSaveGameVersion
    {
        get { return SaveGameService.Instance.ServerLoader.LoadedVersion; }
    }

    // The Facebook inbox may load once the save game has been synced.
    public bool IsLoadingFbInboxPermitted
    {
        get { return isLoadingFbInboxPermitted; }
        private set
        {
            if (isLoadingFbInboxPermitted == value)
                return;

            isLoadingFbInboxPermitted = value;
            IsLoadingFbInboxPermittedChanged(value);
        }
    }

    public void Synchronize(bool writeLocal = true)
    {
        var mode = writeLocal && IsAllowedToWriteLocalOnSync ? SaveGameService.SaveMode.LocalAndServer : SaveGameService.SaveMode.Server;
        SaveGameService.Instance.SaveUserData("SyncManager.Synchronize", mode, true);
    }

    public void SyncServerData()
    {
        Debug.Log("SyncManager, no sync server: the server part stays on the device, user " + UserId);
        IsLoadingFbInboxPermitted = true;
    }
}
