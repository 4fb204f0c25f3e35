/*
 * Shows one opponent row in the PVP leaderboard and plays the dog tag and medal exchange between
 * this row and the player's own panel. Init and InitAsFindUser both start from CustomReset, which
 * also drops every CombatButtonClicked subscriber, so listeners must subscribe after Init.
 * FlyImage moves a copy of an image to a target and calls back on arrival, where the receiving
 * panel adds the medal.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PVPUserPanel : MonoBehaviour
{
    private const float FlyTime = 0.5f;

    [SerializeField]
    private TextV2 position;
    [SerializeField]
    private TextV2 userName;
    [SerializeField]
    private TextV2 score;
    [SerializeField]
    private Button combatButton;
    [SerializeField]
    private Image dogTag;
    [SerializeField]
    private Image newUserMark;
    [SerializeField]
    private MaterialGroupReplacer defeatedReplacer;

    private string userId = string.Empty;
    private string nick = string.Empty;
    private int medals;
    private bool dogTagToMe;
    private bool dogTagFromMe;

    public event Action<string, string> CombatButtonClicked = delegate { };

    private void Awake()
    {
        // Reads the fields at click time, so the click carries the userId and nick from the latest
        // Init.
        combatButton.onClick.AddListener(() => CombatButtonClicked(userId, nick));
    }

    public void Init(int place, string userId, string nick, int medals, bool canFight, bool dogTagToMe, bool dogTagFromMe, bool isNew)
    {
        CustomReset();
        this.userId = userId;
        this.nick = nick;
        this.dogTagToMe = dogTagToMe;
        this.dogTagFromMe = dogTagFromMe;
        position.text = (place + 1).ToString();
        userName.text = nick;
        // While a medal from the player is still to fly here, the count leaves it out until it
        // arrives: 7 shows as 6, and AddMedal on arrival makes it 7.
        SetMedals(dogTagFromMe ? medals - 1 : medals);
        combatButton.gameObject.SetActive(true);
        combatButton.interactable = canFight;
        // A user who can't be fought gets a disabled button and the defeated look.
        defeatedReplacer.enabled = !canFight;
        dogTag.gameObject.SetActive(dogTagToMe);
        newUserMark.gameObject.SetActive(isNew);
    }

    public void Init(PVPPlayer player)
    {
        Init(player.Position - 1, player.Gcid, player.Nick, player.Score, !player.WasDefeated, false, false, false);
    }

    public void InitAsFindUser(int place)
    {
        CustomReset();
        position.text = (place + 1).ToString();
        userName.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.findUser");
    }

    /// <summary>
    /// The dog tag that the player took from this user flies to the player's panel.
    /// </summary>
    public void SendDogTagTo(PVPMePanel panel)
    {
        // Runs once per Init, because the flag is cleared before the flight and a second call does
        // nothing.
        if (!dogTagToMe)
        {
            return;
        }

        dogTagToMe = false;
        FlyImage(dogTag, panel.Medal.transform, panel.AddMedal);
        dogTag.gameObject.SetActive(false);
    }

    /// <summary>
    /// A medal that this user took from the player has arrived.
    /// </summary>
    public void AddMedal()
    {
        SetMedals(medals + 1);
    }

    public bool TakeDogTagFromMe()
    {
        bool result = dogTagFromMe;
        dogTagFromMe = false;
        return result;
    }

    public static void FlyImage(Image source, Transform destination, Action onArrived)
    {
        // The copy is made under the source's parent and activated, so it flies even when the
        // source is hidden.
        var flying = Instantiate(source, source.transform.parent, false);
        flying.gameObject.SetActive(true);
        flying.transform.position = source.transform.position;
        // The copy keeps its world position while moving to the destination's root, so it can
        // travel between panels.
        flying.transform.SetParent(destination.root, true);
        flying.transform.DOMove(destination.position, FlyTime).SetEase(Ease.InQuad).OnComplete(() =>
        {
            // The copy is destroyed before the callback runs.
            Destroy(flying.gameObject);
            onArrived();
        });
    }

    private void SetMedals(int value)
    {
        medals = value;
        score.text = value.ToString();
    }

    public void CustomReset()
    {
        CombatButtonClicked = delegate { };
        userId = string.Empty;
        nick = string.Empty;
        dogTagToMe = false;
        dogTagFromMe = false;
        position.text = string.Empty;
        userName.text = string.Empty;
        score.text = string.Empty;
        medals = 0;
        combatButton.gameObject.SetActive(false);
        defeatedReplacer.enabled = false;
        dogTag.gameObject.SetActive(false);
        newUserMark.gameObject.SetActive(false);
    }
}
