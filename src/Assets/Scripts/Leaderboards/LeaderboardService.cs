/*
 * Picks one leaderboard backend per platform on the first Init call, then forwards authentication,
 * logout and player identity queries to it through a single shared instance. Authentication
 * changes from the backend are rebroadcast through the service's own event and logged to
 * analytics. That logging waits until either the save game is loaded or config loading finishes.
 * Init must run before any member that reads the backend, since those members dereference it
 * directly. A one-second coroutine cooldown drops repeated calls to the guarded
 * authenticate-and-run entry point.
 */
using System;
using UnityEngine;

namespace Leaderboards
{
    class LeaderboardService
    {
        public static LeaderboardService Instance => instance;
        /// <summary>
        /// Created at type initialization and never replaced, so every caller shares the same
        /// backend and the same cooldown flag.
        /// </summary>
        static LeaderboardService instance = new LeaderboardService();

        /// <summary>
        /// Starts with an empty handler so raising it never needs a null check.
        /// </summary>
        public event Action AuthenticationChanged = () => { };

        ILeaderboard leaderboard;
        /// <summary>
        /// True for one second after each guarded call; calls arriving meanwhile are ignored
        /// entirely, not queued.
        /// </summary>
        bool gcLoginCooldownEnable;

        bool IOSAndNotEditor
        {
            get
            {
                return false;
            }
        }
        public ILeaderboard Leaderboard => leaderboard;

        public bool IsGameCenter => leaderboard is IGameCenter;
        public bool IsGooglePlayGames => leaderboard is GooglePlayGames;
        public bool IsAuthenticated => leaderboard.IsAuthenticated;
        public bool LoginIsBeingPresented => leaderboard.LoginIsBeingPresented;
        /// <summary>
        /// Returns empty rather than the backend's value for any backend that is neither
        /// IGameCenter nor GooglePlayGames.
        /// </summary>
        public string PlayerId => IsGameCenter || IsGooglePlayGames ? leaderboard.LocalPlayerId : string.Empty;
        public string PlayerAlias => IsGameCenter || IsGooglePlayGames ? leaderboard.LocalPlayerAlias : string.Empty;
        public string GameCenterPlayerAlias => IsGameCenter ? leaderboard.LocalPlayerAlias : string.Empty;

        public bool GameCenterHasLoginView
        {
            get
            {
                var result = false;
                if (IsGameCenter)
                {
                    result = ((IGameCenter) leaderboard).HasLoginView;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null, not empty, when the backend is not GooglePlayGames.
        /// </summary>
        public string GoogleSub => IsGooglePlayGames ? (leaderboard as GooglePlayGames).Sub : null;

        public void Init()
        {
            // Makes repeat calls no-ops, so the handlers below are subscribed only once per
            // backend.
            if (leaderboard != null)
            {
                return;
            }

            if (IOSAndNotEditor)
            {
            }
            else if (Utils.Platform.IsAndroid)
            {
                if (!UnityEngine.Application.isEditor)
                {
                    leaderboard = new GooglePlayGames(
                        invokeOnMainThream: (action) => MainThreadQueue.Instance.BeginInvokeOnMainThread(action),
                        nowHandler: () => ConfigAndDateLoader.Instance.NTPBasedDateNotPausable);
                }
                else
                {
                    // In the Android editor a GameCenterStub stands in for the device service.
                    leaderboard = new GameCenterStub();
                }
            }
            else if (Utils.Platform.IsWSA)
            {
                leaderboard = new StubLeaderboard();
            }
            else if (Utils.Platform.IsWindows)
            {
                leaderboard = new GameCenterStub();
            }

            // Any platform not matched above ends up with StubLeaderboard, so later members always
            // have a backend to call.
            if (leaderboard == null)
            {
                leaderboard = new StubLeaderboard();
            }

            // Runs after the backend is assigned because the checker immediately reads
            // IsAuthenticated through this service.
            AuthenticationChecker.Init();
            leaderboard.AuthenticationChanged += OnAuthenticationChanged;
            // Silent sign-in attempt at startup; its outcome arrives later through
            // AuthenticationChanged.
            AuthenticateWithoutUI();

            Game.Instance.ApplicationQuitting += Dispose;
            ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        }

        void Dispose()
        {
            if (leaderboard != null)
            {
                leaderboard.AuthenticationChanged -= OnAuthenticationChanged;
                leaderboard.Dispose();
                // Nulling the field lets a later Init build a fresh backend.
                leaderboard = null;
            }
        }

        void OnConfigLoaded()
        {
            LogAuthEvent();
        }

        public void AuthenticateWithoutUI()
        {
            leaderboard.AuthenticateWithoutUI();
        }

        public void AuthenticateWithUI(Action onCompleted)
        {
            leaderboard.AuthenticateWithUI(onCompleted);
        }

        public void Logout()
        {
            leaderboard.Logout();
        }

        void OnAuthenticationChanged()
        {
            // Before the save game is loaded, logging here is skipped and the event is only
            // rebroadcast; OnConfigLoaded logs separately when config finishes.
            if (SaveGame.SaveGameService.Instance.IsLoaded)
            {
                LogAuthEvent();
            }

            AuthenticationChanged();
        }

        void LogAuthEvent()
        {
            if (IsAuthenticated)
            {
                // For Google the analytics id is the Sub value instead of LocalPlayerId; the alias
                // is PlayerAlias either way.
                var userId = IsGooglePlayGames ? GoogleSub : PlayerId;
                global::Analytics.Instance.LogEventAuth(userId, PlayerAlias);
            }
            else
            {
                // Empty id and alias record a signed-out state.
                global::Analytics.Instance.LogEventAuth(string.Empty, string.Empty);
            }
        }

        public void AuthenticateAndExecuteActionOrShowWarning(Action action)
        {
            if (gcLoginCooldownEnable)
            {
                return;
            }
            // Set before the action runs, so the cooldown applies whether the user is already
            // authenticated, sees the login UI, or only gets a warning.
            gcLoginCooldownEnable = true;
            Game.Instance.StartCoroutine(GCLoginCooldown());

            if (IsAuthenticated)
            {
                action();
            }
            else if (GameCenterHasLoginView)
            {
                // The caller's action becomes the completion callback and runs after the login UI
                // finishes.
                AuthenticateWithUI(action);
            }
            else
            {
                string tTranslationKey = "gui.playGames.noLoginView";

                // The Play Games key is the default, so every platform other than iOS shows the
                // Play Games text.
                if (Utils.Platform.IsIOS)
                {
                    tTranslationKey = "gui.gameCenter.noLoginView";
                }

                string translation = LocalizationManager.Instance.Get(tTranslationKey);
                WarningMessageManager.Instance.ShowMessage(translation);
            }
        }

        System.Collections.IEnumerator GCLoginCooldown()
        {
            // WaitForSeconds uses scaled time, so a Time.timeScale of zero keeps the cooldown from
            // ending.
            yield return new UnityEngine.WaitForSeconds(1.0f);
            gcLoginCooldownEnable = false;
        }
    }
}
