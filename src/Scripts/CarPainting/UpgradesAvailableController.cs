/*
 * Keeps the cars notification flag and raises CarsNotificationChanged on every change. The flag
 * turns on when car parts are added or paints change, and turns off through HideCarsNotification.
 * It is saved to and loaded from the server saver under one key. The private constructor reads
 * CarPartsManager.Instance and PaintManager.Instance when the static instance is created, and
 * subscribes to both there, so Init has nothing left to do.
 */
using System;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;

public class UpgradesAvailableController : ISaveable
{
    private static UpgradesAvailableController instance = new UpgradesAvailableController();

    private UpgradesAvailableController()
    {
        CarPartsManager.Instance.PartsAddedOrRemoved += OnCarPartsChanged;
        PaintManager.Instance.PaintsChanged += OnPaintsChanged;
    }

    public event Action CarsNotificationChanged = delegate { };

    public static UpgradesAvailableController Instance
    {
        get
        {
            return instance;
        }
    }

    public bool IsCarsNotificationActive { get; private set; }

    public void Init()
    {
    }

    private void OnCarPartsChanged(bool partsAdded, bool partsRemoved)
    {
        // A change that only removes parts leaves the flag and the event untouched.
        if (partsAdded)
        {
            IsCarsNotificationActive = true;
            CarsNotificationChanged();
        }
    }

    private void OnPaintsChanged()
    {
        IsCarsNotificationActive = true;
        CarsNotificationChanged();
    }

    /// <summary>
    /// The event is raised even when the flag was already false.
    /// </summary>
    public void HideCarsNotification()
    {
        IsCarsNotificationActive = false;
        CarsNotificationChanged();
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("UpgradesController.IsCarsNotificationActive", IsCarsNotificationActive);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        IsCarsNotificationActive = loaderServer.LoadItem("UpgradesController.IsCarsNotificationActive", false);
    }
}
