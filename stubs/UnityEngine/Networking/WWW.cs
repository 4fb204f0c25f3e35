// Stand-in for UnityEngine.WWW (Unity engine, the old web API): a UnityWebRequest underneath; a coroutine that yields it
// waits until it is done. Response headers carry the status line under "STATUS", as Unity's do.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null);
            request.SendWebRequest();
        }

        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>())
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var verb = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            var upload = postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" };
            request = new UnityWebRequest(url, verb, new DownloadHandlerBuffer(), upload);
            if (headers != null)
            {
                foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            }
            request.SendWebRequest();
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public string url
        {
            get { return request.url; }
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public float progress
        {
            get { return request.downloadProgress < 0f ? 0f : request.downloadProgress; }
        }

        public int bytesDownloaded
        {
            get { return (int)request.downloadedBytes; }
        }

        // The network error, or the HTTP status of an error answer ("404 Not Found"); null when it went well.
        public string error
        {
            get
            {
                if (!request.isDone) return null;
                if (request.isNetworkError) return request.error;
                if (request.responseCode >= 400)
                {
                    var status = request.statusLine ?? "";
                    var space = status.IndexOf(' ');
                    return space >= 0 ? status.Substring(space + 1) : request.responseCode.ToString();
                }
                return null;
            }
        }

        public byte[] bytes
        {
            get { return request.isDone ? request.downloadHandler.data : new byte[0]; }
        }

        public string text
        {
            get { return request.isDone ? request.downloadHandler.text : ""; }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        // Header names in upper case, and the status line under "STATUS".
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var result = new Dictionary<string, string>();
                if (!request.isDone) return result;
                var headers = request.GetResponseHeaders();
                if (headers != null)
                {
                    foreach (var h in headers) result[h.Key.ToUpperInvariant()] = h.Value;
                }
                if (request.statusLine != null) result["STATUS"] = request.statusLine;
                return result;
            }
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
