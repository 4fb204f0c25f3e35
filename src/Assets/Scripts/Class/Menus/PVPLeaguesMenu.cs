/*
 * Lists PvP leagues 1 to 10 as pooled panels in a scroll view, together with text stating the
 * league a player resets to at season end. Init fetches that reset league, fills the bottom text,
 * builds the panels and scrolls toward the current league. OnDisable returns every panel to the
 * pool, so the next Init starts with an empty list. An info toggle opens one balloon formatted
 * with the same reset value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PVPLeaguesMenu : WindowMenu
{
    [SerializeField] private PVPLeaguesMenuPanelsPool panelsPool;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private TextV2 titleText;
    [SerializeField] private TextV2 bottomText;
    [SerializeField] private Toggle infoButton;

    private string balloonTextTemplate;
    private string bottomTextTemplate;

    private List<PVPLeaguesMenuPanel> panels = new List<PVPLeaguesMenuPanel>();
    private BalloonMessage balloonInfoMessage;
    private int leagueResetTo;
    
    protected override void Awake()
    {
        base.Awake();

        titleText.text = LocalizationManager.Instance.Get("gui.menu.pvp.leagues.title");
        balloonTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.leagues.balloonText");
        bottomTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.leagues.bottomText");
        FullscreenCloseButtonClicked.AddListener(() => RaiseMenuClosed());
        infoButton.onValueChanged.AddListener(OnButtonInfoValueChanged);
    }

    private void OnButtonInfoValueChanged(bool isOn)
    {
        // Opens a balloon only when the toggle turns on and none exists; any off state closes the
        // balloon.
        if (balloonInfoMessage == null & isOn) //if balloonInfoMessage no created and need to create
        {
            CloseEveryInfoBalloons();
            string text = string.Format(balloonTextTemplate, leagueResetTo); ;

            // The balloon is anchored on the toggle's last child.
            balloonInfoMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, infoButton.transform.GetChild(infoButton.transform.childCount - 1),
                                            Corners.CornerType.Top, true, 3.0f, false);
            balloonInfoMessage.SetTextAlignment(TextAnchor.UpperLeft);

            // Turning the toggle off here raises onValueChanged with false, which runs this
            // handler again and reaches CloseEveryInfoBalloons.
            balloonInfoMessage.Closed += ()=> 
            {
                infoButton.isOn = false;
            };
            
        }
        else if (!isOn)
        {
            CloseEveryInfoBalloons();
        }
    }

    private void CloseEveryInfoBalloons()
    {
        if (balloonInfoMessage != null)
        {
            balloonInfoMessage.Close(0.1f);
            balloonInfoMessage = null;
        }

    }

    private void OnDisable()
    {
        foreach (var panel in panels)
        {
            panelsPool.ReturnObject(panel);
        }
        
        panels.Clear();

        CloseEveryInfoBalloons();
    }

    public void Init(int currentLeague, int currentRank, int seasonEnds, int roomEnds)
    {
        PVPManager.Instance.LeaguesMenuBalloonState.TrySetState(PVPManager.BalloonState.State.CloseForever);
        
        // Stored in a field so the balloon text opened later can use the same value as the bottom
        // text.
        leagueResetTo = PVPRewards.Instance.GetSeasonLeaguesReset(currentLeague);
	    bottomText.text = string.Format(bottomTextTemplate, leagueResetTo);

        // we create from 1 to 10 but instantiate in reverse order (10->1) so that they are rendered correctly
	    for (int league = 1; league <= 10; league++)
	    {
	        var panel = panelsPool.Get();
	        panel.transform.SetParent(scrollRect.content.transform, false);
	        panel.transform.SetAsFirstSibling();
            
            panel.Init(league, currentLeague, currentRank, seasonEnds, roomEnds);

	        panels.Add(panel);
	    }

        // Scrolls 0.11 of the range per league above 1: league 1 gives 0, league 5 gives 0.44 and
        // league 10 gives 0.99.
        scrollRect.verticalNormalizedPosition = 0.11f * (currentLeague - 1);
	}
}
