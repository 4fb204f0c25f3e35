/*
 * Sets the invite button and description texts from localization on wake, and opens a Facebook app
 * invite with the configured link on each click.
 */
using Facebook.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FbInvitePanel : MonoBehaviour
{
    [SerializeField] TextV2 textInvite;
    [SerializeField] TextV2 textDescription;
    [SerializeField] Button buttonInvite;

    private void Awake()
    {
        textInvite.text = LocalizationManager.Instance.Get("btn.invite");
        textDescription.text = LocalizationManager.Instance.Get("fb.inviteDescription");
        buttonInvite.onClick.AddListener(OnButtonInviteClicked);
    }

    private void OnButtonInviteClicked()
    {
        // The Uri constructor throws if AppInviteLink is null or not a valid absolute URI.
        FB.Mobile.AppInvite(new Uri(FacebookManager.Instance.AppInviteLink));
    }
}
