/*
 * The seen state is kept in PlayerPrefs under "NewIndicator." plus the key. The mark is visible
 * only while the component is enabled and that pref is absent.
 */
using UnityEngine;

// The "new" mark of a shop section: shown while the indicator is enabled, remembered as seen once it is disabled.
public class NewIndicator : MonoBehaviour
{
    public enum Mode
    {
        ResetOnEnableAndDisplayUntilDisabled,
    }

    private Mode mode;
    private string key;
    private Transform imageNew;

    private string PrefsKey
    {
        get { return "NewIndicator." + key; }
    }

    public void Init(Mode mode, string key, Transform imageNew)
    {
        this.mode = mode;
        this.key = key;
        this.imageNew = imageNew;
        Refresh();
    }

    private void OnEnable()
    {
        // In this mode every enable deletes the pref, so the mark shows again each time.
        if (mode == Mode.ResetOnEnableAndDisplayUntilDisabled && key != null)
        {
            PlayerPrefs.DeleteKey(PrefsKey);
        }
        Refresh();
    }

    private void OnDisable()
    {
        if (key != null)
        {
            // Disabling writes the pref, which hides the mark until the next reset. Before Init
            // the key is null, so nothing is stored.
            PlayerPrefs.SetInt(PrefsKey, 1);
        }
        Refresh();
    }

    private void Refresh()
    {
        if (imageNew != null)
        {
            imageNew.gameObject.SetActive(enabled && !PlayerPrefs.HasKey(PrefsKey));
        }
    }
}
