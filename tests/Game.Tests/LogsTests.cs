using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon;
using Headless;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class LogsTests
{
    // The analytics events go to the log, which LogCollector writes under persistentDataPath; the upload zips the files
    // and, with no server here, reports its error and keeps them.
    [Fact]
    public void AnalyticsEventsReachTheLogFilesThatTheUploadZips()
    {
        var dataPath = Host.StartToMap();
        string result = null;
        LogCollector.Instance.Upload(r => result = r);
        Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return result != null; }, 3000));

        Assert.StartsWith("Error: ", result);
        var logs = Path.Combine(dataPath, "daqlogs");
        Assert.True(File.Exists(Path.Combine(logs, "log0.log")));
        using (var zip = new ZipFile(Path.Combine(logs, "logs.zip")))
        using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("log0.log"))))
            Assert.Contains("Analytics {\"event\":\"Auth\",\"userId\":\"\",\"alias\":\"\"}", reader.ReadToEnd());

        // The next launch writes the next file and keeps the last one.
        Host.Relaunch(dataPath, () =>
        {
            Assert.True(File.Exists(Path.Combine(dataPath, "daqlogs", "log1.log")));
            Assert.Contains("Application.Quit", File.ReadAllText(Path.Combine(dataPath, "daqlogs", "log0.log")));
        });
    }

    // Firehose puts fail through the SDK's error path (the service is not reachable): retried once, and the records
    // stay in the stream's file to be sent later.
    [Fact]
    public void FirehoseKeepsTheRecordsThatItCouldNotPut()
    {
        var dataPath = Host.StartToMap();
        var log = new List<string>();
        var firehose = new AWSKinesisFirehose("key", "secret", "events", RegionEndpoint.GetBySystemName("eu-west-1"), AWSKinesisFirehose.LogLevel.Info, m => { lock (log) log.Add(m); });
        firehose.PutRecord("{\"event\":\"Auth\"}", true);
        Assert.True(SpinWait.SpinUntil(() => { lock (log) return log.Count(l => l.Contains("ConnectFailure")) == 2; }, 5000));
        firehose.Dispose();

        Assert.Contains("AWSKinesisFirehose.TryPutRecord, retrying", log);
        Assert.DoesNotContain(log, l => l.Contains("successfully put record"));
        Assert.Equal("{\"event\":\"Auth\"}\n", File.ReadAllText(Path.Combine(dataPath, "firehose", "events.log")));
    }
}
