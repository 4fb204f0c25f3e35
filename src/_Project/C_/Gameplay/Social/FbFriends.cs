/*
 * Loads the logged-in player's Facebook friend list once per session through the Graph API and
 * keeps it keyed by friend id. LoadFriendList either starts the download coroutine or, if nobody
 * is logged in yet, marks it pending so that OnLogin starts it. Logout clears the list and aborts
 * any download. Listeners learn of progress through two events that fire only when the loading
 * flag or the has-list flag actually changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

public class FbFriends : FbComponent
{
    /// <summary>
    /// Set when a load was requested while logged out; OnLogin acts on it and OnLogout resets it.
    /// </summary>
    private bool pendingLoadingFriendList;

    private Dictionary<string, FbFriend> friends = new Dictionary<string, FbFriend>();

    /// <summary>
    /// Non-null while a download is running, so it doubles as the busy flag; it is set back to null
    /// by OnLogout or when the download finishes.
    /// </summary>
    private UnityWebRequest request;

    public event Action<bool> FriendListStateChanged = a => { };

    public event Action<bool> FriendListLoadingStateChanged = a => { };

    public FbFriends() {
    }

    public bool HasFriendList { get; private set; }

    public bool IsLoadingFriendList { get; private set; }

    public IEnumerable<FbFriend> Friends { get { return friends.Values; } }

    public override void Init() {
    }

    public override void OnLogin() {
        if (pendingLoadingFriendList) {
            LoadFriendList();
        }
    }

    public override void OnLogout() {
        friends.Clear();

        // Aborting and clearing the field lets the running coroutine see the null after its yield
        // and end through the failure path, which resets the loading flag.
        if (request != null) {
            request.Abort();
            request = null;
        }

        SetFriendListState(false);
        pendingLoadingFriendList = false;
    }

    private void SetFriendListState(bool hasList) {
        if (HasFriendList == hasList) {
            return;
        }

        HasFriendList = hasList;
        FriendListStateChanged(hasList);
    }

    private void SetFriendListLoadingState(bool isLoading) {
        if (IsLoadingFriendList == isLoading) {
            return;
        }

        IsLoadingFriendList = isLoading;
        FriendListLoadingStateChanged(isLoading);
    }

    public void LoadFriendList() {
        // Does nothing while a download runs or after a list has been loaded. A failed load leaves
        // HasFriendList false, so calling again retries.
        if (request != null || HasFriendList) {
            return;
        }

        if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedIn) {
            Game.Instance.StartCoroutine(CoLoadFriendList());
        } else {
            pendingLoadingFriendList = true;
        }
    }

    private IEnumerator CoLoadFriendList() {
        // The access token is placed in the query string.
        string url = string.Format(FacebookManager.GraphUrlBase + "me/friends?fields=id,name,picture&access_token={0}", FacebookManager.FbLogin.AccessToken);

        SetFriendListLoadingState(true);

        using (request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET)) {
            // Timeout in seconds.
            request.timeout = 5;
            request.downloadHandler = new DownloadHandlerBuffer();

            Debug.Log(this + ", sending me/friends request...");

            yield return request.SendWebRequest();

            // Null here means OnLogout aborted the download during the yield.
            if (request == null) {
                RaiseFriendListLoadingFailed();
                yield break;
            }

            Debug.LogFormat(this + ", me/friends response code {0}, body: {1}", request.responseCode, request.downloadHandler.text);

            if (request.responseCode != 200L) {
                RaiseFriendListLoadingFailed();
                yield break;
            }

            //Parse the response
            JObject jsonObject;
            try {
                jsonObject = JObject.Parse(request.downloadHandler.text);
            } catch (Newtonsoft.Json.JsonReaderException) {
                RaiseFriendListLoadingFailed();
                yield break;
            }

            JToken jtoken;
            // The response must be an object whose data field is an array of friend entries.
            if (!jsonObject.TryGetValue("data", out jtoken) || jtoken.Type != JTokenType.Array) {
                RaiseFriendListLoadingFailed();
                yield break;
            }

            //Collect the friends to appear
            var dataArray = (JArray)jtoken;

            // Entries lacking a name, an id, or a well-formed picture.data with a boolean
            // is_silhouette are skipped rather than failing the load. Example: {name, id,
            // picture:{data:{is_silhouette:true}}} is kept with an empty picture URL, while
            // is_silhouette:false also needs a string url.
            foreach (var dataItem in dataArray) {
                if (dataItem.Type != JTokenType.Object) {
                    continue;
                }

                var obj = (JObject)dataItem;

                if (!obj.TryGetValue("name", out jtoken)) {
                    continue;
                }

                string name = jtoken.ToString();

                if (!obj.TryGetValue("id", out jtoken)) {
                    continue;
                }

                string id = jtoken.ToString();

                if (!obj.TryGetValue("picture", out jtoken) || jtoken.Type != JTokenType.Object) {
                    continue;
                }

                var picObj = (JObject)jtoken;

                if (!picObj.TryGetValue("data", out jtoken) || jtoken.Type != JTokenType.Object) {
                    continue;
                }

                var dataObj = (JObject)jtoken;

                if (!dataObj.TryGetValue("is_silhouette", out jtoken) || jtoken.Type != JTokenType.Boolean) {
                    continue;
                }

                string pictureUrl = string.Empty;

                if (!(bool)jtoken) {
                    if (!dataObj.TryGetValue("url", out jtoken) || jtoken.Type != JTokenType.String) {
                        continue;
                    }

                    pictureUrl = jtoken.ToString();
                }

                friends.Add(id, new FbFriend(name, id, pictureUrl));
            }

            RaiseFriendListLoadingSucceeded();
        }
    }

    private void RaiseFriendListLoadingFailed() {
        request = null;
        SetFriendListLoadingState(false);
    }

    private void RaiseFriendListLoadingSucceeded() {
        request = null;

        Debug.LogFormat(this + ", loaded {0} friends", friends.Count);

        SetFriendListLoadingState(false);
        SetFriendListState(true);
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public FbFriend GetFriendById(string fbId) {
        FbFriend friend;
        friends.TryGetValue(fbId, out friend);

        return friend;
    }
}
