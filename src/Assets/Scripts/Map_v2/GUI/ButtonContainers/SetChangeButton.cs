/*
 * Shows the active set in a localized title and opens the set selection menu on click. While
 * enabled, it listens to set changes and to total earned stars. Each change re-evaluates whether
 * the new-set tutorial balloon should appear beside the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetChangeButton : MonoBehaviour
{
    [SerializeField]
    Button smallButton;
    [SerializeField]
    TextV2 stageContent;
    [SerializeField]
    RectTransform setSelectMenuNotification;

    BalloonMessage newSetBalloon;

    public RectTransform Notification { get { return setSelectMenuNotification; } }

    void Awake()
    {
        smallButton.onClick.AddListener(ButtonClicked);
    }

    void OnEnable()
    {
        // Subscriptions are paired with OnDisable; UpdateButton then runs once to catch up on
        // changes made while the button was disabled.
        SetManager.Instance.SetChanged += UpdateButton;

        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        UpdateButton();
    }

    void OnDisable()
    {
        SetManager.Instance.SetChanged -= UpdateButton;

        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
    }

    void UpdateButton()
    {
        stageContent.text = string.Format(LocalizationManager.Instance.Get("menu.StageSelect.Title"), SetManager.Instance.ActiveSet);
        CheckNewSetBalloon();
    }

    void OnTotalEarnedStarsChanged(int a, int b)
    {
        CheckNewSetBalloon();
    }

    void CheckNewSetBalloon()
    {
        var needBalloon = SetManager.Instance.IsTutorialActive();
        var p = smallButton.transform;
        System.Func<BalloonMessage> s = () => MenuManager.Instance.BottomButtonsPanel.CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.newSet", p, Corners.CornerType.Top);
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref newSetBalloon, s);
    }

    void ButtonClicked()
    {
        // The notification's visibility is read at click time and passed to the menu's Init.
        bool notificationIsActive = Notification.gameObject.activeSelf;
        MenuManager.Instance.Present<SetSelectMenu_v2>(m => m.Init(notificationIsActive));
    }
}
