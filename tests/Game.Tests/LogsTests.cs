using System.IO;
using System.Threading;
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
        // The upload reports through a callback; each check sleeps 1 ms, so 3000 checks wait at
        // least about 3 seconds.
        Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return result != null; }, 3000));

        Assert.StartsWith("Error: ", result);
        var logs = Path.Combine(dataPath, "daqlogs");
        // The first launch writes log0.
        Assert.True(File.Exists(Path.Combine(logs, "log0.log")));
        using (var zip = new ZipFile(Path.Combine(logs, "logs.zip")))
        using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("log0.log"))))
            Assert.Contains("Analytics {\"event\":\"Auth\",\"userId\":\"\",\"alias\":\"\"}", reader.ReadToEnd());

        // The next launch writes the next file and keeps the last one.
        Host.Relaunch(dataPath, () =>
        {
            Assert.True(File.Exists(Path.Combine(dataPath, "daqlogs", "log1.log")));
            // The previous launch's file ends with the quit that Relaunch made.
            Assert.Contains("Application.Quit", File.ReadAllText(Path.Combine(dataPath, "daqlogs", "log0.log")));
        });
    }

    // A battle played and left: its record, with the units hired in it, goes through Analytics to the Firehose client,
    // whose put fails (the service is not reachable), so the records stay in the stream's file for the next send.
    [Fact]
    public void ABattlesRecordWaitsInTheFirehoseFileForTheNextSend()
    {
        var dataPath = BattleTests.WinTheFirstBattle();
        // The records are read only after the quit, when the game has saved.
        Host.Quit();

        var records = File.ReadAllLines(Path.Combine(dataPath, "firehose", "analytics.log"));
        // Auth must be the first record of the stream.
        Assert.Equal("{\"event\":\"Auth\",\"userId\":\"\",\"alias\":\"\"}", records[0]);
        // Exactly one MissionStats record for mission 1.
        Assert.Single(records, r => r.StartsWith("{\"event\":\"MissionStats\",\"mission\":1,\"hiredUnits\":{\"h_naked\":"));
    }
}
