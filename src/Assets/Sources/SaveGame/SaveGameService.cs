/*
 * Singleton that ties every ISaveable to two JSON files, one for the local part and one for the
 * server part. The loaders are made and read from disk on first access to LocalLoader or
 * ServerLoader, and Load reads them again on later calls. Load runs every CleanupBeforeOnLoad
 * before any OnLoad, raises the events, then asks SyncManager to sync. SaveUserData refuses to run
 * before the first Load. It builds fresh JsonSavers on each call, gathers OnSave from all
 * saveables, and writes only the files the mode names.
 */
using System;
using System.IO;
using UnityEngine;

namespace SaveGame
{
    // Saves and loads every ISaveable: the device's own part (local) and the part that the sync server keeps (server),
    // each in a file under Application.persistentDataPath/savegame.
    public class SaveGameService
    {
        /// <summary>
        /// The values combine as bits: LocalAndServer is 3, so it tests true for both Local and
        /// Server.
        /// </summary>
        [Flags]
        public enum SaveMode
        {
            Local = 1,
            Server = 2,
            LocalAndServer = Local | Server
        }

        /// <summary>
        /// Given to every loader and saver; the savers write it as the file's "version".
        /// </summary>
        public const int Version = 28000;

        private static readonly SaveGameService instance = new SaveGameService();

        public static SaveGameService Instance
        {
            get { return instance; }
        }

        // Raised on the first load.
        public event Action Loaded = () => { };

        // Raised on each load.
        public event Action LoadedMultiple = () => { };

        /// <summary>
        /// Null until LocalLoader or ServerLoader is first read; Load relies on that getter to
        /// create them.
        /// </summary>
        private JsonLoader localLoader;
        private JsonLoader serverLoader;

        private SaveGameService()
        {
        }

        public bool IsLoaded { get; private set; }

        public bool IsFirstLaunch { get; private set; }

        private static string LocalPath
        {
            get { return Path.Combine(Application.persistentDataPath, "savegame", "local.json"); }
        }

        private static string ServerPath
        {
            get { return Path.Combine(Application.persistentDataPath, "savegame", "server.json"); }
        }

        public ILoader LocalLoader
        {
            get
            {
                if (localLoader == null)
                {
                    localLoader = new JsonLoader(LocalPath, Version);
                    // IsFirstLaunch is set only here, once, from the first read of the local file.
                    IsFirstLaunch = !localLoader.LoadFromStorage();
                }

                return localLoader;
            }
        }

        public ILoader ServerLoader
        {
            get
            {
                if (serverLoader == null)
                {
                    serverLoader = new JsonLoader(ServerPath, Version);
                    // The result is ignored; only the local file decides IsFirstLaunch.
                    serverLoader.LoadFromStorage();
                }

                return serverLoader;
            }
        }

        private ISaveable[] Saveables
        {
            get
            {
                // A new array on each access; its order is the order of cleanup, loading and
                // saving.
                return new ISaveable[]
                {
                    MissionsStorage.Instance,
                    MoneyManager.Instance,
                    ItemStorage.Instance,
                    UnitsManager.Instance,
                    UnitUpgradeManager.Instance,
                    UnitsHeadPartsManager.Instance,
                    BattleItemUpgradeManager.Instance,
                    RankStorage.Instance,
                    StarsManager.Instance,
                    StaminaManager.Instance,
                    TimeManager.Instance,
                    DropManager.Instance,
                    Shop.Instance,
                    SellerManager.Instance,
                    ProductsManager.Instance,
                    OffersManager.Instance,
                    (ISaveable)DiscountsManager.Instance,
                    BuffManager.Instance,
                    CarPartsManager.Instance,
                    PaintManager.Instance,
                    BusManager.Instance,
                    TipsManager.Instance,
                    TutorialStorage.Instance,
                    TimeBoxes.Instance,
                    TilesStorage.Instance,
                    SetManager.Instance,
                    RouletteManager.Instance,
                    DailyQuestManager.Instance,
                    SpecialQuestManager.Instance,
                    WeeklyEventManager.Instance,
                    ZombiepediaManager.Instance,
                    UpgradesAvailableController.Instance,
                    BadgeBarShowingController.Instance,
                    PrivacyManager.Instance,
                    PVPServerPasswordHandler.Instance,
                    PVPServerStub.Instance,
                    PVPManager.Instance,
                    PVPScheduler.Instance,
                    WebConfigABTest.Instance,
                    Migration.Instance,
                    FacebookManager.FbRequests
                };
            }
        }

        // Loads every saveable from the files (defaults on the first launch).
        public void Load()
        {
            // IsLoaded becomes true only after the getters below have made both loaders, so here
            // they exist and their files are read again; on the first load, the getters read the
            // files.
            if (IsLoaded)
            {
                localLoader.LoadFromStorage();
                serverLoader.LoadFromStorage();
            }

            var loaderLocal = LocalLoader;
            var loaderServer = ServerLoader;
            var saveables = Saveables;

            // Every saveable is cleaned before any is loaded, so no OnLoad sees a saveable that
            // has not been cleaned yet.
            foreach (var saveable in saveables)
                saveable.CleanupBeforeOnLoad();

            foreach (var saveable in saveables)
                saveable.OnLoad(loaderLocal, loaderServer);

            // Captured before IsLoaded changes, since the branch below must know whether this is
            // the first load.
            bool isFirstLoad = !IsLoaded;
            IsLoaded = true;
            Debug.LogFormat("SaveGameService loaded version {0}, first launch: {1}", loaderServer.LoadedVersion, IsFirstLaunch);

            if (isFirstLoad)
            {
                // Subscribed only on the first load, so repeated loads don't add the handlers
                // again.
                Game.Instance.ApplicationPaused += OnApplicationPausedOrQuitting;
                Game.Instance.ApplicationQuitting += OnApplicationPausedOrQuitting;
                Loaded();
            }
            LoadedMultiple();

            SyncManager.Instance.SyncServerData();
        }

        // The app may be closed from the background without notice: the game is saved (and synced) when it leaves.
        private void OnApplicationPausedOrQuitting()
        {
            SyncManager.Instance.Synchronize();
        }

        // Saves every saveable; the parts that the mode names are written, and the server's part is sent to the sync
        // server when asked.
        public void SaveUserData(string reason, SaveMode mode, bool synchronize)
        {
            // Saving before Load would write defaults over the files, so the call is skipped and
            // logged.
            if (!IsLoaded)
            {
                Debug.LogWarning("SaveUserData before the save game is loaded, skipped: " + reason);
                return;
            }

            // Fresh savers start from empty trees, so a written file holds only what OnSave stored
            // in this call.
            var saverLocal = new JsonSaver(LocalPath, Version);
            var saverServer = new JsonSaver(ServerPath, Version);

            // Both parts are always collected, even when the mode writes only one of them.
            foreach (var saveable in Saveables)
                saveable.OnSave(saverLocal, saverServer);

            // With mode Server (2), 2 & Local (1) is 0, so the local file is left as it was.
            if ((mode & SaveMode.Local) != 0)
                saverLocal.SaveToStorage();

            if ((mode & SaveMode.Server) != 0)
                saverServer.SaveToStorage();

            Debug.LogFormat("SaveUserData {0} ({1})", reason, mode);

            if (synchronize)
                SyncManager.Instance.SyncServerData();
        }
    }
}
