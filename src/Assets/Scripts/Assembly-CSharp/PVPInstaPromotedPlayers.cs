/*
 * Popup that lists up to three promoted players' nicknames in panels that are built once from a
 * prototype and reused on every Init. Awake creates the panels, sets the localized texts, and
 * wires the fullscreen, close and OK buttons to the same close event. Init fills and shows one
 * panel for each of the first nicknames and hides the rest.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PVPInstaPromotedPlayers : WindowMenu
{
    [SerializeField]
    private TextV2 titleText;
    [SerializeField]
    private TextV2 text1;
    [SerializeField]
    private TextV2 buttonOkText;
    [SerializeField]
    private Button buttonOk;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private VerticalLayoutGroup panelsGroup;
    [SerializeField]
    private PVPPromotedUserPanel promotedUserPanelProt;

    private List<PVPPromotedUserPanel> panels = new List<PVPPromotedUserPanel>();

    protected override void Awake()
    {
        base.Awake();
        // Exactly three panels are created to match the cap of three in Init; raising the cap
        // without adding panels would index past the list.
        for (int i = 0; i < 3; i++)
        {
            panels.Add(Instantiate(promotedUserPanelProt, panelsGroup.transform, false));
        }

        titleText.text = LocalizationManager.Instance.Get("gui.menu.pvp.promotedPlayers.Title");
        text1.text = LocalizationManager.Instance.Get("gui.menu.pvp.promotedPlayers.Text");
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        closeButton.onClick.AddListener(RaiseMenuClosed);
        buttonOk.onClick.AddListener(RaiseMenuClosed);
    }

    public void Init(List<string> nicks)
    {
        int count = Mathf.Min(nicks.Count, 3);
        for (int i = 0; i < 3; i++)
        {
            if (i < count)
            {
                panels[i].Init(nicks[i]);
                panels[i].gameObject.SetActive(true);
            }
            else
            {
                panels[i].gameObject.SetActive(false);
            }
        }
    }
}
