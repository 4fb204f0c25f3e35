/*
 * Drives a weather toggle. Setup loads the localized description and the normal and tap icons for
 * a weather type. Switching the toggle on spawns a balloon with that description under the button,
 * and switching it off closes it. Each change is re-raised through OnButtonValueChangedEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeatherButton : MonoBehaviour
{
    #region Events

    public event Action<bool> OnButtonValueChangedEvent = (isOn) => { };

    #endregion

    [SerializeField]
    private SpriteHolder icons = null;

    [SerializeField]
    private UnityEngine.UI.Toggle button = null;

    [SerializeField]
    private UnityEngine.UI.Image buttonImage = null;

    [SerializeField]
    private UnityEngine.UI.Image buttonImageTap = null;

    private string description;
    private BalloonMessage balloonMessage = null;

    /// <summary>
    /// The listener lives only while the component is enabled, so toggling a disabled button raises
    /// nothing.
    /// </summary>
    private void OnEnable()
    {
        button.onValueChanged.AddListener(OnButtonValueChanged);
    }

    private void OnDisable()
    {
        button.onValueChanged.RemoveListener(OnButtonValueChanged);
    }

    public void Setup(MissionInfo.WeatherTypes weatherType)
    {
        description = LocalizationManager.Instance.Get("gui.btn.weather." + weatherType);
        // Icons are keyed by the enum name: a value X uses sprite X and XTap, and the text uses
        // gui.btn.weather.X.
        string spriteName = weatherType.ToString();
        Sprite sprite = icons.GetSprite(spriteName);
        buttonImage.sprite = sprite;
        buttonImage.SetNativeSize();

        sprite = icons.GetSprite(spriteName + "Tap");
        buttonImageTap.sprite = sprite;
        buttonImageTap.SetNativeSize();
    }

    private void OnButtonValueChanged(bool isOn)
    {
        if (isOn)
        {
            // The null check keeps a second on-switch from spawning a second balloon.
            if (balloonMessage == null)
            {
                balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(description, button.transform, Corners.CornerType.Bottom, true, 3f, false, false);
                balloonMessage.SetTextAlignment(TextAnchor.MiddleCenter);
                // When the balloon closes, the toggle is switched off, which runs the off branch
                // and clears the stored balloon.
                balloonMessage.Closed += () =>
                {
                    button.isOn = false;
                };
            }

        }
        else
        {
            CloseBalloonMessage();
        }

        OnButtonValueChangedEvent(isOn);
    }

    public void CloseBalloonMessage()
    {
        if (balloonMessage != null)
        {
            balloonMessage.Close();
            balloonMessage = null;
        }
    }
}
