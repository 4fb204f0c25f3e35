/*
 * Talks to a weekly event server: each public request builds a JSON command envelope and posts it
 * over HTTP from a MEC coroutine, and the parsed response is routed to success or failure
 * callbacks that raise this class's public events. There are four flows: fetching event state,
 * claiming a reward by leaderboard position, starting an event battle, and posting battle results.
 * RequestStart must succeed before SendResults, because the start response supplies the token and
 * attempt number, and the start step captures the player alias and ids that the post sends. The
 * active command and request lists are shared by every coroutine: they block a second copy of an
 * in-flight command, drive the waiting indicator, and let CleanupBeforeOnLoad abort pending
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Leaderboards;

public class WECommunication : IWeeklyEventCommunication
{
    /// <summary>
    /// Resolved through WeeklyEventManager.Instance on every access rather than cached.
    /// </summary>
    private WeeklyEventCommunicationHelper Helper => WeeklyEventManager.Instance.CommuncationHelper;

    public string LeaderboardPlayerID
    {
        // Null on Android, which makes PlayerID fall back to GoogleIdToken there.
        get { return Utils.Platform.IsAndroid ? null : LeaderboardService.Instance.Leaderboard.LocalPlayerId; }
    }
    public string GoogleIdToken
    {
        get
        {
            if (!Utils.Platform.IsAndroid)
            {
                return null;
            }
            // Reads the cached IdToken from the Google Play Games leaderboard; it is only reached
            // on Android.
            return (LeaderboardService.Instance.Leaderboard as GooglePlayGames).IdToken;
        }
    }
    public string PlayerID {
        // On Android LeaderboardPlayerID is null, so this yields the Google id token; elsewhere it
        // is the leaderboard's local player id.
        get { return LeaderboardPlayerID ?? GoogleIdToken; }
    }
    
    /// <summary>
    /// Every command except Reward is posted here; the path segment switches between production and
    /// test environments.
    /// </summary>
    private string EventLeaderboardURL => $"https://events-api.example/{ (Game.IsProduction ? "prod2019" : "test2019") }/top";
    private string EventRewardURL => $"https://events-api.example/{ (Game.IsProduction ? "prod" : "test") }/rewards";
    
    /// <summary>
    /// None has no entry in ClientToServerCommandID, so passing it to CoExecuteCommand would throw
    /// KeyNotFoundException at the lookup.
    /// </summary>
    private enum ClientCommandID
    {
        None,
        StateLight,
        StateHeavy,
        Start,
        Reward,
        Post
    }
    /// <summary>
    /// Sent as the Auth Bid field on non-Android platforms only.
    /// </summary>
    private const string Bid = "com.torralio.DeadAheadTactics";
    /// <summary>
    /// Light and heavy state requests share the server command "state" and differ only in the
    /// eventInfoOnly data flag; they stay separate ids so the duplicate check lets one of each run
    /// at once.
    /// </summary>
    private static readonly Dictionary<ClientCommandID, string> ClientToServerCommandID = new Dictionary<ClientCommandID, string>
    {
        { ClientCommandID.StateLight, "state" },
        { ClientCommandID.StateHeavy, "state" },
        { ClientCommandID.Start, "start" },
        { ClientCommandID.Reward, "reward" },
        { ClientCommandID.Post, "post" }
    };

    /// <summary>
    /// Each event starts with an empty delegate so it can be raised without a null check.
    /// </summary>
    public event Action RequestStateSucess = delegate { };
    public event Action RequestStateFail = delegate { };
    public event WeeklyEvent.RewardSuccessDelegate RewardByTopSuccess = delegate { };
    public event Action RewardByTopFail = delegate { };
    public event Action StartSuccess = delegate { };
    public event Action StartFail = delegate { };
    public event Action SendResultsSuccess = delegate { };
    public event Action SendResultsFail = delegate { };
    public event Action StartWaitingIndicator = delegate { };
    public event Action StopWaitingIndicator = delegate { };
    
    // Last request data
    private string authenticationToken;
    /// <summary>
    /// -1 marks that there is no start session; it is set by a successful start and reset after a
    /// successful post.
    /// </summary>
    private int attempt;
    /// <summary>
    /// Captured when a battle starts so the later post identifies the same player that started it.
    /// </summary>
    private string startLocalPlayerId, startLocalPlayerGoogleIdToken;
    private string onStartEventBattleLocalPlayerAlias;
    
    /// <summary>
    /// Holds ids of commands whose HTTP request is in flight; IsAlreadyExecutingCommand checks it.
    /// </summary>
    private List<ClientCommandID> activeCommands = new List<ClientCommandID>();
    private List<UnityWebRequest> activeRequestsStorage = new List<UnityWebRequest>();
    
    /// <summary>
    /// Aborting here makes each pending coroutine resume, find the "Request aborted" network error
    /// and exit without raising any event.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        activeCommands.Clear();
        foreach (var unityWebRequest in activeRequestsStorage)
        {
            unityWebRequest.Abort();
        }
        activeRequestsStorage.Clear();
        
        authenticationToken = string.Empty;
        attempt = -1;
        onStartEventBattleLocalPlayerAlias = string.Empty;
        startLocalPlayerId = string.Empty;
        startLocalPlayerGoogleIdToken = string.Empty;
    }
    
    public void RequestState(bool isLightRequest, bool isUserActionRequest)
    {
        WeeklyEvent.CommandTemplate cmdTmpl = new WeeklyEvent.CommandTemplate();
        
        // A heavy request is downgraded to light whenever the helper reports that only light
        // requests are available.
        var performLightRequest = isLightRequest || Helper.IsOnlyLightRequestAvailable();
		cmdTmpl.Data = new JObject();
        cmdTmpl.Data.Add("eventInfoOnly", performLightRequest);
        Debug.Log($"{GetType().Name} RequestState isLightRequest {isLightRequest}; performLightRequest {performLightRequest}");

        // The helper decides, from the final light flag, whether a fetch is needed at all; when it
        // is not, no event is raised.
        if (!Helper.NeedRequestServerState(performLightRequest))
        {
            Debug.Log($"{GetType().Name} RequestState NOT NeedRequestServerState");
            return;
        }

        ClientCommandID commandID = performLightRequest ? ClientCommandID.StateLight : ClientCommandID.StateHeavy;

        // Identity is added only when the player is authenticated, so an anonymous request carries
        // just the eventInfoOnly flag.
        if (LeaderboardService.Instance.IsAuthenticated) {
            if (Utils.Platform.IsAndroid) {
                cmdTmpl.Data.Add("googleIdToken", GoogleIdToken);
            }
            else {
                cmdTmpl.Data.Add("id", LeaderboardPlayerID);
            }
        }
        
        // The whole response body is deserialized as the server state, and the light flag tells
        // the manager which kind of state it received.
        Action<JObject> OK = (jObject) => {
            WeeklyEvent.EventServerState responseState = jObject.ToObject<WeeklyEvent.EventServerState>();
            WeeklyEventManager.Instance.SetServerState(responseState, performLightRequest);
            RequestStateSucess();
        };
        Action<Int64, string> evm = (responseCode, msg) =>
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(responseCode, isUserActionRequest, msg);
            RequestStateFail();
        };
        // The coroutine runs in MEC's RealtimeUpdate segment, so its timing does not depend on
        // Unity's time scale.
        TimingMonoBehaviourExtensions.RunCoroutineOnGameObject(Game.Instance, CoExecuteCommand(commandID, cmdTmpl, OK, evm), Segment.RealtimeUpdate);
    }

    public void RequestRewardByTop()
    {
        if (!Helper.CanClaimRewardByTop())
        {
            return;
        }

        // Checked before asking the platform for credentials; CoExecuteCommand checks again once
        // the request is about to be sent.
        if (IsAlreadyExecutingCommand(ClientCommandID.Reward))
        {
            return;
        }

        // On Google Play Games the token is fetched only to learn success; the signature arguments
        // are passed as null and 0 because Android auth relies on GoogleIdToken. If neither
        // platform matches, nothing is sent.
        if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            (LeaderboardService.Instance.Leaderboard as GooglePlayGames).GetIdToken((token) => {
                OnRewardVerificationSignatureGenerated(!string.IsNullOrEmpty(token), null, null, null, 0);
            });
        }
        else if (LeaderboardService.Instance.IsGameCenter)
        {
            IGameCenter leaderboard = (LeaderboardService.Instance.Leaderboard as IGameCenter);
            // The handler is subscribed before generation starts and removes itself when called,
            // so each request gets exactly one callback.
            leaderboard.IdentityVerificationSignatureGeneratedIos += OnRewardVerificationSignatureGenerated;
            leaderboard.GenerateIdentityVerificationSignature();
        }
    }

    private void OnRewardVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, UInt64 timestamp)
    {
        ILeaderboard leaderboard = LeaderboardService.Instance.Leaderboard;
        if (LeaderboardService.Instance.IsGameCenter)
        {
            (leaderboard as IGameCenter).IdentityVerificationSignatureGeneratedIos -= OnRewardVerificationSignatureGenerated;
        }
        
        // A failed credential step is logged and no request is sent.
        if (!success)
        {
            Debug.LogError("IdentityVerificationSignature error");
            return;
        }

        var data = new JObject();
        data.Add("eventId", WeeklyEventManager.Instance.EventIdForGiveRewardByTop);
        
        // Fields that are null on a platform are left out of the JSON because CoExecuteCommand
        // serializes with NullValueHandling.Ignore; on Android only GoogleIdToken remains, on iOS
        // Id and the signature fields.
        WeeklyEvent.CommandTemplate cmdTmpl = new WeeklyEvent.CommandTemplate
        {
            Auth = new WeeklyEvent.Auth
            {
                Id = LeaderboardPlayerID,
                Url = Utils.Platform.IsAndroid ? null : publicKeyUrl,
                Sig = Utils.Platform.IsAndroid ? null : signatureBase64,
                Slt = Utils.Platform.IsAndroid ? null : saltBase64,
                Ts = Utils.Platform.IsAndroid ? (UInt64?)null : timestamp,
                Bid = Utils.Platform.IsAndroid ? null : Bid,
                
                GoogleIdToken = GoogleIdToken
            },
            
            Data = data
        };
        
        Action<JObject> OK = (jObject) => 
        {
            // A legacyFail flag in the response clears the stored reward-by-top data and reports
            // success as false with position -1 and no stats.
            bool legacyFail = false;
            if (jObject.TryGetValue("legacyFail", out JToken jLegacyFail))
            {
                legacyFail = jLegacyFail.ToObject<bool>();
            }

            if (legacyFail)
            {
                WeeklyEventManager.Instance.CleanRewardByTop();
                RewardByTopSuccess(false, -1, null, null, null);
                return;
            }

            // Optional fields fall back to defaults: position 0, score and users null, and an
            // empty neighbour array.
            int position = 0;
            if (jObject.TryGetValue("position", out JToken jPosition))
            {
                position = jPosition.ToObject<int>();
            }

            int? score = null;
            if (jObject.TryGetValue("score", out JToken jScore))
            {
                score = jScore.ToObject<int>();
            }
            
            int? users = null;
            if (jObject.TryGetValue("users", out JToken jPlayersCount))
            {
                users = jPlayersCount.ToObject<int>();
            }
            
            WeeklyEvent.Neighbour[] neighbors = new WeeklyEvent.Neighbour[0];
            if (jObject.TryGetValue("neighbors", out JToken jNeighbors))
            {
                neighbors = jNeighbors.ToObject<WeeklyEvent.Neighbour[]>();
            }
            
            RewardByTopSuccess(true, position, score, users, neighbors);
        };
        Action<Int64, string> evm = (responseCode, msg) =>
        {
            // The alert is always shown as a user action for reward claims.
            WeeklyEventManager.Instance.ShowErrorNativeAlert(responseCode, true, msg);
            RewardByTopFail();
        };
        TimingMonoBehaviourExtensions.RunCoroutineOnGameObject(Game.Instance, CoExecuteCommand(ClientCommandID.Reward, cmdTmpl, OK, evm), Segment.RealtimeUpdate);
    }

    public void RequestStart()
    {
        if (!Helper.CanRequestStartBattle())
        {
            return;
        }

        if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            (LeaderboardService.Instance.Leaderboard as GooglePlayGames).GetIdToken((token) =>
            {
                RequestStart_VerificationSignatureGenerated(!string.IsNullOrEmpty(token), null, null, null, 0);
            });
        }
        else if (LeaderboardService.Instance.IsGameCenter)
        {
            IGameCenter leaderboard = (LeaderboardService.Instance.Leaderboard as IGameCenter);
            leaderboard.IdentityVerificationSignatureGeneratedIos += RequestStart_VerificationSignatureGenerated;
            leaderboard.GenerateIdentityVerificationSignature();
        }
    }
    
    /// <summary>
    /// Unlike the reward handler, a failure here raises StartFail.
    /// </summary>
    private void RequestStart_VerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, UInt64 timestamp)
    {
        ILeaderboard leaderboard = LeaderboardService.Instance.Leaderboard;
        if (LeaderboardService.Instance.IsGameCenter)
        {
            (leaderboard as IGameCenter).IdentityVerificationSignatureGeneratedIos -= RequestStart_VerificationSignatureGenerated;
        }
        
        if (!success)
        {
            Debug.LogError("IdentityVerificationSignature error");
            StartFail();
            return;
        }
        
        WeeklyEvent.CommandTemplate cmdTmpl = new WeeklyEvent.CommandTemplate
        {
            Auth = new WeeklyEvent.Auth
            {
                Id = LeaderboardPlayerID,
                Url = Utils.Platform.IsAndroid ? null : publicKeyUrl,
                Sig = Utils.Platform.IsAndroid ? null : signatureBase64,
                Slt = Utils.Platform.IsAndroid ? null : saltBase64,
                Ts = Utils.Platform.IsAndroid ? (UInt64?)null : timestamp,
                Bid = Utils.Platform.IsAndroid ? null : Bid,
                
                GoogleIdToken = GoogleIdToken
            }
        };
        
        // Alias, id and token are captured now and reused by SendResults; the Google token is only
        // refreshed on Google Play Games, otherwise the previous value is kept.
        onStartEventBattleLocalPlayerAlias = leaderboard.LocalPlayerAlias;   
        startLocalPlayerId = leaderboard.LocalPlayerId;
        if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            startLocalPlayerGoogleIdToken = (leaderboard as GooglePlayGames).IdToken;
        }   
			
        TimingMonoBehaviourExtensions.RunCoroutineOnGameObject(Game.Instance, CoExecuteCommand(ClientCommandID.Start, cmdTmpl, 
            (jObject) =>
            {
                // Both token and attempt must be present; if either is missing, the response is
                // handled as an error with code 0, which shows an alert and raises StartFail.
                if (jObject.TryGetValue("token", out JToken jToken) &&
                    jObject.TryGetValue("attempt", out JToken jAttempt))
                {
                    authenticationToken = jToken.ToObject<string>();
                    attempt = jAttempt.ToObject<int>();
                    StartSuccess();
                    return;
                }
                evm(0, "RequestStart_VerificationSignatureGenerated missing parameter");
            }, evm), Segment.RealtimeUpdate);
    }

    /// <summary>
    /// Handles start failures: 400 is only logged, with no alert; 403 also clears the stored
    /// reward-by-top event id, type and score before alerting; any other code just alerts. Every
    /// branch ends with StartFail.
    /// </summary>
    private void evm(Int64 responseCode, string msg)
    {
        if (responseCode == 400)
        {
            Debug.LogWarning($"RequestStart_VerificationSignatureGenerated BadCallback 400 {msg}");
        }
        else if (responseCode == 403)
        {
            WeeklyEventManager.Instance.EventIdForGiveRewardByTop = null;
            WeeklyEventManager.Instance.EventTypeForGiveRewardByTop = WeeklyEvent.EventTypes.None;
            WeeklyEventManager.Instance.EventScoreForGiveRewardByTop = null;
            WeeklyEventManager.Instance.ShowErrorNativeAlert(responseCode, true, msg);
        }
        else
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(responseCode, true, msg);
        }
        StartFail();
    }
    
    public void SendResults(int currentBattleScore)
    {
        WeeklyEvent.EventInfo activeEvent = WeeklyEventManager.Instance.ActiveEvent;
        
        // Results are refused when no event is active or the personal score belongs to a different
        // event id.
        if (activeEvent == null || activeEvent.ID != WeeklyEventManager.Instance.PersonalScore.EventID)
        {
            NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.error.sendBattleResult.invalidEvent"), null);
            SendResultsFail();
            return;
        }
        
        // The event being posted is recorded as the one to claim a reward for later;
        // RequestRewardByTop sends this id.
        WeeklyEventManager.Instance.EventIdForGiveRewardByTop = WeeklyEventManager.Instance.PersonalScore.EventID;
        WeeklyEventManager.Instance.EventTypeForGiveRewardByTop = WeeklyEventManager.Instance.PersonalScore.EventType;
        WeeklyEventManager.Instance.EventScoreForGiveRewardByTop = WeeklyEventManager.Instance.PersonalScore.Score;
        
        var data = new JObject();
        data.Add("nick", onStartEventBattleLocalPlayerAlias);
        // seq carries the attempt number from the last successful start, which is -1 if no start
        // succeeded since the last reset.
        data.Add("seq", attempt);
        data.Add("score", currentBattleScore);
        data.Add("deck", JArray.FromObject(WeeklyEventManager.Instance.GetBattleDeckInfo(WeeklyEventManager.IsEventUseUnitsDeck(activeEvent.EventType))));
        data.Add("eventId", WeeklyEventManager.Instance.PersonalScore.EventID);
        
        WeeklyEvent.CommandTemplate cmdTmpl = new WeeklyEvent.CommandTemplate
        {
            Auth = new WeeklyEvent.Auth
            {
                Id = Utils.Platform.IsAndroid ? null : startLocalPlayerId,
                GoogleIdToken = Utils.Platform.IsAndroid ? startLocalPlayerGoogleIdToken : null,
                Token = authenticationToken
            },
            
            Data = data
        };
        // dontBan is added only outside production.
        if (!Game.IsProduction)
        {
            cmdTmpl.Data.Add("dontBan", true);
        }
        
        // Clearing the token and attempt means every further post needs a new successful start.
        Action<JObject> successfullyExecutedCallback = (jObj) =>
        {
            authenticationToken = string.Empty;
            attempt = -1;

            SendResultsSuccess();
        };
        Action<Int64, string> badRequestCallback = (responseCode, msg) =>
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(responseCode, true, msg);
            SendResultsFail();
        };
        
        TimingMonoBehaviourExtensions.RunCoroutineOnGameObject(Game.Instance, CoExecuteCommand(ClientCommandID.Post, cmdTmpl, successfullyExecutedCallback, badRequestCallback), Segment.RealtimeUpdate);
    }
    
    /// <summary>
    /// Logs and returns true when a command with this id is already in flight.
    /// </summary>
    private bool IsAlreadyExecutingCommand(ClientCommandID command)
    {
        if (activeCommands.Contains(command))
        {
            Debug.LogWarning($"WECommunication.CoExecuteCommand, command {command} is already active");
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Shared request pipeline: checks for a duplicate, serializes the template, posts it, then
    /// calls back with the parsed response. Early exits here raise no event.
    /// </summary>
    IEnumerator<float> CoExecuteCommand(ClientCommandID commandID, WeeklyEvent.CommandTemplate cmdTmpl, 
        Action<JObject> successfullyExecutedCallback, Action<Int64, string> badRequestCallback)
    {
        if (IsAlreadyExecutingCommand(commandID))
        {
            yield break;
        }
        
        // The lookup sets the server command name; None would throw here.
        cmdTmpl.Cmd = ClientToServerCommandID[commandID];

        // Outside production a local setting can inject a fake error, formatted as command, code,
        // message. For example "post 500 Server down" sets FakeError 500 and FakeErrorMessage
        // "Server down" on post commands only.
        if (!Game.IsProduction && !string.IsNullOrEmpty(Settings.Instance.LocalSave.WeeklyEventFakeError))
        {
            var tokens = Settings.Instance.LocalSave.WeeklyEventFakeError.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A setting with fewer than three tokens stops every command, not just the matching
            // one, after showing an alert.
            if (tokens.Length < 3)
            {
                NativeAlert.Instance.Show("Invalid fake error format (tokens.Length < 3)");
                yield break;
            }
            
            if (tokens[0].Equals(cmdTmpl.Cmd, StringComparison.OrdinalIgnoreCase))
            {
                if (!Int32.TryParse(tokens[1], out var fakeErrorCode))
                {
                    NativeAlert.Instance.Show("Invalid fake error format (failed to parse errorCode)");
                    yield break;
                }

                cmdTmpl.FakeError = fakeErrorCode;
                cmdTmpl.FakeErrorMessage = string.Join(" ", tokens.Skip(2));
            }
        }
        
        // Compact JSON without nulls, so platform-specific auth fields that are unset are omitted.
        string json = JsonConvert.SerializeObject(cmdTmpl, new JsonSerializerSettings { Formatting = Formatting.None, NullValueHandling = NullValueHandling.Ignore });
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        
        Debug.LogFormat("WECommunication Request: {0}", commandID);

        // Only Reward goes to the rewards endpoint.
        string url = commandID == ClientCommandID.Reward ? EventRewardURL : EventLeaderboardURL;

        // The using block disposes the request when the coroutine finishes or exits early.
        using (UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.uploadHandler = new UploadHandlerRaw(bodyRaw) { contentType = "application/json" };

            // A command counts as active only from here until its response arrives, so the
            // duplicate guard covers only in-flight requests.
            activeCommands.Add(commandID);
            StartWaitingIndicator();
            
            activeRequestsStorage.Add(request);
            
            // MEC suspends the coroutine until the web request completes or is aborted.
            yield return Timing.WaitUntilDone(request.SendWebRequest());
            
            activeCommands.Remove(commandID);
            activeRequestsStorage.Remove(request);
            
            // With overlapping requests, the indicator stops only when the last one completes.
            if (activeCommands.Count == 0)
            {
                StopWaitingIndicator();
            }
                
            // Aborted requests end silently: neither callback is invoked.
            if (request.isNetworkError && request.error.Equals("Request aborted"))
            {
                Debug.LogWarningFormat("Request was aborted. Error: {0}. ResponseCode: {1}. ResponseText: {2}", request.error, request.responseCode, request.downloadHandler.text);
                yield break;
            }

            // A body that is not a JSON object goes to the failure callback with the raw text and
            // HTTP code, even if the status was 200.
            JObject jObject = new JObject();
            try
            {
                jObject = JObject.Parse(request.downloadHandler.text);
                
                Debug.LogFormat("WECommunication Response: {0}; url: {1}", commandID, request.url);
            }
            catch (JsonReaderException)
            {
                Debug.LogError($"Got response is not JObject. Response: {request.downloadHandler.text}; url: {request.url}");
                badRequestCallback?.Invoke(request.responseCode, request.downloadHandler.text);
                yield break;
            }
            
            // Only status 200 counts as success; any other code is reported with the server's
            // "message" field, or the raw body when that field is missing or empty.
            if (request.responseCode == 200)
            {
                successfullyExecutedCallback?.Invoke(jObject);
            }
            else
            {
                string message = string.Empty;
                if (jObject.TryGetValue("message", out JToken jMessage))
                {
                    message = jMessage.ToObject<string>();
                }
                
                if (string.IsNullOrEmpty(message))
                {
                    message = request.downloadHandler.text;
                }
                
                badRequestCallback?.Invoke(request.responseCode, message);
            }
        }
    }
}
