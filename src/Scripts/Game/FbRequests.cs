/*
 * Handles Facebook fuel app requests: sending Send or Ask requests to friends, at most once per
 * friend per mode each day, and building an inbox of the requests friends sent us. An inbox load
 * starts from LoadInbox or from a friend-list or sync event, and runs through DoLoadInbox. After
 * its checks, it fetches every page of incoming requests, deletes invalid ones on the server and
 * stores the rest in the two inbox lists keyed by friend ID. It then deletes the stored requests
 * from the server through a serial queue. The daily sent and asked sets, their tracked day and
 * both inbox lists persist through the server saver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class FbRequests : FbComponent, SaveGame.ISaveable
{
  private const string RequestNewModeTitleKey = "fb.apprequest.send.title";
  private const string RequestNewModeMessageKey = "fb.apprequest.send.message";
  private const string RequestAskModeTitleKey = "fb.apprequest.ask.title";
  private const string RequestAskModeMessageKey = "fb.apprequest.ask.message";

#region Keys
  private const string FbRequestsTrackedDateKey = "FbRequests.trackedDate";
  private const string FbRequestsSentFuelFriendIdsKey = "FbRequests.sentFuelFriendIds";
  private const string FbRequestsAskedFuelFriendIdsKey = "FbRequests.askedFuelFriendIds";
  private const string FbRequestsInboxFriendsThatSentFuelKey = "FbRequests.inboxFriendsThatSentFuel";
  private const string FbRequestsInboxFriendsThatAskedFuelKey = "FbRequests.inboxFriendsThatAskedFuel";
#endregion

  /// <summary>
  /// Minimum gap between unforced inbox loads; DoLoadInbox applies it.
  /// </summary>
  private readonly TimeSpan inboxRefreshTimeInterval = TimeSpan.FromSeconds(10);

  /// <summary>
  /// Day, as the date part of the NTP based time, that the sent and asked sets belong to; on any
  /// other day they are emptied.
  /// </summary>
  private DateTime trackedDate = DateTime.MinValue;

  /// <summary>
  /// Fuel sent by us
  /// Used to track spamming
  /// </summary>
  private HashSet<string> sentFuelFriendIds;

  /// <summary>
  /// Fuel asked by us
  /// Used to track spamming
  /// </summary>
  private HashSet<string> askedFuelFriendIds;

  /// <summary>
  /// Stores friends IDs and names that sent us requests to fuel
  /// </summary>
  private SortedList<string, string> inboxFriendsThatSentFuel;

  /// <summary>
  /// Stores friends IDs and names that asked us to fuel
  /// </summary>
  private SortedList<string, string> inboxFriendsThatAskedFuel;

  /// <summary>
  /// Web requests in flight, added before sending and removed in a finally, so OnLogout can abort
  /// them.
  /// </summary>
  private List<UnityWebRequest> webRequests = new List<UnityWebRequest>();
  /// <summary>
  /// Set by LoadInbox; without it DoLoadInbox does nothing, so friend-list and sync events only
  /// resume a load that was requested.
  /// </summary>
  private bool isPendingLoadInbox;
  /// <summary>
  /// IDs of stored incoming requests still to delete on the server; the set drops duplicate IDs.
  /// </summary>
  private HashSet<string> incomingRequestIdsToDelete = new HashSet<string>();
  /// <summary>
  /// Guards the deletion queue so only one delete request runs at a time.
  /// </summary>
  private bool isDeletingIncomingAppRequest;
  /// <summary>
  /// Time the last load attempt ended, success or failure; MinValue leaves the next load
  /// unthrottled.
  /// </summary>
  private DateTime lastInboxRefreshTime = DateTime.MinValue;

  /// <summary>
  /// Each sent request carries mode.ToString() as its data, and an incoming request whose data ends
  /// up as Unknown counts as invalid.
  /// </summary>
  [JsonConverter(typeof(TolerantEnumConverter))]
  public enum RequestMode
  {
    Unknown,
    SendFuel,
    AskFuel,
  }

  /// <summary>
  /// Reports whether any inbox items remain and whether the last load stored at least one request;
  /// hasNewItems is false after removals and failures.
  /// </summary>
  public event InboxChangedDelegate InboxChanged = (a, b) => { };
  public delegate void InboxChangedDelegate(bool hasInboxItems, bool hasNewItems);

  /// <summary>
  /// Friends waiting for our acceptance.
  /// Empty if there's no cached friend list!
  /// </summary>
  public IEnumerable<InboxItem> Inbox
  {
    get
    {
      if (!FacebookManager.FbFriends.HasFriendList)
        return Enumerable.Empty<InboxItem>();
      // Ask requests are listed before Send requests.
      return GetInboxItems(RequestMode.AskFuel).Concat(GetInboxItems(RequestMode.SendFuel));
    }
  }

  public struct InboxItem
  {
    public InboxItem(RequestMode mode, FbFriend fbFriend)
    {
      this.Mode = mode;
      this.FbFriend = fbFriend;
    }

    public RequestMode Mode { get; private set; }

    public FbFriend FbFriend { get; private set; }
  }

  public event Action<bool> InboxLoadingStateChanged = (a) => { };
  public bool IsLoadingInbox { get; private set; }

  public FbRequests(FacebookManager fbManager)
  {
  }

  public override void Init()
  {
    // Both handlers retry a pending inbox load once the missing friend list or sync permission
    // arrives.
    FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
    SyncManager.Instance.IsLoadingFbInboxPermittedChanged += OnIsLoadingFbInboxPermittedChanged;
  }

  public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    // Only the server saver is written; the local saver is not used.
    saverServer.SaveItem(FbRequestsTrackedDateKey, trackedDate);
    saverServer.SaveItem(FbRequestsSentFuelFriendIdsKey, JArray.FromObject(sentFuelFriendIds));
    saverServer.SaveItem(FbRequestsAskedFuelFriendIdsKey, JArray.FromObject(askedFuelFriendIds));
    saverServer.SaveItem(FbRequestsInboxFriendsThatSentFuelKey, JObject.FromObject(inboxFriendsThatSentFuel));
    saverServer.SaveItem(FbRequestsInboxFriendsThatAskedFuelKey, JObject.FromObject(inboxFriendsThatAskedFuel));
  }

  public void CleanupBeforeOnLoad()
  {
    // Gives OnLoad empty sets to fall back on; CheckTrackedDate also needs these sets to exist
    // before it clears them.
    sentFuelFriendIds = new HashSet<string>();
    askedFuelFriendIds = new HashSet<string>();
    inboxFriendsThatSentFuel = new SortedList<string, string>();
    inboxFriendsThatAskedFuel = new SortedList<string, string>();
  }

  public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    trackedDate = loaderServer.LoadItem(FbRequestsTrackedDateKey, DateTime.MinValue);
    // The sent and asked sets are restored only when they were saved on today's date. Otherwise
    // CheckTrackedDate has already moved the date to today and left them empty, so the old daily
    // limits lapse. The inbox lists load on any date.
    if (CheckTrackedDate())
    {
      sentFuelFriendIds = loaderServer.LoadItem(FbRequestsSentFuelFriendIdsKey, new JArray()).ToObject<HashSet<string>>();
      askedFuelFriendIds = loaderServer.LoadItem(FbRequestsAskedFuelFriendIdsKey, new JArray()).ToObject<HashSet<string>>();
    }
    inboxFriendsThatSentFuel = loaderServer.LoadItem(FbRequestsInboxFriendsThatSentFuelKey, new JObject()).ToObject<SortedList<string, string>>();
    inboxFriendsThatAskedFuel = loaderServer.LoadItem(FbRequestsInboxFriendsThatAskedFuelKey, new JObject()).ToObject<SortedList<string, string>>();
  }

  private bool CheckTrackedDate()
  {
    // Compares dates only, so any time on the same day matches; a new day advances the date,
    // clears both sets and returns false.
    DateTime today = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
    if (trackedDate == today)
      return true;
    trackedDate = today;
    sentFuelFriendIds.Clear();
    askedFuelFriendIds.Clear();
    return false;
  }

  private void OnIsLoadingFbInboxPermittedChanged(bool isPermitted)
  {
    // Forced, so the throttle is skipped; it has no effect unless LoadInbox set a pending load.
    DoLoadInbox(true);
  }

  private void FbFriends_FriendListStateChanged(bool hasList)
  {
    // Losing the friend list reports an empty inbox, matching Inbox, which returns nothing without
    // a list.
    if (hasList)
      DoLoadInbox(true);
    else
      InboxChanged(false, false);
  }

  private IEnumerable<InboxItem> GetInboxItems(RequestMode mode)
  {
    // Keys of the inbox list are friend IDs; the stored names are not used here.
    return GetInbox(mode).Select(p => new InboxItem(mode, FacebookManager.FbFriends.GetFriendById(p.Key)));
  }

  public void RemoveInboxRequest(string friendId, RequestMode mode)
  {
    // Removing an ID that isn't present leaves the list unchanged, but listeners still get the
    // refreshed state.
    GetInbox(mode).Remove(friendId);
    InboxChanged(Inbox.Any(), false);
  }

  /// <summary>
  /// Gets friends that we can send Send or Ask requests, obeying the rule
  /// that we can not send - or ask - the same friend twice a day.
  /// </summary>
  public IEnumerable<FbFriend> GetPermittedFriends(RequestMode mode)
  {
    // Clears the daily sets first if the day changed, so friends become permitted again.
    CheckTrackedDate();
    HashSet<string> sentRequests = GetSentRequestsList(mode);
    IEnumerable<FbFriend> sentRequestsFbFriends = sentRequests.Select(i => FacebookManager.FbFriends.GetFriendById(i));
    // Except drops friends whose ID is in this mode's sent set; with an empty set every friend is
    // returned.
    IEnumerable<FbFriend> result = FacebookManager.FbFriends.Friends.Except(sentRequestsFbFriends);
    return result;
  }

  public void SendRequest(RequestMode mode, IEnumerable<FbFriend> selectedFriends, Action<bool> callback)
  {
    // An empty selection returns without calling the callback.
    if (!selectedFriends.Any())
    {
      Debug.Log("FbRequests.SendRequest, empty");
      return;
    }
    Debug.Log("FbRequests.SendRequest, count: " + selectedFriends.Count());
    string title = LocalizationManager.Instance.Get(mode == RequestMode.AskFuel ? RequestAskModeTitleKey : RequestNewModeTitleKey);
    string message = LocalizationManager.Instance.Get(mode == RequestMode.AskFuel ? RequestAskModeMessageKey : RequestNewModeMessageKey);
    // The mode name travels as the request data and is parsed back into DataObject.Data when a
    // friend loads their inbox.
    string data = mode.ToString();
    List<string> to = selectedFriends.Select(f => f.Id).ToList();
    Facebook.Unity.FB.AppRequest(message: message, to: to, data: data, title: title, callback: r =>
    {
      // Outside the editor every result goes through the real result. In the editor, a dialog that
      // wasn't cancelled and has no error counts as sent to the selected friends, with the first
      // selected ID used in place of a request ID.
      if (r.Cancelled || r.Error != null || !Application.isEditor)
        OnSendingAppRequestFinished(mode, r, callback);
      else
        OnSendingAppRequestFinished(mode, to[0], to, callback);
    });
  }

  private void OnSendingAppRequestFinished(RequestMode mode, Facebook.Unity.IAppRequestResult result, Action<bool> callback)
  {
    string requestId = result.RequestID;
    IEnumerable<string> to = result.To;
    OnSendingAppRequestFinished(mode, requestId, to, callback);
  }

  private void OnSendingAppRequestFinished(RequestMode mode, string requestId, IEnumerable<string> to, Action<bool> callback)
  {
    // Success needs a request ID and at least one recipient; a cancelled or failed dialog fails
    // this check and reports false.
    bool requestAppWorked = !string.IsNullOrEmpty(requestId) && to.Any();
    if (!requestAppWorked)
    {
      Debug.Log("fb app request failed");
      callback(false);
      return;
    }
    var sentRequestsList = GetSentRequestsList(mode);
    // Recipients join today's set for this mode, which hides them from GetPermittedFriends until
    // the day changes.
    sentRequestsList.UnionWith(to);
    JArray toJson = JArray.FromObject(to);
    string msg = string.Format("FbRequests.OnSendingAppRequestFinished, mode: {0}, reqId: {1}, to: {2}", 
      mode, requestId, toJson);
    Debug.Log(msg);
    if (Game.IsDevelopment)
      NativeAlert.Instance.Show(msg);
    callback(true);
  }

  /// <summary>
  /// Unknown throws; only the two real modes have sets.
  /// </summary>
  private HashSet<string> GetSentRequestsList(RequestMode mode)
  {
    switch (mode)
    {
      case RequestMode.AskFuel:
        return askedFuelFriendIds;

      case RequestMode.SendFuel:
        return sentFuelFriendIds;

      default:
        throw new Exception(mode.ToString());
    }
  }

  #region Inbox

  public void LoadInbox(bool force = false)
  {
    // A running load is neither restarted nor queued.
    if (IsLoadingInbox)
      return;
    isPendingLoadInbox = true;
    DoLoadInbox(force);
  }

  private void DoLoadInbox(bool force)
  {
    if (!isPendingLoadInbox)
      return;
    if (IsLoadingInbox)
    {
      Debug.Log("DoLoadInbox, already loading");
      return;
    }
    // Forcing clears the last refresh time, so the throttle check below would pass anyway.
    if (force)
      lastInboxRefreshTime = DateTime.MinValue;
    if (!FacebookManager.FbFriends.HasFriendList)
    {
      Debug.Log("DoLoadInbox, friend list not loaded");
      // The FriendListStateChanged handler retries once the list arrives.
      FacebookManager.FbFriends.LoadFriendList();
      return;
    }
    // The IsLoadingFbInboxPermittedChanged handler retries once sync allows it.
    if (!SyncManager.Instance.IsLoadingFbInboxPermitted)
    {
      if (Utils.Platform.IsAndroid)
        Debug.Log("DoLoadInbox, waiting for savegame sync");
      else
        Debug.Log("DoLoadInbox, not synced after FB login");
      return;
    }
    if (!force)
    {
      DateTime now = DateTime.UtcNow;
      // Example: a refresh 4 seconds ago leaves 6 seconds remaining, so the load is skipped; after
      // 10 seconds or more, remaining is zero or negative and the load proceeds. With MinValue,
      // remaining is hugely negative. A refresh time in the future makes remaining larger than the
      // interval, so that load proceeds too.
      TimeSpan remaining = inboxRefreshTimeInterval - (now - lastInboxRefreshTime);
      if (TimeSpan.Zero < remaining && remaining <= inboxRefreshTimeInterval)
      {
        Debug.LogFormat("FbRequests.DoLoadInbox throttled, {0} sec remaining", remaining.TotalSeconds);
        return;
      }
    }
    // Entries from friends no longer in the list are pruned before fetching, so the stored inbox
    // only holds friends that can be resolved.
    SetInboxLoadingState(true);
    DeleteInboxItemsFromInvalidFriends();
    Game.Instance.StartCoroutine(CoGetAppRequests());
  }

  /// <summary>
  /// Deletes inbox items from friends with unknown IDs.
  /// Can happen if friend list wasn't loaded when saving an inbox item, 
  /// or a friend was deleted.
  /// </summary>
  private void DeleteInboxItemsFromInvalidFriends()
  {
    DeleteInboxItemsFromInvalidFriends(GetInbox(RequestMode.AskFuel));
    DeleteInboxItemsFromInvalidFriends(GetInbox(RequestMode.SendFuel));
  }

  private void DeleteInboxItemsFromInvalidFriends(SortedList<string, string> inbox)
  {
    var friendIdsToRemove = new List<string>();
    // IDs are collected first because a SortedList can't be changed while it is enumerated.
    foreach (var p in inbox)
    {
      if (FacebookManager.FbFriends.GetFriendById(p.Key) == null)
        friendIdsToRemove.Add(p.Key);
    }
    foreach (string friendId in friendIdsToRemove)
    {
      Debug.Log($"{nameof(FbRequests)}.DeleteUnknownInboxItems deleting request from friend ID {friendId}");
      inbox.Remove(friendId);
    }
  }

  private void StopLoadingInbox(bool hasNewItems)
  {
    // Failed loads also restart the throttle interval.
    lastInboxRefreshTime = DateTime.UtcNow;
    SetInboxLoadingState(false);
    InboxChanged(Inbox.Any(), hasNewItems);
  }

  private IEnumerator CoGetAppRequests()
  {
    string url = $"https://graph.facebook.com/v2.10/me/apprequests?access_token={FacebookManager.FbLogin.AccessToken}";
    // Nested coroutine; it finishes only when every page has been fetched or one has failed.
    yield return CoGetAppRequests(url);
  }

  private class IncomingAppRequests
  {
    public IncomingAppRequests()
    {
    }

    [JsonProperty("data", Required = Required.AllowNull)]
    public List<DataObject> Data { get; set; }

    [JsonProperty("paging")]
    public PagingObject Paging { get; set; }

    /// <summary>
    /// Merges a later page's items into the first page's Data; the accumulator's Paging is not
    /// updated.
    /// </summary>
    public void Append(IncomingAppRequests other)
    {
      Data.AddRange(other.Data);
    }

    public class DataObject
    {
      public DataObject()
      {
      }

      [JsonProperty("data")]
      public RequestMode Data { get; set; }

      [JsonProperty("from")]
      public FromObject From { get; set; }

      [JsonProperty("id", Required = Required.AllowNull)]
      public string Id { get; set; }

      public override string ToString()
      {
        return $"data:'{Data}' from:{From} id:{Id} ";
      }

      public class FromObject
      {
        public FromObject()
        {
        }

        [JsonProperty("name", Required = Required.AllowNull)]
        public string Name { get; set; }

        [JsonProperty("id", Required = Required.AllowNull)]
        public string Id { get; set; }

        public override string ToString()
        {
          return $"[name:'{Name}' id:{Id}]";
        }
      }
    }

    public class PagingObject
    {
      public PagingObject()
      {
      }

      [JsonProperty("next")]
      public string Next { get; set; }
    }
  }

  /// <summary>
  /// Fetches one page, then recurses on Paging.Next with the accumulated result. A failed page
  /// discards all pages and finishes with null, which ends the load with no new items.
  /// </summary>
  private IEnumerator CoGetAppRequests(string url, IncomingAppRequests currentAppRequests = null)
  {
    string responseText;
    using (UnityWebRequest r = UnityWebRequest.Get(url))
    {
      // The finally removes the request from the tracked list whether it succeeded, failed or the
      // coroutine was stopped.
      webRequests.Add(r);
      try
      {
        Debug.LogFormat("FbRequests.CoGetAppRequests {0} ...", url.Split('?')[0]);
        yield return r.SendWebRequest();
        // Any code other than 200 counts as a failure, including other success codes.
        if (r.isNetworkError || r.isHttpError || r.responseCode != 200)
        {
          Debug.LogWarningFormat("CoGetAppRequests failed, code {0}, response: {1}, error: {2}", 
            r.responseCode, r.downloadHandler.text, r.error);
          OnGetAppRequestFinished(null);
          yield break;
        }

        responseText = r.downloadHandler.text;
      }
      finally
      {
        webRequests.Remove(r);
      }
    }

    IncomingAppRequests part;
    try
    {
      part = JsonConvert.DeserializeObject<IncomingAppRequests>(responseText);
    }
    catch (Exception ex)
    {
      Debug.Log(ex);
      OnGetAppRequestFinished(null);
      yield break;
    }
    if (currentAppRequests != null)
      currentAppRequests.Append(part);
    else
      currentAppRequests = part;

    // Recursion ends at the first page without a next link.
    if (part.Paging != null && !string.IsNullOrEmpty(part.Paging.Next))
      yield return CoGetAppRequests(part.Paging.Next, currentAppRequests);
    else
      OnGetAppRequestFinished(currentAppRequests);
  }

  private void OnGetAppRequestFinished(IncomingAppRequests appRequests)
  {
    if (appRequests == null)
    {
      Debug.Log($"{nameof(OnGetAppRequestFinished)} failed");
      StopLoadingInbox(false);
      return;
    }
    Debug.Log($"{nameof(OnGetAppRequestFinished)} count: {appRequests.Data.Count}");
    for (int i = 0; i < appRequests.Data.Count; i++)
    {
      Debug.Log($"incoming app request {appRequests.Data[i]}");
    }
    // Valid requests are stored only after the invalid ones have been deleted or dropped.
    DeleteInvalidAppRequests(appRequests);
  }

  private void DeleteInvalidAppRequests(IncomingAppRequests appRequests)
  {
    Game.Instance.StartCoroutine(CoDeleteInvalidAppRequests(appRequests));
  }

  /// <summary>
  /// A request is invalid when its mode is Unknown, its sender is missing or has no ID, or the
  /// sender isn't in the loaded friend list.
  /// </summary>
  private bool IsRequestItemInvalid(IncomingAppRequests.DataObject dataObject)
  {
    if (dataObject.Data == RequestMode.Unknown)
      return true;
    if (dataObject.From == null || string.IsNullOrEmpty(dataObject.From.Id))
      return true;
    if (FacebookManager.FbFriends.GetFriendById(dataObject.From.Id) == null)
      return true;
    return false;
  }

  private IEnumerator CoDeleteInvalidAppRequests(IncomingAppRequests appRequests)
  {
    // Handles one invalid item per round: delete it on the server, remove it locally, then start a
    // fresh round through DeleteInvalidAppRequests. Three invalid items therefore take three
    // sequential delete calls.
    IncomingAppRequests.DataObject invalidItem = appRequests.Data.FirstOrDefault(IsRequestItemInvalid);
    if (invalidItem == null)
    {
      Debug.Log("no more invalid app requests");
      OnDeleteInvalidAppRequestsFinished(appRequests);
      yield break;
    }
    Debug.Log($"Deleting invalid FB AppRequest {invalidItem.Id} ...");
    Game.Instance.StartCoroutine(CoDeleteIncomingAppRequest(invalidItem.Id, success =>
    {
      if (!success)
      {
        // After a failed delete, the remaining invalid items are dropped only locally and stay on
        // the server, so the next load fetches them again.
        appRequests.Data.RemoveAll(IsRequestItemInvalid);
        OnDeleteInvalidAppRequestsFinished(appRequests);
        return;
      }
      Debug.Log("OnDeleteInvalidAppRequestsFinished success");
      appRequests.Data.Remove(invalidItem);
      DeleteInvalidAppRequests(appRequests);
    }));
  }

  private void OnDeleteInvalidAppRequestsFinished(IncomingAppRequests appRequests)
  {
    Debug.Log("OnDeleteInvalidAppRequestsFinished, data count: " + appRequests.Data.Count);
    StoreIncomingAppRequests(appRequests);
  }

  private void StoreIncomingAppRequests(IncomingAppRequests appRequests)
  {
    // The friend list can be gone by the time this asynchronous chain ends; if so, nothing is
    // stored.
    if (!FacebookManager.FbFriends.HasFriendList)
    {
      StopLoadingInbox(false);
      return;
    }
    foreach (IncomingAppRequests.DataObject d in appRequests.Data)
    {
      // Only valid items remain at this point, so GetInbox never receives Unknown.
      SortedList<string, string> inbox = GetInbox(d.Data);
      // One entry per friend and mode: a repeat request from the same friend overwrites the stored
      // name.
      inbox[d.From.Id] = d.From.Name;
    }
    // True whenever at least one valid request arrived, even if it only replaced an existing
    // entry.
    bool hasNewItems = appRequests.Data.Any();
    Debug.Log("FbRequests.InboxLoaded");
    StopLoadingInbox(hasNewItems);
    // Stored requests are deleted from the server so later loads don't fetch them again; this
    // starts after listeners have been notified.
    DeleteIncomingAppRequestsFromServer(appRequests);
  }
  #endregion

  #region Deletion
  private void DeleteIncomingAppRequestsFromServer(IncomingAppRequests appRequests)
  {
    foreach (IncomingAppRequests.DataObject d in appRequests.Data)
    {
      incomingRequestIdsToDelete.Add(d.Id);
    }
    // Only starts the queue; if a delete is already running, its callback carries on with the new
    // IDs.
    if (incomingRequestIdsToDelete.Count != 0)
      DeleteNextIncomingAppRequestFromServer();
  }

  private void DeleteNextIncomingAppRequestFromServer()
  {
    if (isDeletingIncomingAppRequest)
      return;
    if (incomingRequestIdsToDelete.Count == 0)
    {
      Debug.Log($"{nameof(DeleteNextIncomingAppRequestFromServer)}, no more items");
      return;
    }
    // HashSet gives no defined order, so deletions run in no particular sequence.
    string id = incomingRequestIdsToDelete.First();
    incomingRequestIdsToDelete.Remove(id);
    isDeletingIncomingAppRequest = true;
    Debug.Log($"Deleting FB AppRequest {id} ...");
    Game.Instance.StartCoroutine(CoDeleteIncomingAppRequest(id, success =>
    {
      // The flag is cleared before continuing so the next call isn't blocked. A failure drops
      // every queued ID and leaves those requests on the server.
      isDeletingIncomingAppRequest = false;
      if (!success)
        incomingRequestIdsToDelete.Clear();
      else
        DeleteNextIncomingAppRequestFromServer();
    }));
  }

  private IEnumerator CoDeleteIncomingAppRequest(string requestId, Action<bool> callback)
  {
    // http://developers.facebook.com/docs/graph-api/reference/app-request/delete
    var accessToken = FacebookManager.FbLogin.AccessToken;
    // Without a token the delete fails at once, which sends both callers down their failure paths.
    if (string.IsNullOrEmpty(accessToken))
    {
      callback(false);
      yield break;
    }
    string url = string.Format($"https://graph.facebook.com/v2.10/{requestId}?access_token={accessToken}");

    using (UnityWebRequest r = UnityWebRequest.Delete(url))
    {
      webRequests.Add(r);
      try
      {
        yield return r.SendWebRequest();
        // The callback runs before the finally, so this request is still tracked while a caller
        // starts the next delete.
        if (r.isNetworkError || r.isHttpError || r.responseCode != 200)
        {
          Debug.LogWarningFormat("CoDeleteIncomingAppRequest failed, code {0}, error: {1}",
            r.responseCode, r.error);
          callback(false);
          yield break;
        }

        callback(true);
      }
      finally
      {
        webRequests.Remove(r);
      }
    }
  }
  #endregion

  /// <summary>
  /// Unknown throws, so callers must pass a mode that has already been checked.
  /// </summary>
  private SortedList<string, string> GetInbox(RequestMode mode)
  {
    switch (mode)
    {
      case RequestMode.AskFuel:
        return inboxFriendsThatAskedFuel;

      case RequestMode.SendFuel:
        return inboxFriendsThatSentFuel;

      default:
        throw new Exception("Invalid request mode" + mode);
    }
  }

  public override void OnLogout()
  {
    // Stops only in-flight web requests; inbox data and the daily sets are kept.
    foreach (UnityWebRequest r in webRequests)
    {
      r.Abort();
    } 
    webRequests.Clear();
  }

  private void SetInboxLoadingState(bool isLoading)
  {
    // Listeners hear only actual changes.
    if (IsLoadingInbox == isLoading)
      return;
    IsLoadingInbox = isLoading;
    InboxLoadingStateChanged(IsLoadingInbox);
  }
}
