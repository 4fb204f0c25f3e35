/*
 * Forwards clicks of the sibling Button through the Clicked event, and Init sets its label to the
 * localized string for one of three TextType values.
 */
using UnityEngine;
using UnityEngine.UI;

public class WatchVideoButton : MonoBehaviour {

    [SerializeField]
    TextV2 text;
    
    #pragma warning disable 0067
    public event System.Action Clicked;
    #pragma warning restore 0067

    void Awake () {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    public void Init(TextType textType) {
        string localizationTag = default;
        // Each TextType maps to one localization key; Get, for example, looks up btn.get before
        // the result is written to the label.
        switch(textType) {
            case TextType.Get:
                localizationTag = "btn.get";
                break;
            case TextType.Watch:
                localizationTag = "btn.watch";
                break;
            case TextType.SpeedUp:
                localizationTag = "gui.btn.speedup";
                break;
        }
        text.text = LocalizationManager.Instance.Get(localizationTag);
    }

    void OnButtonClicked() {
        Clicked();
    }

    public enum TextType {
        Get,
        Watch,
        SpeedUp
    }
}
