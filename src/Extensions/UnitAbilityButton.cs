/*
 * Shows one ability's icon, picked from the sprite holder by the ability Id's text, and a balloon
 * with its localized description. The two events let a parent close every balloon before this one
 * opens and learn when it did. Setup also closes the balloon, so a reused button starts hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The icon of one of a unit's abilities; a tap shows what the ability does in a balloon, closing the other balloons first.
public class UnitAbilityButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder icons;
    [SerializeField] private GameObject balloon;
    [SerializeField] private TextV2 balloonText;

    private UnitAbilitiesManager.Ability ability;

    public event Action RequestCloseBalloons = delegate { };
    public event Action BalloonCreated = delegate { };

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
        balloon.SetActive(false);
    }

    public void Setup(UnitAbilitiesManager.Ability ability)
    {
        this.ability = ability;
        icon.sprite = icons.GetSprite(ability.Id.ToString());
        CloseBalloonInfoMessage();
    }

    public void CloseBalloonInfoMessage()
    {
        balloon.SetActive(false);
    }

    private void OnClick()
    {
        // Read before the close request, whose handlers may hide this balloon. A tap on an open
        // balloon therefore ends after that request and does not reopen it.
        bool wasOpen = balloon.activeSelf;
        RequestCloseBalloons();
        if (wasOpen)
        {
            return;
        }

        balloonText.text = LocalizationManager.Instance.Get("gui.ability." + ability.Id);
        balloon.SetActive(true);
        BalloonCreated();
    }
}
