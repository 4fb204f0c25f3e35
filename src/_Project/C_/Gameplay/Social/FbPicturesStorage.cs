/*
 * Downloads friends' profile pictures one at a time and caches them as sprites keyed by Facebook
 * id. Requested ids go into a queue that a single coroutine drains. The coroutine starts only once
 * FbFriends has a friend list, since picture URLs come from that list (or from FbLogin for the
 * player's own id). PictureLoaded fires for each stored picture, and logout aborts the download
 * and destroys every cached texture and sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FbPicturesStorage : FbComponent
{
    /// <summary>
    /// A null value marks a friend known to have no picture, so that id is not queued again.
    /// </summary>
    private Dictionary<string, Sprite> friendsPictures = new Dictionary<string, Sprite>();

    private List<string> loadQueue = new List<string>();

    /// <summary>
    /// Non-null from the first download until the coroutine finishes, which keeps a second
    /// coroutine from starting; Clear nulls it to stop the coroutine.
    /// </summary>
    private UnityWebRequest request;

    /// <summary>
    /// The id being downloaded is neither queued nor cached yet, so LoadPicture checks it to avoid
    /// queuing the same id twice.
    /// </summary>
    private string currentlyLoadingPicture;

    public event PictureLoadedDelegate PictureLoaded = a => { };

    public FbPicturesStorage() {
    }

    public override void Init() {
        FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
        // Covers a list that was already loaded before Init.
        FbFriends_FriendListStateChanged(FacebookManager.FbFriends.HasFriendList);
    }

    public override void OnLogout() {
        Clear();
    }

    private void FbFriends_FriendListStateChanged(bool hasList) {
        if (request == null && hasList) {
            DoLoadPictures();
        }
    }

    public Sprite GetPicture(string facebookId) {
        if (string.IsNullOrEmpty(facebookId)) {
            return null;
        }

        Sprite sprite;
        friendsPictures.TryGetValue(facebookId, out sprite);

        return sprite;
    }

    public void LoadPictures(IEnumerable<string> friendIds) {
        foreach (string vFacebookId in friendIds) {
            LoadPicture(vFacebookId);
        }
    }

    public void LoadPicture(string friendId) {
        // Requests the friend list, because downloads wait for it.
        FacebookManager.FbFriends.LoadFriendList();

        if (friendId.Equals(currentlyLoadingPicture, StringComparison.CurrentCultureIgnoreCase)) {
            return;
        }

        if (!loadQueue.Contains(friendId) && !friendsPictures.ContainsKey(friendId)) {
            loadQueue.Add(friendId);

            // Without a friend list, the id waits in the queue until FriendListStateChanged starts
            // the coroutine.
            if (request == null && FacebookManager.FbFriends.HasFriendList) {
                DoLoadPictures();
            }
        }
    }

    private void DoLoadPictures() {
        Game.Instance.StartCoroutine(CoLoadPictures());
    }

    private IEnumerator CoLoadPictures() {
        Debug.LogFormat(this + ", CoLoadPictures, {0} friends...", loadQueue.Count);

        while (loadQueue.Count > 0) {
            string friendId = loadQueue[0];
            loadQueue.RemoveAt(0);

            //Get picture url for given id
            FbFriend friend = FacebookManager.FbFriends.GetFriendById(friendId);

            string pictureUrl;

            if (friend != null) {
                pictureUrl = friend.PictureUrl;
            } else if (friendId.Equals(FacebookManager.FbLogin.UserId)) {
                pictureUrl = FacebookManager.FbLogin.UserPictureUrl;
            } else {
                // Ids that belong neither to a friend nor to the player are dropped.
                continue;
            }

            if (friendsPictures.ContainsKey(friendId)) {
                throw new Exception(this + ", already has picture for ID " + friendId);
            }

            if (string.IsNullOrEmpty(pictureUrl)) {
                Debug.LogFormat(this + ", friend {0} has no picture", friendId);

                // The player's own id is not cached as null, so it can be requested again later.
                if (!friendId.Equals(FacebookManager.FbLogin.UserId)) {
                    friendsPictures.Add(friendId, null);
                }
            } else {
                //Load the picture
                using (request = new UnityWebRequest()) {
                    request.timeout = 5;
                    request.method = UnityWebRequest.kHttpVerbGET;
                    // Passing true keeps the downloaded texture readable.
                    request.downloadHandler = new DownloadHandlerTexture(true);
                    request.url = pictureUrl;

                    Debug.LogFormat(this + ", loading picture for friend ID {0}...", friendId);

                    currentlyLoadingPicture = friendId;

                    yield return request.SendWebRequest();

                    currentlyLoadingPicture = null;

                    // Null means Clear aborted the download during the yield, so the loop stops.
                    if (request == null) {
                        break;
                    }

                    // Failed downloads are not cached, so the id may be requested again.
                    if (request.responseCode != 200L) {
                        continue;
                    }

                    Texture2D texture = null;

                    try {
                        texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                    } catch (Exception e) {
                        Debug.LogWarning(e);
                        continue;
                    }

                    if (texture == null) {
                        continue;
                    }

                    Debug.LogFormat(this + ", got picture {0}x{1} for friend ID {2}", texture.width, texture.height, friendId);

                    // The sprite covers the whole texture, with its pivot at the bottom-left
                    // corner.
                    friendsPictures.Add(friendId, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0)));

                    PictureLoaded(friendId);
                }
            }
        }

        request = null;

        Debug.Log(this + ", CoLoadPictures done");
    }

    private void Clear() {
        loadQueue.Clear();

        if (request != null) {
            request.Abort();
            request = null;
        }

        foreach (var vItem in friendsPictures) {
            if (vItem.Value == null) {
                continue;
            }

            // Both the texture and the sprite are destroyed; null entries have neither.
            UnityEngine.Object.Destroy(vItem.Value.texture);
            UnityEngine.Object.Destroy(vItem.Value);
        }

        friendsPictures.Clear();
    }

    public delegate void PictureLoadedDelegate(string fbid);
}
