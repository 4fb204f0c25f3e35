// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity's web request module) over System.Net.Http.HttpClient: the
// request really goes out when sent and its operation is done when the answer (or the failure) is in; a failed connection
// gives isNetworkError and Unity's error text. file:// URLs and local paths are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            UseCookies = false,
            ConnectTimeout = TimeSpan.FromSeconds(30)
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        // Operations whose completed event is still to be raised on the main thread.
        static readonly List<UnityWebRequestAsyncOperation> pending = new List<UnityWebRequestAsyncOperation>();

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cancel;
        string targetUrl;
        bool sent;
        bool aborted;
        volatile bool done;
        bool networkError;
        string errorText;
        long code;
        long received;
        long expected = -1;

        static UnityWebRequest()
        {
            EngineLoop.EngineUpdate += RaiseCompleted;
        }

        public UnityWebRequest() : this((string)null, kHttpVerbGET, null, null)
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET, null, null)
        {
        }

        public UnityWebRequest(Uri uri) : this(uri == null ? null : uri.OriginalString, kHttpVerbGET, null, null)
        {
        }

        public UnityWebRequest(string url, string method) : this(url, method, null, null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            targetUrl = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url
        {
            get { return targetUrl; }
            set
            {
                CheckModifiable();
                targetUrl = value;
            }
        }

        public Uri uri
        {
            get { return new Uri(targetUrl); }
            set { url = value == null ? null : value.OriginalString; }
        }

        /// <summary>
        /// There is no modifiable check here, unlike Unity, which throws InvalidOperationException
        /// when the method is changed after the request is sent.
        /// </summary>
        public string method { get; set; }

        // Seconds; 0 means no timeout.
        public int timeout { get; set; }

        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        /// <summary>
        /// Never read in this stub: redirects follow the HttpClient handler's own limit, so a value
        /// of 0 does not stop them as it does in Unity.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// These setters accept a new handler after the request is sent, unlike Unity, which throws
        /// InvalidOperationException.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool isModifiable
        {
            get { return !sent; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public bool isNetworkError
        {
            get { return done && networkError; }
        }

        public bool isHttpError
        {
            get { return done && !networkError && code >= 400; }
        }

        public string error
        {
            get { return done ? errorText : null; }
        }

        public long responseCode
        {
            get { return code; }
        }

        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                if (!sent || expected <= 0) return sent ? 0f : -1f;
                return Math.Min(1f, (float)Interlocked.Read(ref received) / expected);
            }
        }

        public float uploadProgress
        {
            // Stays 0 between sending and completion in this stub, whereas Unity reports the
            // fraction of the upload body already sent.
            get { return done ? 1f : sent ? 0f : -1f; }
        }

        public ulong downloadedBytes
        {
            get { return (ulong)Interlocked.Read(ref received); }
        }

        // The HTTP status line of the answer, as WWW reports it.
        internal string statusLine;

        void CheckModifiable()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify it");
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            CheckModifiable();
            // Any header name is accepted in this stub, while Unity refuses system-controlled
            // headers such as Content-Length with an exception.
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return requestHeaders.TryGetValue(name, out var value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null || !done) return null;
            return responseHeaders.TryGetValue(name, out var value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return done && responseHeaders != null ? new Dictionary<string, string>(responseHeaders, StringComparer.OrdinalIgnoreCase) : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; don't call Send() or SendWebRequest() twice");
            sent = true;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.doneCheck = () => done;
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            lock (pending) pending.Add(op);
            var token = cancel.Token;
            Task.Run(() => Run(token));
            return op;
        }

        [Obsolete("Use SendWebRequest")]
        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public void Abort()
        {
            if (done || aborted) return;
            aborted = true;
            if (cancel != null) cancel.Cancel();
            else
            {
                Fail("Request aborted");
                done = true;
            }
        }

        public void Dispose()
        {
            if (!done && sent) Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        // Unity's frames take real time: while requests are in flight and none is done, the frame waits up to its step
        // (real seconds) for one, so that a request spans as many frames as it would on a device.
        static void RaiseCompleted()
        {
            UnityWebRequestAsyncOperation[] finished;
            lock (pending)
            {
                if (pending.Count > 0 && !pending.Any(o => o.isDone)) Monitor.Wait(pending, TimeSpan.FromSeconds(Time.frameStep));
                finished = pending.Where(o => o.isDone).ToArray();
                pending.RemoveAll(o => o.isDone);
            }
            foreach (var op in finished) op.RaiseCompleted();
        }

        void Fail(string message)
        {
            networkError = true;
            errorText = message;
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(targetUrl))
                {
                    Fail("No URL specified");
                    return;
                }
                if (IsLocalFile(targetUrl, out var path))
                {
                    ReadFile(path);
                    return;
                }
                // A URL with no scheme, such as "example.com/data", fails here, whereas Unity's
                // url setter turns such a URL into an http one before sending.
                if (!Uri.TryCreate(targetUrl, UriKind.Absolute, out var address) || (address.Scheme != "http" && address.Scheme != "https"))
                {
                    Fail("Cannot connect to destination host");
                    return;
                }
                using (var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), address))
                {
                    var body = uploadHandler == null ? null : uploadHandler.data;
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", GetRequestHeader("Content-Type") ?? uploadHandler.contentType);
                        if (useHttpContinue) message.Headers.ExpectContinue = true;
                    }
                    foreach (var header in requestHeaders)
                    {
                        if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            if (message.Content == null || header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                        {
                            message.Headers.Remove(header.Key);
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        code = (long)response.StatusCode;
                        statusLine = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                        responseHeaders = headers;
                        expected = response.Content.Headers.ContentLength ?? -1;
                        var data = await ReadBody(response, token).ConfigureAwait(false);
                        if (downloadHandler != null) downloadHandler.Receive(data, response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.ToString());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Fail(aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Fail(ConnectError(e));
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            finally
            {
                if (uploadHandler != null) uploadHandler.progress = 1f;
                lock (pending)
                {
                    done = true;
                    Monitor.PulseAll(pending);
                }
            }
        }

        async Task<byte[]> ReadBody(HttpResponseMessage response, CancellationToken token)
        {
            using (var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[16384];
                int n;
                while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, token).ConfigureAwait(false)) > 0)
                {
                    buffer.Write(chunk, 0, n);
                    Interlocked.Add(ref received, n);
                }
                return buffer.ToArray();
            }
        }

        static string ConnectError(HttpRequestException e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is SocketException s)
                {
                    if (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.NoData || s.SocketErrorCode == SocketError.TryAgain)
                    {
                        return "Cannot resolve destination host";
                    }
                    return "Cannot connect to destination host";
                }
                if (inner is System.Security.Authentication.AuthenticationException) return "Unable to complete SSL connection";
            }
            return "Cannot connect to destination host";
        }

        static bool IsLocalFile(string url, out string path)
        {
            path = null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.LocalPath : url.Substring(7);
                return true;
            }
            if (Path.IsPathRooted(url) && !url.Contains("://"))
            {
                path = url;
                return true;
            }
            return false;
        }

        void ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                Fail("Cannot connect to destination host");
                return;
            }
            var data = File.ReadAllBytes(path);
            Interlocked.Exchange(ref received, data.Length);
            responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (downloadHandler != null) downloadHandler.Receive(data, null);
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        // A form post: the data is URL-encoded, as Unity does.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var body = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData));
            var upload = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return Post(uri, multipartFormSections, GenerateBoundary());
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var upload = new UploadHandlerRaw(SerializeFormSections(multipartFormSections, boundary))
            {
                contentType = "multipart/form-data; boundary=" + Encoding.ASCII.GetString(boundary)
            };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            return Multipart.Serialize(multipartFormSections, boundary);
        }

        // 40 random ASCII letters and digits.
        public static byte[] GenerateBoundary()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var boundary = new byte[40];
            for (var i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[RandomNumberGenerator.GetInt32(chars.Length)];
            return boundary;
        }
    }
}
