/*
 * Buffers newline-terminated text records, saves them to a log file for each stream, and uploads
 * that file to an AWS Kinesis Firehose delivery stream in chunks of at most PutRecordSizeLimit
 * bytes. PutRecord appends to an in-memory buffer and signals an auto-reset event. A dedicated
 * worker thread wakes on it, moves the buffer into the file and, at most once per SendTimeInterval
 * unless forced, sends the file one chunk at a time, waiting on a manual-reset event for each
 * asynchronous put. Dispose and iOS background-task expiry interrupt that wait through shared
 * flags, and a generation counter makes late callbacks harmless.
 */
using System;
using System.IO;
using System.Threading;
using Amazon;
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;
using UnityEngine;

public class AWSKinesisFirehose : IDisposable
{
    /// <summary>
    /// The largest chunk read from the file for one Firehose record, in bytes; each chunk is then
    /// cut back to its last newline.
    /// </summary>
    private const int PutRecordSizeLimit = 1024000;
    private const byte NewlineByte = (byte) '\n';
    private static readonly TimeSpan SendTimeInterval = TimeSpan.FromMinutes(1);
    // AWS Firehose has 10 <> 200 MB limit on open files, let's set 64 MB limit as the safest value (AWS max file size is 128 MB)
    private const int MaxFileSize = 64 * 1024 * 1024;

    /// <summary>
    /// Levels are ordered, so a message is logged when the configured level is at or below the
    /// message's level; None suppresses every message.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warnings,
        None
    }

    /// <summary>
    /// Shared by the worker and the put callback under putRecordStateLock; InProgress is the only
    /// state that the callback, Dispose or expiry act on.
    /// </summary>
    private enum PutRecordState
    {
        Idle,
        InProgress,
        FinishedWithSuccess,
        FinishedWithFailure,
        Interrupted
    }

    private string deliveryStreamName;
    private LogLevel logLevel;
    private Action<string> logger;

    private string filePath;
    private string truncatedFilePath;

    private IAmazonKinesisFirehose kinesisClient;

    private DateTime lastSendDate;
    /// <summary>
    /// Set from other threads (PutRecord with force, entering background); the worker consumes it
    /// by resetting lastSendDate so that the next IsTimeToSend passes.
    /// </summary>
    private volatile bool forceNextSend;

    private object recordsBufferLock = new object();
    private MemoryStream recordsBuffer;

    /// <summary>
    /// Auto-reset: several Set calls made before the worker waits collapse into one wake-up, and
    /// each wake-up drains the whole buffer.
    /// </summary>
    private AutoResetEvent recordsBufferFilledEvent = new AutoResetEvent(false);
    private Thread workerThread;

    private object putRecordStateLock = new object();
    private volatile PutRecordState putRecordState;
    /// <summary>
    /// Manual-reset, so a Set from Dispose or expiry is still seen even if it happens before the
    /// worker reaches WaitOne; it is Reset just before each new put.
    /// </summary>
    private ManualResetEvent putFinishedEvent = new ManualResetEvent(false);
    /// <summary>
    /// Incremented for every send, so a callback from an earlier, interrupted put cannot mark a
    /// newer put as finished.
    /// </summary>
    private int putRecordGeneration;

    private object iosBackgroundTaskLock = new object();
    /// <summary>
    /// Non-null while an iOS background task is active; this is the only marker the worker uses to
    /// notice one.
    /// </summary>
    private Action endIosBackgroundTask;
    private volatile bool isFinalizingExpiringIosBackgroundTask;

    private volatile bool isDisposed;

    public AWSKinesisFirehose(string accessKeyId, string secretAccessKey,
        string deliveryStreamName, RegionEndpoint region, LogLevel logLevel = LogLevel.Info, Action<string> logger = null)
    {
        this.deliveryStreamName = deliveryStreamName;
        this.logLevel = logLevel;
        this.logger = logger;

        // Also sets filePath and truncatedFilePath, which the worker reads as soon as it starts
        // below.
        CreateDir();
        lastSendDate = DateTime.MinValue;
        recordsBuffer = new MemoryStream();

        var credentials = new Amazon.SecurityToken.Model.Credentials
        { AccessKeyId = accessKeyId, SecretAccessKey = secretAccessKey };
        kinesisClient = new AmazonKinesisFirehoseClient(credentials, region);

        workerThread = new Thread(WorkerFunc);
        // A foreground thread whose loop exits only after Dispose sets isDisposed.
        workerThread.IsBackground = false;
        workerThread.Start();
    }

    /// <summary>
    /// The order matters. The flag is set before waking the worker so the woken loop sees it. A put
    /// that is still waiting is released so the worker does not hang until the network replies. The
    /// client is disposed only after Join, so the worker never uses it afterwards. Records still in
    /// memory are written to the file by the worker's last pass rather than sent.
    /// </summary>
    public void Dispose()
    {
        if (isDisposed)
            return;

        isDisposed = true;

        recordsBufferFilledEvent.Set();

        lock (putRecordStateLock)
        {
            if (putRecordState == PutRecordState.InProgress)
                putFinishedEvent.Set();
        }

        workerThread.Join();

        kinesisClient.Dispose();
    }

    private void CreateDir()
    {
        string dirName = Path.Combine(Application.persistentDataPath, "firehose");
        string fileName = deliveryStreamName + ".log";
        filePath = Path.Combine(dirName, fileName);
        truncatedFilePath = filePath + ".bak";
        try
        {
            Directory.CreateDirectory(dirName);
        }
        catch (Exception e)
        {
            LogWarning("AWSKinesisFirehose failed to create dir. " + e);
        }
    }

    public delegate void OnBackgroundTaskExpiring();
    /// <summary>
    /// Starts at most one background task at a time. It stores the end callback, begins the
    /// platform task with the expiry handler, forces the next send past the interval and wakes the
    /// worker. A call made while a task is already stored is ignored.
    /// </summary>
    public void OnIosApplicationDidEnterBackground(
        Action<OnBackgroundTaskExpiring> beginIosBackgroundTask,
        Action endIosBackgroundTask)
    {
        bool invoked = false;
        lock (iosBackgroundTaskLock)
        {
            if (this.endIosBackgroundTask == null)
            {
                invoked = true;
                this.endIosBackgroundTask = endIosBackgroundTask;
                beginIosBackgroundTask(OnIosApplicationBackgroundTaskExpiring);
                forceNextSend = true;
                LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, recordsBufferFilledEvent.Set");
                recordsBufferFilledEvent.Set();
            }
        }

        if (invoked)
            LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, started background task");
        else
            LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, ignoring");
    }

    /// <summary>
    /// Raising isFinalizingExpiringIosBackgroundTask stops the SendToServer loop and prevents a new
    /// put. Releasing putFinishedEvent lets a waiting worker return so it can end the task.
    /// </summary>
    private void OnIosApplicationBackgroundTaskExpiring()
    {
        LogWarning("AWSKinesisFirehose.OnIosApplicationBackgroundTaskExpiring start");
        lock (iosBackgroundTaskLock)
        {
            if (endIosBackgroundTask != null)
            {
                isFinalizingExpiringIosBackgroundTask = true;
                lock (putRecordStateLock)
                {
                    if (putRecordState == PutRecordState.InProgress)
                        putFinishedEvent.Set();
                }
            }
        }
        LogWarning("AWSKinesisFirehose.OnIosApplicationBackgroundTaskExpiring end");
    }

    /// <summary>
    /// Invokes and clears the stored end callback under the lock and also clears the expiry flag so
    /// later sends are allowed again; it does nothing when no task is stored.
    /// </summary>
    private void EndIosBackgroundTask()
    {
        lock (iosBackgroundTaskLock)
        {
            if (endIosBackgroundTask != null)
            {
                if (isFinalizingExpiringIosBackgroundTask)
                {
                    LogWarning("AWSKinesisFirehose setting isFinalizingExpiringIosBackgroundTask false");
                    isFinalizingExpiringIosBackgroundTask = false;
                }
                LogDebug("AWSKinesisFirehose ending background task");
                endIosBackgroundTask.Invoke();
                LogDebug("AWSKinesisFirehose ended background task");
                endIosBackgroundTask = null;
            }
        }
    }

    /// <summary>
    /// Only wakes the worker; lastSendDate is kept, so that pass sends only if the interval has
    /// elapsed.
    /// </summary>
    public void OnApplicationResumed()
    {
        LogDebug("AWSKinesisFirehose OnApplicationResumed, recordsBufferFilledEvent.Set");
        recordsBufferFilledEvent.Set();
    }

    /// <summary>
    /// Null or empty records are ignored. Each record is UTF-8 encoded with a trailing newline,
    /// which the sender uses to cut chunks at record boundaries. Passing setEvent false queues
    /// records without waking the worker, and force makes the next pass ignore the send interval.
    /// </summary>
    public void PutRecord(string record, bool force = false, bool setEvent = true)
    {
        if (string.IsNullOrEmpty(record))
            return;

        var bytes = System.Text.Encoding.UTF8.GetBytes(record + '\n');
        lock (recordsBufferLock)
        {
            recordsBuffer.Write(bytes, 0, bytes.Length);
        }
        if (force)
            forceNextSend = true;

        if (setEvent)
        {
            LogDebug("AWSKinesisFirehose PutRecord, recordsBufferFilledEvent.Set");
            recordsBufferFilledEvent.Set();
        }
    }

    /// <summary>
    /// Each wake-up first writes the memory buffer to the file, so records are saved even when no
    /// send happens. While a background task is active, the loop runs one send pass and then
    /// signals itself; the next iteration only writes the buffer and ends the task without sending
    /// again.
    /// </summary>
    private void WorkerFunc()
    {
        // Send existing file on the first start
        SendToServer();

        bool isIosBackgroundTaskRunning = false;
        bool isIosBackgroundTaskFinished = false;
        while (true)
        {
            LogDebug("recordsBufferFilledEvent.WaitOne...");
            recordsBufferFilledEvent.WaitOne();
            LogDebug("recordsBufferFilledEvent.WaitOne passed");

            // A task is noticed only when the worker wakes; OnIosApplicationDidEnterBackground
            // stores the end callback before calling Set, so this check sees it.
            if (!isIosBackgroundTaskRunning)
            {
                lock (iosBackgroundTaskLock)
                {
                    if (this.endIosBackgroundTask != null)
                    {
                        isIosBackgroundTaskRunning = true;
                        isIosBackgroundTaskFinished = false;
                    }
                }
            }

            if (forceNextSend)
            {
                forceNextSend = false;
                // MinValue makes the elapsed time huge, so IsTimeToSend returns true in this pass.
                lastSendDate = DateTime.MinValue;
            }

            WriteBufferToFile();

            // Checked after the write, so a disposing worker still saves the buffered records to
            // the file.
            if (isDisposed)
                break;

            if (isIosBackgroundTaskRunning)
            {
                if (isIosBackgroundTaskFinished)
                {
                    EndIosBackgroundTask();
                    isIosBackgroundTaskRunning = false;
                    continue;
                }
            }

            SendToServer();

            if (isIosBackgroundTaskRunning)
            {
                isIosBackgroundTaskFinished = true;
                // The self-signal guarantees one more iteration that ends the task, even if no
                // caller wakes the worker.
                recordsBufferFilledEvent.Set();
            }
        }

        EndIosBackgroundTask();

        Log("AWSKinesisFirehose worker thread exited");
    }

    /// <summary>
    /// Swaps the buffer out under the lock so PutRecord callers are not blocked during file I/O,
    /// then appends it to the log. On a failure, or when the file would exceed MaxFileSize, the
    /// batch is put back, with records added in the meantime appended after it so the older ones
    /// stay first. Example: a 60 MB file and a 5 MB batch give 65 MB, which is over 64 MB, so the
    /// batch stays in memory.
    /// </summary>
    private void WriteBufferToFile()
    {
        MemoryStream recordsBuffer;
        lock (recordsBufferLock)
        {
            if (this.recordsBuffer.Length == 0)
                return;

            recordsBuffer = this.recordsBuffer;
            this.recordsBuffer = new MemoryStream();
        }

        var restore = false;
        FileStream destFile = null;
        try
        {
            try
            {
                destFile = File.Open(filePath, FileMode.Append, FileAccess.Write);
            }
            catch (Exception e)
            {
                LogWarning("AWSKinesisFirehose failed to open file for writing. " + e);
                restore = true;
                return;
            }

            long oldFileLength = destFile.Length;
            if (oldFileLength +  recordsBuffer.Length > MaxFileSize)
            {
                LogWarningFormat("AWSKinesisFirehose data size is too big. {0} + {1} = {2} > {3}",
                    oldFileLength, recordsBuffer.Length, (oldFileLength + recordsBuffer.Length), MaxFileSize);
                restore = true; //Lost
            }
            else
            {
                try
                {
                    recordsBuffer.WriteTo(destFile);
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to write file. " + e);
                    restore = true;
                    // A partial write is cut back to the old length, so retrying the same batch
                    // later does not leave a half record in the file.
                    if (destFile.Length > oldFileLength)
                    {
                        try
                        {
                            destFile.SetLength(oldFileLength);
                        }
                        catch (Exception e2)
                        {
                            LogWarning("AWSKinesisFirehose failed to restore file size. " + e2);
                        }
                    }
                }
            }
        }
        finally
        {
            if (destFile != null)
                destFile.Dispose();

            if (restore)
            {
                lock (recordsBufferLock)
                {
                    this.recordsBuffer.WriteTo(recordsBuffer);
                    this.recordsBuffer = recordsBuffer;
                }
            }
        }
    }

    /// <summary>
    /// Each pass reads up to PutRecordSizeLimit bytes from the start of the log and cuts after the
    /// last newline. It copies the rest to truncatedFilePath and, after a successful put, replaces
    /// the log with that copy, or deletes the log when nothing remained. The loop stops on dispose,
    /// background expiry, an open, read or copy failure, or when no remainder was produced.
    /// </summary>
    private void SendToServer()
    {
        if (!IsTimeToSend())
            return;

        if (!File.Exists(filePath))
            return;

        // Amazon has 500 records per second limit so we should prevent sending huge amount of data
        while (!isDisposed && !isFinalizingExpiringIosBackgroundTask)
        {
            bool truncateFile = false;
            bool skipRecord = false;
            FileStream sourceFile = null;
            BinaryReader sourceReader = null;
            FileStream destFile = null;
            Record record;
            try
            {
                try
                {
                    sourceFile = File.Open(filePath, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to open file for reading. " + e);
                    break;
                }
                if (sourceFile.Length == 0)
                    break;

                long remainingLength = sourceFile.Length - sourceFile.Position;
                // Example: a 2,500,000-byte file gives a first chunk of 1,024,000 bytes; the int
                // cast cannot overflow because the value is at most the limit.
                int bytesToRead = (int)Math.Min(remainingLength, PutRecordSizeLimit);

                sourceReader = new BinaryReader(sourceFile);
                byte[] buffer = sourceReader.ReadBytes(bytesToRead);
                if (buffer.Length != bytesToRead)
                {
                    LogWarningFormat("AWSKinesisFirehose, failed to read the file, got {0} bytes but expected {1}",
                        buffer.Length,
                        bytesToRead);
                    break;
                }

                // iterate to the end of the last message to make sure it was fully read
                int newlineIndex = int.MaxValue;
                // newlineIndex becomes the length of the prefix made of complete records,
                // including the newline; for example, a last '\n' at index 999 gives 1000.
                for (int i = buffer.Length - 1; i >= 0; i--)
                {
                    if (buffer[i] == NewlineByte)
                    {
                        newlineIndex = i + 1;
                        break;
                    }
                }

                // With no newline, a chunk shorter than the limit is an unfinished tail, so
                // nothing is sent yet. A full-limit chunk with no newline is one oversized record:
                // reading continues to the next newline or the end of the file, and the record is
                // treated as sent, so it drops out of the file.
                if (newlineIndex == int.MaxValue)
                {
                    LogWarningFormat("AWSKinesisFirehose, newline not found in a buffer of length {0}",
                        buffer.Length);
                    if (bytesToRead < PutRecordSizeLimit)
                        break;
                    int nextByte;
                    while ((nextByte = sourceFile.ReadByte()) != -1 && nextByte != NewlineByte)
                    {
                    }
                    newlineIndex = (int)sourceFile.Position;
                    skipRecord = true;
                }

                // Copy remaining bytes to temp file if existing bytes were sent

                var memoryStream = new MemoryStream(buffer, 0, Math.Min(newlineIndex, buffer.Length));
                record = new Record { Data = memoryStream };

                // A side file is needed only when bytes remain after the chunk; otherwise success
                // deletes the whole log.
                if (newlineIndex < sourceFile.Length)
                {
                    try
                    {
                        destFile = File.Open(truncatedFilePath, FileMode.Create, FileAccess.ReadWrite);
                        destFile.SetLength(sourceFile.Length - newlineIndex);
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to create truncated file. " + e);
                        break;
                    }

                    bool success = CopyFile(sourceFile, destFile, newlineIndex, sourceFile.Length - newlineIndex);
                    if (!success)
                        break;

                    truncateFile = true;
                }
            }
            finally
            {
                if (sourceReader != null)
                    sourceReader.Close();
                if (sourceFile != null)
                    sourceFile.Dispose();
                // Don't use 'using' to allow closing of destFile before the RecordSuccessful handler
                if (destFile != null)
                    destFile.Dispose();
            }

            var needSend = false;
            var sendGeneration = 0;
            lock (putRecordStateLock)
            {
                // A skipped record counts as a success without a put. The flags are rechecked
                // under the same lock Dispose and expiry use, so a put never starts after they
                // have released putFinishedEvent.
                if (skipRecord)
                    putRecordState = PutRecordState.FinishedWithSuccess;
                else if (isFinalizingExpiringIosBackgroundTask || isDisposed)
                    putRecordState = PutRecordState.Idle;
                else
                {
                    needSend = true;
                    sendGeneration = ++putRecordGeneration;
                    putRecordState = PutRecordState.InProgress;
                    // Reset here, under the lock, so a Set left over from an earlier interruption
                    // cannot end this wait at once.
                    putFinishedEvent.Reset();
                }
            }
            if (needSend)
            {
                // Recorded only for real sends, so the interval runs from the last actual put.
                lastSendDate = DateTime.UtcNow;
                LogFormat("AWSKinesisFirehose.PutRecord, {0} bytes to stream '{1}'.", record.Data.Length, deliveryStreamName);

                PutRecordInternal(record,
                    (successfulRecord) =>
                    {
                        lock (putRecordStateLock)
                        {
                            // Ignored when the worker has already given up on this put (the state
                            // changed) or a newer put has started (the generation changed).
                            if (putRecordState == PutRecordState.InProgress && sendGeneration == putRecordGeneration)
                            {
                                putRecordState = successfulRecord != null ? 
                                    PutRecordState.FinishedWithSuccess : 
                                    PutRecordState.FinishedWithFailure;
                                putFinishedEvent.Set();
                            }
                        }
                    });

                // Released by the callback, Dispose or background expiry; there is no timeout.
                putFinishedEvent.WaitOne();
            }
            else
            {
                LogDebug("AWSKinesisFirehose skipping PutRecord");
            }

            PutRecordState result;
            lock (putRecordStateLock)
            {
                // Still InProgress means Dispose or expiry released the wait; Interrupted turns
                // the late callback into a no-op and leaves the log unchanged, so the chunk is
                // sent again later.
                if (putRecordState == PutRecordState.InProgress)
                    putRecordState = PutRecordState.Interrupted;
                result = putRecordState;
            }
            if (result == PutRecordState.Interrupted)
                LogWarning("AWSKinesisFirehose, put record operation was interrupted.");
            if (result == PutRecordState.FinishedWithSuccess)
            {
                if (truncateFile)
                {
                    try
                    {
                        // Swaps the remainder in as the new log; setting destFile to null records
                        // that the side file no longer exists.
                        File.Replace(truncatedFilePath, filePath, null);
                        destFile = null;
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to replace file. " + e);
                        truncateFile = false; // To restore file content
                    }
                }
                else
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to delete file. " + e);
                    }
                }
            }
            // Since destFile is null here, this will not delete the file if it was successfully replaced
            if (destFile != null)
            {
                try
                {
                    File.Delete(truncatedFilePath);
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to delete truncated file. " + e);
                }
            }

            // Ends the loop when the chunk was the whole file or the replace failed. After a
            // failed put, truncateFile is still true, so the next iteration reads and sends the
            // same chunk again.
            if (!truncateFile)
                break;
        }
    }

    /// <summary>
    /// Returns false only when less than SendTimeInterval has passed since lastSendDate. Example:
    /// with the last send at t, now t+30 s gives false and t+60 s gives true. A clock that moved
    /// backwards, with now earlier than lastSendDate, also gives true.
    /// </summary>
    private bool IsTimeToSend()
    {
        var now = DateTime.UtcNow;
        var timeToSend = now - lastSendDate;
        if (now >= lastSendDate && timeToSend < SendTimeInterval)
            return false;
        return true;
    }

    /// Unlike File.Copy this function doesn't do full file copy; only requested range is copied
    private bool CopyFile(FileStream source, FileStream dest, long sourceOffset, long count)
    {
        // Copies count bytes from sourceOffset in 4 KB pieces. When count reaches zero, the next
        // Read asks for 0 bytes and returns 0, which ends the loop; for example, count 10,000
        // copies 4,096, 4,096 and 1,808. Returns false if the source ended early or a read or
        // write threw.
        var buffer = new byte[4096];
        source.Position = sourceOffset;
        try
        {
            while (true)
            {
                var bytesToRead = (int)Math.Min(count, buffer.Length);
                var bytesRead = source.Read(buffer, 0, bytesToRead);
                if (bytesRead == 0)
                    break;
                dest.Write(buffer, 0, bytesRead);
                count -= bytesRead;
            }
        }
        catch (Exception e)
        {
            LogWarning("AWSKinesisFirehose CopyFile failed. " + e);
        }
        // Ok if full file was copied, error if it was partial copy
        return count == 0;
    }

    private void PutRecordInternal(Record record, Action<Record> onComplete)
    {
        // With one retry there are at most two attempts; after that, onComplete(null) signals
        // failure.
        TryPutRecord(record, onComplete, 1);
    }

    private void TryPutRecord(Record record, Action<Record> onComplete, int retriesLeft)
    {
        var request = new PutRecordRequest()
        {
            DeliveryStreamName = deliveryStreamName,
            Record = record
        };

        // The callback runs on whichever thread the SDK completes on, not the main thread; the
        // handler in SendToServer changes state only under putRecordStateLock.
        kinesisClient.PutRecordAsync(request,
            (AmazonServiceResult<PutRecordRequest, PutRecordResponse> responseObject) =>
            {
                if (responseObject.Exception == null)
                {
                    LogFormat("AWSKinesisFirehose.TryPutRecord, successfully put record, RecordId '{0}'.",
                        responseObject.Response.RecordId);
                    onComplete(record);
                }
                else
                {
                    LogWarning(responseObject.Exception.ToString());
                    if (retriesLeft > 0)
                    {
                        Log("AWSKinesisFirehose.TryPutRecord, retrying");
                        TryPutRecord(record, onComplete, retriesLeft - 1);
                    }
                    else
                        onComplete(null);
                }
            },
            new AsyncOptions { ExecuteCallbackOnMainThread  = false});
    }

    // For manual slimming
	private void LogDebug(string message)
	{
		if (logLevel <= LogLevel.Debug && logger != null)
			logger(message);
	}

	private void LogDebugFormat(string format, params object[] args)
	{
		LogDebug(String.Format(format, args));
	}

	private void Log(string message)
	{
		if (logLevel <= LogLevel.Info && logger != null)
			logger(message);
	}

	private void LogFormat(string format, params object[] args)
	{
		Log(String.Format(format, args));
	}

	private void LogWarning(string message)
	{
		if (logLevel <= LogLevel.Warnings && logger != null)
			logger(message);
	}

	private void LogWarningFormat(string format, params object[] args)
	{
		LogWarning(String.Format(format, args));
	}
}
