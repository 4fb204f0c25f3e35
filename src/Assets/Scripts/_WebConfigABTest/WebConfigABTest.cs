/*
 * Decides whether this install joins a web-config A/B test and remembers the answer.
 * NeedRequestABConfigUrl gates the request; CoRequestABTestingConfigUrl posts the app version to a
 * backend and stores the returned config url and name, or a null url on any failure, through
 * SaveCheckResult. The result lives in LocalSaveData, loaded lazily from the local save and
 * written back by OnSave; every stored value is tied to the app version it was checked under, so a
 * new version starts with no test.
 */
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.Networking;

public class WebConfigABTest : ISaveable
{
    private const string BackendUrlDev = "https://abconfig.example/dev/ab-config";
    private const string BackendUrlProduction = "https://abconfig.example/prod/ab-config";

    /// <summary>
    /// Loads itself in the constructor from SaveGameService's local loader, not from a loader
    /// passed in; Url and ConfigName are read only when the saved version equals the current short
    /// app version, otherwise they start empty.
    /// </summary>
    private class LocalSaveData
    {
        public string LastCheckedAppVersion { get; set; }
        public string Url { get; set; }
        public string ConfigName { get; set; }

        public LocalSaveData()
        {
            this.OnLoad(SaveGameService.Instance.LocalLoader);
        }

        private void OnLoad(ILoader loaderLocal)
        {
            LastCheckedAppVersion = loaderLocal.LoadItem<string>("WebConfigABTest.LastCheckedAppVersion", string.Empty);
            if (string.Equals(LastCheckedAppVersion, Game.ApplicationVersionShort))
            {
                Url = loaderLocal.LoadItem<string>("WebConfigABTest.Url", string.Empty);
                ConfigName = loaderLocal.LoadItem<string>("WebConfigABTest.ConfigName", string.Empty);
            }
            else
            {
                Url = string.Empty;
                ConfigName = string.Empty;
            }
        }

        public void OnSave(ISaver saverLocal)
        {
            saverLocal.SaveItem("WebConfigABTest.LastCheckedAppVersion", LastCheckedAppVersion);
            // Empty or null url and name are skipped, while the version is always written.
            if (!string.IsNullOrEmpty(Url))
            {
                saverLocal.SaveItem("WebConfigABTest.Url", Url);
            }
            if (!string.IsNullOrEmpty(ConfigName))
            {
                saverLocal.SaveItem("WebConfigABTest.ConfigName", ConfigName);
            }
        }
    }

    public class WWWRequestData
    {
        [JsonProperty(Required = Required.Always, PropertyName = "appVersion")]
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// Single shared instance; the private constructor keeps others from being made.
    /// </summary>
    public static readonly WebConfigABTest Instance = new WebConfigABTest();

    private WebConfigABTest()
    {
    }

    private LocalSaveData localSave;

    /// <summary>
    /// Creates the save data on first access, so any property below may trigger the load.
    /// </summary>
    private LocalSaveData LocalSave { get { return LoadLocalSave(); } }
    private string BackendUrl { get { return Game.IsAppStore ? BackendUrlProduction : BackendUrlDev; } }
    public string Url { get { return LocalSave.Url; } }
    public string ConfigName { get { return LocalSave.ConfigName; } }

    public bool IsABTestingActive
    {
        // A url saved under an older app version does not count, matching the version check in
        // LocalSaveData.
        get { return !string.IsNullOrEmpty(LocalSave.Url) && string.Equals(LocalSave.LastCheckedAppVersion, Game.ApplicationVersionShort); }
    }

    /// <summary>
    /// True only for an app store build, on first launch, with a nonzero chance that wins a roll:
    /// chance is a percentage, so 25 means a request when Random.Range(0, 100) falls below 25,
    /// about one time in four.
    /// </summary>
    public bool NeedRequestABConfigUrl
    {
        get
        {
            if (!Game.IsAppStore)
            {
                return false;
            }

            if (WebConfigParams.Instance.WebConfigABTestChance == 0)
            {
                return false;
            }

            if (!SaveGameService.Instance.IsFirstLaunch)
            {
                Debug.Log("NeedRequestABConfigUrl, not first launch");
                return false;
            }

            var chance = WebConfigParams.Instance.WebConfigABTestChance;
            var need = chance > UnityEngine.Random.Range(0f, 100f);
            Debug.LogFormat("NeedRequestABConfigUrl, chance is {0}%, {1}", chance, need ? "need request" : "no need to request");
            return need;
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Once created, the save data is kept, so later OnLoad calls do not reread it.
        LoadLocalSave();
    }

    private LocalSaveData LoadLocalSave()
    {
        return localSave ?? (localSave = new LocalSaveData());
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        LocalSave.OnSave(saverLocal);
    }

    public IEnumerator CoRequestABTestingConfigUrl()
    {
        var requestData = new WWWRequestData
        {
            AppVersion = Game.ApplicationVersionShort
        };

        var request = JsonConvert.SerializeObject(requestData, Formatting.None);
        byte[] postData = Encoding.UTF8.GetBytes(request);

        byte[] bytes;
        using (var www = new UnityWebRequest(BackendUrl, UnityWebRequest.kHttpVerbPOST,
            new DownloadHandlerBuffer(), new UploadHandlerRaw(postData) { contentType = "application/json" }))
        {
            yield return www.SendWebRequest();
            // Anything other than a 200 with no HTTP or network error counts as a failed check.
            if (www.isHttpError || www.isNetworkError || www.responseCode != 200)
            {
                Debug.LogWarningFormat("CoRequestABTestingConfigUrl error code {0} {1}; text: {2}",
                    www.responseCode, www.error, www.downloadHandler.text);
                SaveCheckResult(null);
                yield break;
            }

            // The body is taken before the request is disposed at the end of the using block,
            // since parsing happens afterwards.
            bytes = www.downloadHandler.data;
        }

        JObject json;
        try
        {
            string wwwText = Encoding.UTF8.GetString(bytes);
            // JObject.Parse throws when the text is not a JSON object, which is logged and
            // recorded as a failed check.
            json = JObject.Parse(wwwText);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl exception: " + e);
            SaveCheckResult(null);
            yield break;
        }

        string url;
        string configName;
        if (!ParseJson(json, out url, out configName))
        {
            SaveCheckResult(null);
            yield break;
        }

        SaveCheckResult(url, configName);
    }

    /// <summary>
    /// Expects {"url": ..., "name": ...} with both values JSON strings; a missing key or a number
    /// such as "url": 5 makes it return false.
    /// </summary>
    private bool ParseJson(JObject json, out string url, out string configName)
    {
        url = null;
        configName = null;

        JToken token;

        if(json.TryGetValue("url", out token) && token.Type == JTokenType.String)
        {
            url = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, url");
            return false;
        }

        if (json.TryGetValue("name", out token) && token.Type == JTokenType.String)
        {
            configName = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, name");
            return false;
        }

        Debug.LogFormat("CoRequestABTestingConfigUrl ok, url={0}, name={1}", url, configName);
        return true;
    }

    /// <summary>
    /// Stamps the current app version even on failure, so a failed check is remembered as checked
    /// with no url and IsABTestingActive stays false.
    /// </summary>
    private void SaveCheckResult(string url, string configName = null)
    {
        LocalSave.Url = url;
        LocalSave.ConfigName = configName;
        LocalSave.LastCheckedAppVersion = Game.ApplicationVersionShort;
    }
}
