/*
 * Shows the player's own leaderboard row and its medal count, which grows when a medal flies in.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPMePanel : MonoBehaviour
{
    [SerializeField]
    private TextV2 position;
    [SerializeField]
    private TextV2 userName;
    [SerializeField]
    private TextV2 score;
    [SerializeField]
    private Image medal;

    private int medals;

    public Image Medal
    {
        get { return medal; }
    }

    public void Init(int place, int medals, string nick)
    {
        position.text = (place + 1).ToString();
        userName.text = nick;
        this.medals = medals;
        score.text = medals.ToString();
    }

    public void Init(PVPPlayer player)
    {
        // Position is one-based and Init adds one back, so position 5 shows as 5.
        Init(player.Position - 1, player.Score, player.Nick);
    }

    public void AddMedal()
    {
        medals++;
        score.text = medals.ToString();
    }

    /// <summary>
    /// The player's medal flies to the user who took it.
    /// </summary>
    public void SendMedalTo(PVPUserPanel panel)
    {
        // Takes the flag from the user panel, so the medal flies only once and that panel's count
        // rises when it arrives.
        if (panel.TakeDogTagFromMe())
        {
            PVPUserPanel.FlyImage(medal, panel.transform, panel.AddMedal);
        }
    }
}
