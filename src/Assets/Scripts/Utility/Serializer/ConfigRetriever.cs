/*
 * Loads a JSON configuration from a web URL, a file on disk or a Resources text asset, chosen by
 * the Location of the Options passed to Create. A caller gets a retriever from Create, then calls
 * Retrieve with a callback that receives Success, Failed or NotFound; on Success the parsed object
 * is in Json. Each subclass obtains bytes or a stream and hands it to GetJsonFromStream, which
 * decrypts and gunzips the data first when IsCrypted is set, then parses UTF-8 text. The
 * Dictionary property turns Json into dictionaries on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.GZip;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace WebConfig
{
    // This class can retrieve json from web url, embedded to game file or embedded to disc file
    // Files can be encrypted or just plaintext - the options tell which
    public abstract class ConfigRetriever
    {
        protected ConfigRetriever(Options options)
        {
            CurrentOptions = options;
        }

        public Options CurrentOptions { get; private set; }
        public JObject Json { get; protected set; }

        /// <summary>
        /// Cache for Dictionary; while Json is still null the getter returns null without caching
        /// it, so reading it before Retrieve finishes does not block a later conversion.
        /// </summary>
        private Dictionary<string, object> dictionary;

        public Dictionary<string, object> Dictionary
        {
            get { return dictionary ?? (dictionary = GetDictionary(Json)); }
        }

        /// <summary>
        /// Download progress from 0 to 1; the file and asset retrievers report 0 at all times.
        /// </summary>
        public abstract float Progress { get; }

        public enum RetrieveResult
        {
            Success,
            Failed,
            NotFound
        };

        /// <summary>
        /// Maps each Location to its retriever subclass; an enum value outside the three known ones
        /// throws InvalidOperationException.
        /// </summary>
        public static ConfigRetriever Create(Options options)
        {
            switch (options.Location)
            {
                case Options.LocationEnum.Web:
                    return new ConfigRetrieverWeb(options);

                case Options.LocationEnum.File:
                    return new ConfigRetrieverFile(options);

                case Options.LocationEnum.Asset:
                    return new ConfigRetrieverAsset(options);

                default:
                    throw new InvalidOperationException(options.Location.ToString());
            }
        }

        /// <summary>
        /// The file and asset versions invoke onComplete before returning; the web version invokes
        /// it later from a coroutine.
        /// </summary>
        public abstract void Retrieve(Action<RetrieveResult> onComplete);

        /// <summary>
        /// Wraps the bytes in a MemoryStream; any exception is logged and gives null, so callers
        /// see a null Json rather than an error.
        /// </summary>
        protected JObject GetJsonFromBytes(byte[] bytes, bool isCrypted)
        {
            try
            {
                JObject json = null;
                using (var downloadedStream = new MemoryStream(bytes))
                {
                    json = GetJsonFromStream(downloadedStream, isCrypted);
                }

                return json;
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromBytes error: " + e.Message);
                return null;
            }
        }

        protected JObject GetJsonFromStream(Stream stream, bool isCrypted)
        {
            if (isCrypted)
            {
                return GetJsonFromCryptedStream(stream);
            }

            return GetJsonFromUncryptedStream(stream);
        }

        /// <summary>
        /// Decrypted data feeds a GZip reader, so the stored form is gzip-compressed JSON that was
        /// then encrypted. IsStreamOwner is false so disposing the GZip reader leaves closing
        /// cryptStream to its own using block. Errors are logged and give null.
        /// </summary>
        private JObject GetJsonFromCryptedStream(Stream cryptedStream)
        {
            JObject json = null;

            try
            {
                using (Stream cryptStream = new Crypt.CryptStream(cryptedStream, Crypt.CryptMode.Decrypt, 60689136ul))
                {
                    using (GZipInputStream zipStream = new GZipInputStream(cryptStream)
                    {
                        IsStreamOwner = false
                    })
                    {
                        json = GetJsonFromUncryptedStream(zipStream);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromCryptedStream error: " + e.Message);
            }
            return json;
        }

        private JObject GetJsonFromUncryptedStream(Stream uncryptedStream)
        {
            JObject json = null;

            try
            {
                using (var reader = new StreamReader(uncryptedStream, Encoding.UTF8))
                {
                    using (JsonReader jReader = new JsonTextReader(reader))
                    {
                        // The cast requires the top-level value to be an object: an array or empty
                        // input throws, which is caught below and yields null.
                        json = (JObject) JToken.ReadFrom(jReader);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromUncryptedStream error: " + e.Message);
            }
            return json;
        }

        /// <summary>
        /// Converts the top-level object into a dictionary, and any value that is itself an object
        /// into a dictionary one level deeper; values below that are left as ToObject produced
        /// them. For example {"a":1,"b":{"c":2}} gives a → 1 and b → a dictionary holding c → 2. A
        /// failure on any entry logs and returns null for the whole result.
        /// </summary>
        private Dictionary<string, object> GetDictionary(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            var dict = json.ToObject<Dictionary<string, object>>();
            var convertedResult = new Dictionary<string, object>();

            foreach (var item in dict)
            {
                try
                {
                    if (!(item.Value is JObject))
                    {
                        convertedResult.Add(item.Key, item.Value);
                    }
                    else
                    {
                        var hashMap = ((JObject)item.Value).ToObject<Dictionary<string, object>>();
                        convertedResult.Add(item.Key, hashMap);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("GetDictionary " + e);
                    return null;
                }
            }

            return convertedResult;
        }
    }

    public class ConfigRetrieverAsset : ConfigRetriever
    {
        public ConfigRetrieverAsset(Options options) : base(options)
        {
        }

        public override float Progress
        {
            get { return 0f; }
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            // Resources.Load takes a path relative to a Resources folder, without file extension.
            var asset = Resources.Load(CurrentOptions.Address) as TextAsset;
            if (asset == null)
            {
                Debug.LogWarning("Missing TextAsset 'primarydata'");
                onComplete(RetrieveResult.Failed);
                return;
            }

            try
            {
                Json = GetJsonFromBytes(asset.bytes, CurrentOptions.IsCrypted);
            }
            catch (Exception e)
            {
                Debug.LogWarning("ConfigRetrieverAsset.Retrieve exception: " + e.Message);
            }
            // Json is null both when parsing failed and when an exception was caught here, so both
            // report Failed.
            onComplete(Json == null ? RetrieveResult.Failed : RetrieveResult.Success);
        }
    }

    public class ConfigRetrieverFile : ConfigRetriever
    {
        public ConfigRetrieverFile(Options options) : base(options)
        {
        }

        public override float Progress
        {
            get { return 0f; }
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            try
            {
                using (var stream = File.OpenRead(CurrentOptions.Address))
                {
                    Json = GetJsonFromStream(stream, CurrentOptions.IsCrypted);
                }
            }
            catch (FileNotFoundException)
            {
                onComplete(RetrieveResult.NotFound);
                return;
            }
            catch (Exception e)
            {
                Debug.LogWarning("ConfigRetrieverFile.Retrieve exception: " + e);
                onComplete(RetrieveResult.Failed);
                return;
            }

            onComplete(Json == null ? RetrieveResult.Failed : RetrieveResult.Success);
        }
    }

    public class ConfigRetrieverWeb : ConfigRetriever
    {
        /// <summary>
        /// Non-null while a download is in flight; Retrieve uses it to refuse a second concurrent
        /// start.
        /// </summary>
        private UnityEngine.Networking.UnityWebRequest request;
        /// <summary>
        /// Set once the coroutine ends, whether the download succeeded or failed, so Progress then
        /// reports 1.
        /// </summary>
        private bool done;

        public ConfigRetrieverWeb(Options options) : base(options)
        {
        }

        // YOU SHOULD SAVE THE RAW BYTES (WWWBytes)
        public byte[] WWWBytes { get; private set; }

        public override float Progress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }

                if (request != null)
                {
                    return request.downloadProgress;
                }

                return 0f;
            }
        }

        /// <summary>
        /// Rebuilds the object with keys in the default string sort order, recursing into nested
        /// objects but not into arrays; e.g. {"b":1,"a":{"d":2,"c":3}} becomes
        /// {"a":{"c":3,"d":2},"b":1}.
        /// </summary>
        public static JObject SortJson(JObject json)
        {
            IDictionary<string, JToken> dict = (JObject)json;
            List<string> keys = new List<string>(dict.Keys);
            keys.Sort();
            json = new JObject();
            foreach (string key in keys)
            {
                JToken val = dict[key];
                if (val.Type == JTokenType.Object)
                {
                    val = SortJson((JObject)val);
                }
                json.Add(key, val);
            }
            return json;
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            if (request != null)
            {
                throw new InvalidOperationException("www != null");
            }

            // The coroutine runs on Game.Instance, so that object must exist and stay active until
            // the download ends.
            Game.Instance.StartCoroutine(CoRetrieve(onComplete));
        }

        private System.Collections.IEnumerator CoRetrieve(Action<RetrieveResult> onComplete)
        {
            request = new UnityEngine.Networking.UnityWebRequest(CurrentOptions.Address, 
                UnityEngine.Networking.UnityWebRequest.kHttpVerbGET, 
                new UnityEngine.Networking.DownloadHandlerBuffer(),
                null);

            using (var www = request)
            {
                // UnityWebRequest takes whole seconds; Math.Round uses banker's rounding, so 2.5 s
                // becomes 2 and 3.5 s becomes 4, and a zero TimeSpan gives 0, which the request
                // treats as no timeout.
                www.timeout = (int) Math.Round(CurrentOptions.DownloadTimeout.TotalSeconds);
                yield return www.SendWebRequest();

                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogWarningFormat("failed to load online config, code {0}, error: {1}",
                        www.responseCode, www.error);
                    onComplete(RetrieveResult.Failed);
                }
                else
                {
                    // The raw bytes are kept apart from the parsed Json so callers can store the
                    // response as downloaded.
                    WWWBytes = www.downloadHandler.data;
                    Json = GetJsonFromBytes(WWWBytes, CurrentOptions.IsCrypted);
                    if (!CurrentOptions.IsCrypted && Json != null)
                    {
                        // Only plain responses are sorted, giving a key order independent of the
                        // server's.
                        Json = SortJson(Json);
                    }
                    onComplete(Json == null ? RetrieveResult.Failed : RetrieveResult.Success);
                }
            }
            // Clearing request lets Retrieve be called again; done stays true from here on.
            request = null;
            done = true;
        }
    }
}
