/*
 * A persistent singleton component that supplies the current UTC date, either from the device
 * clock or by running one NTPOperation at a time and polling it from a coroutine each frame.
 * RequestDate starts the operation, and CoWaitForOperation copies its result into IsSuccess,
 * IsDateValid and Date; the Date setter raises the static DateChanged event. CoRequestDate lets
 * callers yield until the operation field is cleared. On application quit or destroy, StopThread
 * marks the component as quitting and blocks until any running operation is cancelled, and later
 * requests are ignored.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// Get network time from NTP server.
/// The idea comes from Wikipedia https://en.wikipedia.org/wiki/Network_Time_Protocol .
/// </summary>
public class NTP : MonoBehaviour
{
    [SerializeField] private string ntpServer = "pool.ntp.org";
    [SerializeField] private int ntpPort = 123;
    private System.Random random = new System.Random();

    /// <summary>
    /// Singleton.
    /// </summary>
    public static NTP Instance { get; private set; }
    public bool IsDateValid { get; private set; }
    public bool IsSuccess { get; private set; }

    private bool UseComputerClock
    {
        get { return Utils.Platform.IsWSA || Settings.Instance.LocalSave.IsTimeFromDeviceOn; }
    }

    private NTPOperation operation;

    private DateTime date;

    public DateTime Date
    {
        get { return date; }
        private set
        {
            date = value;
            DateChanged.Invoke(value);
        }
    }

    private bool isQuitting;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            Game.Instance.ApplicationQuitting += OnApplicationQuitting;
        }
    }

    private void OnDestroy()
    {
        Game.Instance.ApplicationQuitting -= OnApplicationQuitting;
        StopThread();
    }

    private void OnApplicationQuitting()
    {
        StopThread();
    }

    private void StopThread()
    {
        // The flag makes a second call a no-op, because both the quit event and OnDestroy reach
        // this method.
        if (isQuitting)
        {
            return;
        }
        
        isQuitting = true;

        // avoid hanging application on exit
        if (operation != null)
        {
            Debug.Log("NTP.StopThread, stopping active operation");
            operation.CancelAndWaitUntilDone();
        }
    }

    /// <summary>
    /// Request UTC time to server.
    /// When done, invoke DateChanged event and set Date property.
    /// </summary>
    public void RequestDate(Action onNTPRetry = null)
    {
        if (!isActiveAndEnabled || isQuitting)
        {
            return;
        }

        if (UseComputerClock)
        {
            SetDateFromComputerClock();
            return;
        }

        Debug.Log("NTP.RequestDate");

        // A request made while an operation is already running does nothing, and its onNTPRetry
        // callback is not registered.
        if (operation == null)
        {
            // IsSuccess stays false while the operation runs, so callers polling it see failure
            // until the result is applied.
            IsSuccess = false;
            operation = new NTPOperation(Instance.ntpServer, Instance.ntpPort, Instance.random, 2, TimeSpan.FromSeconds(1));
            operation.Start();
            StartCoroutine(CoWaitForOperation(onNTPRetry));
        }
    }

    public IEnumerator CoRequestDate(Action onNTPRetry = null)
    {
        if (!isActiveAndEnabled)
        {
            yield break;
        }

        if (UseComputerClock)
        {
            SetDateFromComputerClock();
            yield break;
        }

        RequestDate(onNTPRetry);
        // CoWaitForOperation sets operation to null after applying the result, which ends this
        // wait.
        while (operation != null)
        {
            yield return null;
        }

        Debug.Log("NTP.CoRequestDate done");
    }

    private IEnumerator CoWaitForOperation(Action onNTPRetry)
    {
        while (!operation.IsDone)
        {
            // The retry callback fires at most once, on the first frame that DidRetry is true;
            // clearing the parameter stops repeats.
            if (onNTPRetry != null && operation.DidRetry)
            {
                onNTPRetry();
                onNTPRetry = null;
            }
            yield return null;
        }

        var result = operation.Result;

        IsSuccess = result.IsSuccess;
        // On failure Date and IsDateValid keep their earlier values, so a date from a previous
        // success stays valid.
        if (result.IsSuccess)
        {
            IsDateValid = true;
            Date = result.Result;
        }

        // Clearing the field lets the next RequestDate start a new operation and ends the
        // CoRequestDate loop.
        operation = null;
    }

    private void SetDateFromComputerClock()
    {
        IsSuccess = true;
        IsDateValid = true;
        Date = DateTime.UtcNow;
    }

    /// <summary>
    /// The empty delegate lets the Date setter invoke the event with no null check.
    /// </summary>
    public static event Action<DateTime> DateChanged = delegate { };
}
