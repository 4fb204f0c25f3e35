/*
 * Collects Unity log messages from any thread into a locked queue, and a single worker thread
 * writes them to a small ring of log files under persistent data. On request, the worker zips
 * those files and uploads the archive with an HTTP PUT from a coroutine started on the main
 * thread. Two auto-reset events coordinate the threads: one wakes the worker for new messages,
 * upload requests or disposal, and the other holds the worker until the upload coroutine reports
 * back. Init must run first. Dispose signals both events and joins the worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class LogCollector : IDisposable
{
    private const string Url = "https://logs.example/prod/upload";
    private const string LogDirName = "daqlogs";
    private const string LogFileFormat = "log{0}.log";
    private const string ZipFilename = "logs.zip";
    /// <summary>
    /// Number of rotating file slots; the names run from log0.log to log3.log.
    /// </summary>
    private const int MaxCounter = 4;

    /// <summary>
    /// Created eagerly, but nothing is opened or started until Init.
    /// </summary>
    private static LogCollector instance = new LogCollector();

    private Thread workerThread;

    private object messagesLock = new object();
    private Queue<string> messagesQueue = new Queue<string>();
    /// <summary>
    /// Set by log handlers, Upload and Dispose. Several Sets before one wait collapse into a single
    /// wake, which is enough because each wake drains the whole queue.
    /// </summary>
    private AutoResetEvent waitHandle = new AutoResetEvent(false);
    /// <summary>
    /// Set by the upload coroutine's callback on the main thread, and by Dispose so that a blocked
    /// DoUpload can return.
    /// </summary>
    private AutoResetEvent waitHandleWWW = new AutoResetEvent(false);

    private string logDir;
    private string zipFilePath;
    private bool isLogging;
    /// <summary>
    /// Written by the caller of Upload and read by the worker, hence volatile.
    /// </summary>
    private volatile bool needUpload;
    private Action<string> onUploadComplete;

    /// <summary>
    /// Captured in Init on the calling thread so that the worker only reads a plain string.
    /// </summary>
    private string persistentDataPath;

    /// <summary>
    /// Used by the worker, which opens it lazily on the first write and closes it on exit. The
    /// upload coroutine also closes it after a successful upload, so the next write starts a fresh
    /// file.
    /// </summary>
    private StreamWriter fileWriter;
    private volatile bool disposed;

    public enum UploadResult
    {
        Success,
        Error,
        NoFiles
    }

    private LogCollector()
    {
    }

    public static LogCollector Instance
    {
        get
        {
            return instance;
        }
    }

    private string LogDirPath
    {
        get
        {
            // Depends on persistentDataPath, so this is only valid after Init; before that,
            // Path.Combine receives null and throws.
            return logDir ?? (logDir = Path.Combine(persistentDataPath, LogDirName));
        }
    }

    private string ZipFilePath
    {
        get
        {
            return zipFilePath ?? (zipFilePath = Path.Combine(LogDirPath, ZipFilename));
        }
    }

    public void Init()
    {
        // Repeated calls return here, so only one worker thread and one log handler ever exist;
        // app store builds never log.
        if (Game.IsAppStore || isLogging)
        {
            return;
        }

        isLogging = true;

        persistentDataPath = Application.persistentDataPath;

        if (!Directory.Exists(LogDirPath))
        {
            Directory.CreateDirectory(LogDirPath);
        }

        workerThread = new Thread(WorkerFunc);
        // A foreground thread is not ended with the application; only Dispose breaks its loop.
        workerThread.IsBackground = false;
        workerThread.Start();

        // The threaded event can fire on any thread, which is why messages pass through the locked
        // queue instead of being written directly.
        Application.logMessageReceivedThreaded += OnLogMessageReceived;

        Debug.Log("LogCollector.Init");
    }

    public void Dispose()
    {
        if (disposed || !isLogging)
        {
            return;
        }

        Debug.Log("LogCollector.Dispose...");

        // The flag is set before signalling, so the waking worker skips uploads and breaks out
        // after writing what is queued. Join then waits for that final write and CloseFile.
        disposed = true;
        waitHandle.Set();
        waitHandleWWW.Set();

        workerThread.Join();

        Debug.Log("LogCollector.Dispose done");
    }

    /// <summary>
    /// Only one callback is stored: a second call before the worker runs replaces the first. The
    /// callback is invoked on the main thread.
    /// </summary>
    public void Upload(Action<string> onComplete)
    {
        if (!isLogging)
        {
            onComplete("Error: not logging");
            return;
        }

        onUploadComplete = onComplete;
        needUpload = true;
        waitHandle.Set();
    }

    private string GetLogPath(int counter)
    {
        return Path.Combine(LogDirPath, string.Format(LogFileFormat, counter));
    }

    /// <summary>
    /// Returns the first missing slot counting from 0 and deletes the slot after it, leaving a gap
    /// after the newest file. For example, with log0 and log1 present, it returns log2.log and
    /// deletes log3.log if present.
    /// </summary>
    private string GetNextLogFilePath()
    {
        int counter = 0;
        string path;

        while (true)
        {
            path = GetLogPath(counter);

            if (!File.Exists(path))
            {
                break;
            }

            ++counter;

            if (counter == MaxCounter)
            {
                counter = 0;
                File.Delete(GetLogPath(0));
                break;
            }
        }

        string nextPath = GetLogPath((counter + 1) % MaxCounter);

        if (File.Exists(nextPath))
        {
            File.Delete(nextPath);
        }

        return path;
    }

    private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        string date = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");
        // Log-level entries carry no type tag, while others are prefixed with the type name, such
        // as Warning. Each entry is followed by its stack trace and a newline.
        string message = $"{date} {(type == LogType.Log ? string.Empty : (type.ToString() + ' '))}{logString}{Environment.NewLine}{stackTrace}{Environment.NewLine}";

        lock (messagesLock)
        {
            messagesQueue.Enqueue(message);
        }

        waitHandle.Set();
    }

    private void OnIOSLoggerLog(string message)
    {
        StackTrace trace = new StackTrace();
        OnLogMessageReceived(message, trace + Environment.NewLine, LogType.Log);
    }

    private void OpenFile()
    {
        if (fileWriter == null)
        {
            // Append mode with FileShare.Read allows DoUpload to read this file while it stays
            // open; DoUpload opens it with FileShare.ReadWrite.
            FileStream fileStream = File.Open(GetNextLogFilePath(), FileMode.Append, FileAccess.Write, FileShare.Read);
            fileWriter = new StreamWriter(fileStream);
        }
    }

    private void CloseFile()
    {
        if (fileWriter != null)
        {
            fileWriter.Dispose();
            fileWriter = null;
        }
    }

    private void WorkerFunc()
    {
        while (true)
        {
            waitHandle.WaitOne();

            // WRITE

            if (messagesQueue.Count > 0)
            {
                // The file is only opened when there is text to write, so a wake for an upload
                // alone creates no file.
                OpenFile();

                lock (messagesLock)
                {
                    while (messagesQueue.Count > 0)
                    {
                        // The queue is drained under the lock, so logging threads block on Enqueue
                        // while this write runs.
                        fileWriter.Write(messagesQueue.Dequeue());
                    }
                }
            }

            // UPLOAD
            if (needUpload && !disposed)
            {
                // Cleared before uploading, so an Upload call made during DoUpload sets it again.
                // Its Set leaves the event signalled, and that triggers another pass.
                needUpload = false;

                try
                {
                    // Exceptions are logged rather than ending the loop. That log line re-enters
                    // the queue and is written on the next wake.
                    DoUpload();
                }
                catch (Exception e)
                {
                    Debug.LogError("DoUpload exception: " + e);
                }
            }

            // The write step runs before this check, so messages queued before Dispose still reach
            // the file.
            if (disposed)
            {
                break;
            }
        }

        CloseFile();
    }

    private void DoUpload()
    {
        // The pattern becomes log*.log and matches every rotation slot.
        string[] files = Directory.GetFiles(LogDirPath, string.Format(LogFileFormat, "*"));

        if (files.Length == 0)
        {
            // Even when there is nothing to upload, the callback runs on the main thread, and the
            // worker blocks on this local event until it has run.
            AutoResetEvent evt = new AutoResetEvent(false);

            MainThreadQueue.Instance.BeginInvokeOnMainThread(() =>
            {
                if (onUploadComplete != null)
                {
                    onUploadComplete("Nothing to upload");
                    onUploadComplete = null;
                }

                evt.Set();
            });

            evt.WaitOne();
            return;
        }

        // Pushes the current file's buffered text to disk so that it is included in the archive.
        fileWriter.Flush();

        using (FileStream fsOut = new FileStream(ZipFilePath, FileMode.Create, FileAccess.Write))
        using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
        {
            zipStream.IsStreamOwner = true;
            zipStream.SetLevel(3);

            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);

                string entryName = ZipEntry.CleanName(Path.GetFileName(filename));
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime;
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                byte[] buffer = new byte[4096];

                // ReadWrite sharing is required because the current log file is still open for
                // writing.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(fs, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }

            zipStream.Close();
        }

        // The coroutine must be started on the main thread. If Dispose has run in the meantime,
        // nothing starts, and Dispose's Set releases the wait below.
        MainThreadQueue.Instance.BeginInvokeOnMainThread(() =>
        {
            if (disposed)
            {
                return;
            }

            Game.Instance.StartCoroutine(CoUpload((string message) =>
            {
                if (onUploadComplete != null)
                {
                    onUploadComplete(message);
                    onUploadComplete = null;
                }

                waitHandleWWW.Set();
            }));
        });

        // While the worker blocks here, log writing pauses and messages pile up in the queue until
        // the callback or Dispose sets the handle.
        waitHandleWWW.WaitOne();
    }

    private IEnumerator CoUpload(Action<string> onComplete)
    {
        string playerId = Leaderboards.LeaderboardService.Instance.PlayerId;

        if (string.IsNullOrEmpty(playerId))
        {
            playerId = "none";
        }

        // The name combines local time, platform and player id, using none when the id is missing,
        // so it ends in, for example, _Android_none.zip.
        string serverFilename = string.Format("{0:yyyy.MM.dd HH-mm-ss}_{1}_{2}.zip", DateTime.Now, Application.platform, playerId);
        string serverUrl = Url + "/" + serverFilename;

        using (UnityWebRequest request = new UnityWebRequest(serverUrl, "PUT"))
        {
            request.SetRequestHeader("Content-Type", "application/zip");

            // Reads the field, which DoUpload filled through ZipFilePath before scheduling this
            // coroutine.
            byte[] data = File.ReadAllBytes(zipFilePath);
            request.uploadHandler = new UploadHandlerRaw(data);
            request.useHttpContinue = true;

            yield return request.SendWebRequest();

            // Any code other than 200 counts as a failure, including other 2xx codes.
            bool isError = request.isNetworkError || (request.responseCode != 200);
            string error = request.responseCode != 200 ? "code " + request.responseCode : request.error;

            // On success, the writer is closed and the directory, including the zip, is recreated
            // empty, so the worker's next write opens log0.log.
            if (!isError)
            {
                CloseFile();
                Directory.Delete(LogDirPath, true);
                Directory.CreateDirectory(LogDirPath);
            }

            if (isError)
            {
                onComplete("Error: " + error);
            }
            else
            {
                onComplete("Success");
            }
        }
    }
}
