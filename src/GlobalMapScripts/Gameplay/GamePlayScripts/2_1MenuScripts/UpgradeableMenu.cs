using System;

// A menu of upgrade pages, one per essence (a unit, a battle item), one of them active at a time. The items put
// into the pages' slots wait in ReservedItems until the upgrade takes them.
public abstract class UpgradeableMenu<T> : WindowMenu where T : IFormattable, IConvertible, IComparable
{
    private bool needSyncOnHide;
    private UpgradeableContent<T> activeContent;

    public abstract ReservedItems<T> ReservedItems { get; }

    public bool NeedSyncOnHide
    {
        get { return needSyncOnHide; }
    }

    public void SetNeedSyncOnHide()
    {
        needSyncOnHide = true;
    }

    protected void ActivateContent(UpgradeableContent<T> content)
    {
        if (activeContent != null)
        {
            activeContent.Deactivate();
        }

        activeContent = content;
        activeContent.Activate();
    }

    public override void Show()
    {
        base.Show();
        needSyncOnHide = false;
    }

    public override void Hide()
    {
        base.Hide();
        if (activeContent != null)
        {
            activeContent.Deactivate();
            activeContent = null;
        }

        if (needSyncOnHide)
        {
            SyncManager.Instance.Synchronize();
        }
    }
}
