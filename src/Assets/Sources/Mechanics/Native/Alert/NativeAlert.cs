using System.Collections.Generic;
using UnityEngine;

// The device's own alert dialog. The native side (the Android plugin) shows it and sends the clicked button back to
// this object; where the native side can't show it (the editor, a device without the plugin), the alert is written to
// the log and answered with OK at once, so that whoever waits on it goes on.
public class NativeAlert : MonoBehaviour
{
    private const string AndroidPluginClass = "com.torralio.DeadAheadTactics.NativeAlert";

    private static NativeAlert instance;

    public static NativeAlert Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("NativeAlert");
                instance = go.AddComponent<NativeAlert>();
                DontDestroyOnLoad(go);
            }

            return instance;
        }
    }

    private readonly Queue<NativeAlertCallback> pendingCallbacks = new Queue<NativeAlertCallback>();

    // The OK button's default caption is localized unless the texts may not be ready yet; Cancel shows when given.
    public void Show(string message, NativeAlertCallback callback = null, string okButton = null, string cancelButton = null, bool localizeButtons = true)
    {
        if (okButton == null)
            okButton = localizeButtons ? LocalizationManager.Instance.Get("gui.btn.ok") : "OK";

        pendingCallbacks.Enqueue(callback);

        if (!ShowNative(message, okButton, cancelButton))
        {
            Debug.LogWarning("NativeAlert: " + message);
            OnAlertButtonClicked(((int)NativeAlertButton.OK).ToString());
        }
    }

    private bool ShowNative(string message, string okButton, string cancelButton)
    {
        if (Application.isEditor || !Utils.Platform.IsAndroid)
            return false;

        using (var plugin = new AndroidJavaClass(AndroidPluginClass))
        {
            return plugin.CallStatic<bool>("show", gameObject.name, Application.productName, message, okButton, cancelButton ?? string.Empty);
        }
    }

    // Called by the native side with the clicked button's number.
    private void OnAlertButtonClicked(string button)
    {
        var callback = pendingCallbacks.Dequeue();
        if (callback != null)
            callback((NativeAlertButton)int.Parse(button));
    }
}
