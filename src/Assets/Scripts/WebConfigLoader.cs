/*
 * Loads the game's configuration into a fixed list of readers, trying sources in order: the online
 * config (or an AB-testing variant), then a saved backup on disk, then a config bundled with the
 * app. ApplyConfig starts the CoMain coroutine, which picks the sources, and each source is parsed
 * by ApplyRetrievedConfig into every reader. A successfully applied online config is saved as a
 * backup for later runs, and an unencrypted one is also written as an encrypted file. Progress is
 * reported through GetProgress while a web download is running.
 */
using System;
using System.Collections;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class WebConfigLoader
{
    public enum LoadOperation
    {
        None,
        InProgress,
        Success,
        Failed
    }

    public const string ConfigUrlUncrypted = "http://testcfg.config-host.example:8080/dat";
    private const string ConfigUrlCrypted = "http://config.config-host.example/DAZW/Android/{0}.cfg";

    /// <summary>
    /// The encrypted production download gets 10 seconds and the unencrypted test download gets 40;
    /// AB-testing downloads hard-code their own 10 seconds.
    /// </summary>
    private static readonly TimeSpan ConfigTimeoutUncrypted = TimeSpan.FromSeconds(40);
    private static readonly TimeSpan ConfigTimeoutCrypted = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The second constructor argument makes decoding throw on invalid bytes instead of
    /// substituting characters; no byte order mark is written.
    /// </summary>
    public static readonly UTF8Encoding UTF8NoBOM = new UTF8Encoding(false, true);
    /// <summary>
    /// Passed to Crypt.CryptStream when the unencrypted online config is re-saved in encrypted
    /// form.
    /// </summary>
    public const uint XorKey = 60689136u;

    /// <summary>
    /// The array order is the order in which LoadItems and PostLoadItems run for each config
    /// source.
    /// </summary>
    private WebConfigLoader()
    {
        readers = new CommonReader[]
        {
            MissionsStorage.Instance,
            UnitsManager.Instance,
            BattleParams.Instance,
            WebConfigParams.Instance,
            ItemStorage.Instance,
            RankStorage.Instance,
            UnitUpgradeManager.Instance,
            BattleItemUpgradeManager.Instance,
            Shop.Instance,
            ProductsManager.Instance,
            TipsManager.Instance,
            CarPartsManager.Instance,
            SellerManager.Instance,
            SetManager.Instance,
            XRayManager.Instance,
            BuffManager.Instance,
            BusCharacteristicsStorage.Instance,
            SellerLimits.Instance,
            TimeBoxes.Instance,
            TilesStorage.Instance,
            WeeklyEventManager.Config,
            DiscountsManager.Instance,
            RouletteManager.Instance,
            WeeklyEventRewardsDataReader.Instance,
            KTPlayManager.Instance,
            PVPRewards.Instance,
            DailyQuestManager.Instance
        };
    }

    public static WebConfigLoader Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Backup names include the short app version, so a backup saved by another app version is
    /// reported as not found.
    /// </summary>
    private string BackupConfigFileUncrypted
    {
        get { return string.Format("primarydata.{0}.json", Game.ApplicationVersionShort); }
    }

    private string BackupConfigFileCrypted
    {
        get { return string.Format("primarydata.{0}.cfg", Game.ApplicationVersionShort); }
    }

    private string BackupConfigFileABTesting
    {
        get { return string.Format("primarydata.{0}({1}).cfg", Game.ApplicationVersionShort, WebConfigABTest.Instance.ConfigName); }
    }


    /// <summary>
    /// Production builds, or a local setting, switch every source to the encrypted format; the
    /// bundled default then cannot be used.
    /// </summary>
    private bool IsUsingCryptedConfig()
    {
        return Game.IsProduction || Settings.Instance.LocalSave.UseProductionConfig;
    }

    /// <summary>
    /// A second call while loading or after success does nothing; after a Failed result the whole
    /// sequence can be started again.
    /// </summary>
    public void ApplyConfig(ConfigApplyingFinishedDelegate onConfigApplyingFinished)
    {
        if (configApplyStatus == LoadOperation.InProgress || configApplyStatus == LoadOperation.Success)
            return;

        configApplyStatus = LoadOperation.InProgress;
        maxProgress = 0f;

        Game.Instance.StartCoroutine(CoMain(onConfigApplyingFinished));
    }

    /// <summary>
    /// For the unencrypted format the bundled default is applied first as a check that it still
    /// parses. Online loading is skipped on WSA. If the primary config applies and an AB config URL
    /// is then obtained, the AB config is applied over it, and didApply is reset so the AB result
    /// decides. Backup and default are fallbacks tried only while nothing has applied. One frame is
    /// yielded before the status is set and the callback runs.
    /// </summary>
    private IEnumerator CoMain(ConfigApplyingFinishedDelegate onConfigApplyingFinished)
    {
        bool didApply = false;

        if (!IsUsingCryptedConfig() && !ReadAndApplyDefaultConfig(true))
        {
            Debug.LogWarning("Default config check failed. Ensure that 'Assets/Resources/primarydata.json' file is up to date!");
        }

        if (!Utils.Platform.IsWSA)
        {
            if (WebConfigABTest.Instance.IsABTestingActive)
            {
                yield return CoRetrieveAndApplyABConfig(delegate (bool b) { didApply = b; });
            }
            else
            {

                yield return CoRetrieveAndApplyPrimaryOnlineConfig(delegate (bool b) { didApply = b; });

                
                if (didApply && WebConfigABTest.Instance.NeedRequestABConfigUrl)
                {
                    yield return WebConfigABTest.Instance.CoRequestABTestingConfigUrl();

                    
                    if (WebConfigABTest.Instance.IsABTestingActive)
                    {
                        didApply = false;
                        yield return CoRetrieveAndApplyABConfig(delegate (bool b) { didApply = b; });
                    }
                }
            }
        }

        
        if (!didApply && ReadAndApplyBackupConfig(WebConfigABTest.Instance.IsABTestingActive))
        {
            Debug.LogFormat("Applied BACKUP {0}config", WebConfigABTest.Instance.IsABTestingActive ? "AB testing " : string.Empty);
            didApply = true;
        }

        if (!didApply && ReadAndApplyDefaultConfig(false))
        {
            Debug.Log("Applied DEFAULT config");
            didApply = true;
        }

        yield return null;

        configApplyStatus = didApply ? LoadOperation.Success : LoadOperation.Failed;

        onConfigApplyingFinished(didApply);
    }

    /// <summary>
    /// Reports true only when the download succeeded and every reader accepted it; only then is it
    /// saved as a backup.
    /// </summary>
    private IEnumerator CoRetrieveAndApplyPrimaryOnlineConfig(Action<bool> onComplete)
    {
        bool isOnlineConfigRetrieved = false;
        WebConfig.ConfigRetriever onlineRetriever = null;
        yield return CoRetrieveOnlineConfig(false, (b, r) =>
        {
            isOnlineConfigRetrieved = b;
            onlineRetriever = r;
        });

        if (!isOnlineConfigRetrieved)
        {
            Debug.LogWarning("Failed to retrieve online config");
            onComplete(false);
            yield break;
        }
        
        if (ApplyRetrievedConfig(onlineRetriever))
        {
            Debug.Log("Applied ONLINE config");
            MakeBackup(onlineRetriever, false);
            onComplete(true);
        }
        else
        {
            Debug.Log("Failed to apply online config");
            onComplete(false);
        }
    }

    /// <summary>
    /// Same flow as the primary path, but uses the AB-testing URL and saves under the AB backup
    /// name.
    /// </summary>
    private IEnumerator CoRetrieveAndApplyABConfig(Action<bool> onComplete)
    {
        bool isABConfigRetrieved = false;
        WebConfig.ConfigRetriever retriever = null;
        yield return CoRetrieveOnlineConfig(true, (b, r) =>
        {
            isABConfigRetrieved = b;
            retriever = r;
        });

        if (!isABConfigRetrieved)
        {
            Debug.LogWarning("Failed to retrieve AB testing config");
            onComplete(false);
            yield break;
        }

        if (ApplyRetrievedConfig(retriever))
        {
            Debug.Log("Applied AB testing config");
            MakeBackup(retriever, true);
            onComplete(true);
        }
        else
        {
            Debug.Log("Failed to apply AB testing config");
            onComplete(false);
        }
    }

    /// <summary>
    /// When downloads are disabled by the debug flag, this reports failure at once with a null
    /// retriever. Otherwise it polls once per frame until the retriever's callback sets
    /// isCompleted.
    /// </summary>
    private IEnumerator CoRetrieveOnlineConfig(bool isABTesting, Action<bool, WebConfig.ConfigRetriever> onComplete)
    {
        if (DebugDefines.SkipWebConfigDownload)
        {
            onComplete(false, null);
            yield break;
        }
            
        WebConfig.ConfigRetriever primaryRetriever = isABTesting ? CreateABTestingWebRetriever() : CreatePrimaryWebRetriever();
        // Exposed to GetProgress only for the duration of this download; maxProgress is reset so a
        // new download starts from zero.
        activeRetrieverWithProgress = primaryRetriever;
        maxProgress = 0f;

        bool isCompleted = false;
        var retrieveResult = WebConfig.ConfigRetriever.RetrieveResult.Failed;

        primaryRetriever.Retrieve(r =>
        {
            isCompleted = true;
            retrieveResult = r;
        });

        while (!isCompleted)
        {
            yield return null;
        }

        if (retrieveResult == WebConfig.ConfigRetriever.RetrieveResult.Failed)
        {
            // On a failed download, outside App Store builds, a blocking alert is shown at most
            // once per loader lifetime, and the coroutine waits until it is dismissed.
            if (!Game.IsAppStore && !didShowAlert)
            {
                bool clicked = false;
                didShowAlert = true;
                NativeAlertCallback cb = (b) => clicked = true;
                NativeAlert.Instance.Show("#Failed to retrieve online config", cb, null, null, false);
                while (!clicked)
                {
                    yield return null;
                }
            }
        }

        activeRetrieverWithProgress = null;
        // The retriever is passed back even on failure so the caller can apply or back it up.
        onComplete(retrieveResult == WebConfig.ConfigRetriever.RetrieveResult.Success, primaryRetriever);
    }

    private WebConfig.ConfigRetriever CreatePrimaryWebRetriever()
    {
        bool isCrypted;
        string url;
        TimeSpan timeout;

        if (IsUsingCryptedConfig())
        {
            isCrypted = true;
            url = string.Format(ConfigUrlCrypted, Game.ApplicationVersionShort);
            timeout = ConfigTimeoutCrypted;
        }
        else
        {
            isCrypted = false;
            url = ConfigUrlUncrypted;
            timeout = ConfigTimeoutUncrypted;
        }

        return WebConfig.ConfigRetriever.Create(WebConfig.Options.FromWebUrl(url, timeout, isCrypted));
    }

    private WebConfig.ConfigRetriever CreateABTestingWebRetriever()
    {
        string url = WebConfigABTest.Instance.Url;
        // AB-testing configs are always fetched as encrypted, whatever IsUsingCryptedConfig
        // returns.
        TimeSpan timeout = TimeSpan.FromSeconds(10);
        return WebConfig.ConfigRetriever.Create(WebConfig.Options.FromWebUrl(url, timeout, true));
    }

    /// <summary>
    /// Returns the highest value seen so progress never moves backwards within one download; for
    /// example, readings of 0.4 then 0.3 both return 0.4. After success it is fixed at 1.
    /// </summary>
    public float GetProgress()
    {
        if (configApplyStatus == LoadOperation.Success)
            return 1f;

        if (activeRetrieverWithProgress != null)
            return maxProgress = Math.Max(activeRetrieverWithProgress.Progress, maxProgress);

        return maxProgress;
    }

    /// <summary>
    /// An active AB test forces the encrypted AB backup file. On WSA the file is read from
    /// streaming assets, otherwise from the persistent data folder that MakeBackup writes to.
    /// </summary>
    private bool ReadAndApplyBackupConfig(bool isABTestingActive)
    {
        bool isCrypted;
        string backupFileName;

        if (isABTestingActive)
        {
            isCrypted = true;
            backupFileName = BackupConfigFileABTesting;
        }
        else
        {
            isCrypted = IsUsingCryptedConfig();
            backupFileName = isCrypted ? BackupConfigFileCrypted : BackupConfigFileUncrypted;
        }

        string path = Utils.Platform.IsWSA ? Application.streamingAssetsPath : Application.persistentDataPath;
        string backupFilePath = Path.Combine(path, backupFileName);

        var backupRetriever = WebConfig.ConfigRetriever.Create(WebConfig.Options.FromFilePath(backupFilePath, isCrypted));
        var rr = WebConfig.ConfigRetriever.RetrieveResult.Failed;
        // rr is read as soon as Retrieve returns, so if the callback has not run by then, rr keeps
        // Failed and the backup is treated as failed.
        backupRetriever.Retrieve(r => rr = r);

        if (rr == WebConfig.ConfigRetriever.RetrieveResult.NotFound)
        {
            Debug.Log("Backup config has not been downloaded yet for app version " + Game.ApplicationVersionShort);
            return false;
        }

        if (rr != WebConfig.ConfigRetriever.RetrieveResult.Success)
        {
            Debug.LogWarning("Failed to retrieve backup config.");
            return false;
        }

        if (ApplyRetrievedConfig(backupRetriever))
            return true;

        Debug.LogWarning("Failed to apply backup config.");
        return false;
    }

    /// <summary>
    /// ignoreABTesting lets CoMain's initial check run even during an AB test; as a final fallback
    /// the default is refused while AB testing is active.
    /// </summary>
    private bool ReadAndApplyDefaultConfig(bool ignoreABTesting)
    {
        if (IsUsingCryptedConfig())
        {
            Debug.Log("There is no default crypted config.");
            return false;
        }

        if (!ignoreABTesting && WebConfigABTest.Instance.IsABTestingActive)
        {
            Debug.Log("Not using default config when AB testing.");
            return false;
        }

        // Loads the bundled resource named primarydata through the same synchronous result check
        // as the backup.
        var defaultRetriever = WebConfig.ConfigRetriever.Create(WebConfig.Options.FromAssetPath("primarydata"));
        var rr = WebConfig.ConfigRetriever.RetrieveResult.Failed;
        defaultRetriever.Retrieve(r => rr = r);

        if (rr != WebConfig.ConfigRetriever.RetrieveResult.Success)
        {
            Debug.LogWarning("Failed to retrieve default config.");
            return false;
        }

        if (ApplyRetrievedConfig(defaultRetriever))
            return true;

        Debug.LogWarning("Failed to apply default config.");
        return false;
    }

    /// <summary>
    /// Works in three phases: every reader is cleared, then each reader tries to load from the
    /// whole dictionary, and readers that return false are kept as pending. Pending readers are
    /// then fed individual entries. Finally, PostLoadItems runs on the readers that loaded in the
    /// first phase. Any exception or unloaded entry returns false at once, leaving readers with
    /// whatever was loaded so far.
    /// </summary>
    private bool ApplyRetrievedConfig(WebConfig.ConfigRetriever retriever)
    {
        var rawConfig = retriever.Dictionary;
        if (rawConfig == null)
            return false;

        for (int i = 0; i < readers.Length; i++)
        {
            readers[i].ClearLoadedItems();
        }

        var completedReaders = new List<CommonReader>();
        var pendingReaders = new List<CommonReader>();

        foreach (var reader in readers)
        {
            try
            {
                if (!reader.LoadItems(rawConfig))
                {
                    pendingReaders.Add(reader);
                }
                else
                {
                    completedReaders.Add(reader);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("ParseConfigFromJson, reader.LoadItems exception: " + e);
                return false;
            }
        }

        // The prefix is the key up to and including its first underscore; for example "Unit_Tank"
        // gives "Unit_". It is matched against pending readers case-insensitively, and keys with
        // no matching pending reader are skipped.
        foreach (var kvp in rawConfig)
        {
            string prefix = kvp.Key.Substring(0, kvp.Key.IndexOf('_') + 1);

            var reader = pendingReaders.Find(r => string.Equals(r.ItemPrefix, prefix, StringComparison.OrdinalIgnoreCase));
            if (reader != null)
            {
                bool isLoaded = false;
                try
                {
                    isLoaded = reader.LoadItem(kvp.Key, kvp.Value);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("ParseConfigFromJson, reader.LoadItem exception: " + e);
                    return false;
                }

                // An entry claimed by a matching reader but not loaded fails the whole config.
                if (!isLoaded)
                {
                    Debug.LogWarning("did not load " + kvp.Key);
                    return false;
                }
            }
        }

        // PostLoadItems is called only on the readers that loaded in the first phase; readers
        // filled entry by entry are not called here.
        foreach (var reader in completedReaders)
        {
            try
            {
                reader.PostLoadItems();
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("PostLoadItems exception in {0}: {1}", reader, e);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Casts to ConfigRetrieverWeb, so any other retriever type makes this throw
    /// InvalidCastException. Encrypted sources are saved as the raw downloaded bytes. An
    /// unencrypted source is saved as indented JSON and also re-encoded by
    /// EncryptAndSaveConfigForProduction.
    /// </summary>
    private void MakeBackup(WebConfig.ConfigRetriever retriever, bool isABTestingRetriever)
    {
        var r = (WebConfig.ConfigRetrieverWeb)retriever;

        if (isABTestingRetriever)
        {
            MakeCryptedBackup(r.WWWBytes, true);
        }
        else if (!retriever.CurrentOptions.IsCrypted)
        {
            MakeUncryptedBackup(retriever.Json);
            EncryptAndSaveConfigForProduction(r);
        }
        else
        {
            MakeCryptedBackup(r.WWWBytes, false);
        }
    }

    /// <summary>
    /// FileMode.Create overwrites any earlier backup; failures are only logged, so the config
    /// already applied stays in effect.
    /// </summary>
    private void MakeUncryptedBackup(JObject json)
    {
        try
        {
            using (Stream stream = File.Open(Path.Combine(Application.persistentDataPath, BackupConfigFileUncrypted), FileMode.Create))
            using (TextWriter tr = new StreamWriter(stream, UTF8NoBOM))
            using (JsonWriter w = new JsonTextWriter(tr) { Formatting = Formatting.Indented })
                json.WriteTo(w);
        }
        catch (Exception ex)
        {
            Debug.LogError("MakeUncryptedBackup failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes the downloaded bytes unchanged, so the file can be read back with IsCrypted set to
    /// true.
    /// </summary>
    private void MakeCryptedBackup(byte[] cryptedBytes, bool isABTesting)
    {
        try
        {
            using (var ms = new MemoryStream(cryptedBytes))
            using (Stream stream = File.Open(Path.Combine(Application.persistentDataPath, isABTesting ? BackupConfigFileABTesting : BackupConfigFileCrypted), FileMode.Create))
                ms.WriteTo(stream);
        }
        catch (Exception ex)
        {
            Debug.LogError("MakeCryptedBackup failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Throws when given an encrypted retriever; MakeBackup calls it only in the unencrypted
    /// branch. The output file is named after the app version alone, matching the name used in the
    /// encrypted download URL.
    /// </summary>
    private void EncryptAndSaveConfigForProduction(WebConfig.ConfigRetrieverWeb retriever)
    {
        if (retriever.CurrentOptions.IsCrypted)
            throw new InvalidOperationException("retriever.CurrentOptions.IsCrypted");

        try
        {
            string filename = string.Format("{0}.cfg", Game.ApplicationVersionShort);

            using (Stream fileStream = File.Open(Path.Combine(Application.persistentDataPath, filename), FileMode.Create))
            {
                // Data passes through the chain from the JSON writer, through the text writer and
                // GZip at level 9, into the crypt stream keyed with XorKey, and then to the file.
                using (Stream cryptStream2 = new Crypt.CryptStream(fileStream, Crypt.CryptMode.Crypt, XorKey)) 
                using (GZipOutputStream gzipStream = new GZipOutputStream(cryptStream2))
                using (TextWriter tr = new StreamWriter(gzipStream, UTF8NoBOM))
                using (JsonWriter w = new JsonTextWriter(tr) { Formatting = Formatting.None })
                {
                    // Stops the GZip stream from closing the crypt stream when it is disposed; the
                    // crypt stream is disposed by its own using block.
                    gzipStream.IsStreamOwner = false;
                    gzipStream.SetLevel(9);
                    retriever.Json.WriteTo(w);
                }
                // Runs after the inner writers are disposed, so the logged length reflects
                // everything they wrote.
                Debug.Log(string.Format("EncryptAndSaveConfigForProduction, written file {0} ({1} bytes)", filename, fileStream.Length));
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("EncryptAndSaveConfigForProduction failed: " + ex.Message);
        }
    }


    public delegate void ConfigApplyingFinishedDelegate(bool isSuccess);

    private CommonReader[] readers;
    /// <summary>
    /// Non-null only while CoRetrieveOnlineConfig is waiting on a download.
    /// </summary>
    private WebConfig.ConfigRetriever activeRetrieverWithProgress;
    private bool didShowAlert;
    private float maxProgress;
    private LoadOperation configApplyStatus;

    private static WebConfigLoader instance = new WebConfigLoader();
}
