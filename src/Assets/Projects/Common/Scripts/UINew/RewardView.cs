/*
 * Shows a league-promotion reward screen. SetData stores the reward and league numbers and picks
 * the league icon. Show(duration) fills the texts and runs a DOTween sequence that stamps a star,
 * slides the star and text holders, then reveals the reward panel and OK button. Hide() snaps
 * every element back to the pose that sequence starts from, while Hide(duration) fades out and
 * then calls Hide(). SetData must run before Show, and Show must finish before OK, because the
 * click handler uses both rewardToAnimate and rewardPanel.
 */
#region Using Directives

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#endregion Using Directives

public class RewardView : ViewColleague {
    [SerializeField]
    private Image star;

    [SerializeField]
    private Transform starPlace;

    [SerializeField]
    private Transform textPlace;

    [SerializeField]
    private Image iconLight;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private Image white;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Transform rewardPanelPlace;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private TextV2 leagueText;

    [SerializeField]
    private TextV2 congratulationsText;

    [SerializeField]
    private TextV2 infoText;

    [SerializeField]
    private TextV2 rewardText;

    [SerializeField]
    private Animator shineAnimator;

    [SerializeField]
    private SpriteHolder iconsSpriteHolder;

    private RewardPanel rewardPanel;

    private QuestReward rewardToAnimate;

    private int newLeague;

    private bool isMaxLeague;

    private string leagueTextString;

    private string infoTextString;

    private string infoTextMaxLeagueString;

    private Sequence sequence;

    /// <summary>
    /// Localized strings are fetched once here; the league and info formats are filled in later by
    /// Show, once the league numbers are known.
    /// </summary>
    private void Awake() {
        leagueTextString = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.league");
        infoTextString = LocalizationManager.Instance.Get("gui.menu.pvp.rewardView.infoText");
        infoTextMaxLeagueString = LocalizationManager.Instance.Get("gui.menu.pvp.rewardView.infoTextMaxLeague");
        congratulationsText.text = LocalizationManager.Instance.Get("gui.menu.pvp.rewardView.congratulations");
        rewardText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.Reward");
        // The button is made non-interactable before the reward is given, so one click claims it
        // once; Show turns interactable back on for the next showing.
        buttonOk.onClick.AddListener(() => {
            buttonOk.interactable = false;
            rewardToAnimate.Give(true, true, DropManager.RandomSeed.Common);
            rewardPanel.AnimateFlyingReward(rewardToAnimate);
            rewardToAnimate = null;
            Mediator.RewardClaimed();
        });
    }

    private void OnDestroy() {
        TweenUtils.KillAndNull(ref sequence);
    }

    public void SetData(QuestReward reward, int previousLeague, int currentLeague, int maxLeague) {
        // The max-league text depends on previousLeague, not currentLeague: with maxLeague 10 and
        // previousLeague 10 the max text is shown, but with previousLeague 9 and currentLeague 10
        // it is not.
        isMaxLeague = maxLeague == previousLeague;
        rewardToAnimate = reward;
        newLeague = currentLeague;
        // The sprite key is built from the new league, so league 3 looks up "league3".
        icon.sprite = iconsSpriteHolder.GetSprite("league" + currentLeague);
        icon.SetNativeSize();
    }

    public override void Hide(float duration) {
        // OnComplete clears the field, and OnKill then resets every element through Hide().
        // DOTween runs OnKill when the fade ends or is killed early.
        sequence = DOTween.Sequence().Append(canvasGroup.DOFade(0, duration)).OnComplete(() => {
            sequence = null;
        }).OnKill(() => { Hide(); });
    }

    public override void Show(float duration) {
        buttonOk.interactable = true;
        // infoTextString is a format string whose {0} receives newLeague.
        infoText.text = isMaxLeague ? infoTextMaxLeagueString : string.Format(infoTextString, newLeague);
        leagueText.text = string.Format("{0} {1}!", leagueTextString, newLeague);
        star.gameObject.SetActive(true);
        // The star starts at double size; the sequence shrinks it to 0.5 and then back to 1 for a
        // stamp effect.
        star.rectTransform.localScale = new Vector3(2, 2, 1);

        SoundManager.Instance.TryPlayOn<SoundsMap>((m) => {
            m.PVPNextLeague();
        });
        // A running sequence is killed first so that its OnKill pops its FPS request before the
        // new sequence pushes one.
        TweenUtils.KillAndNull(ref sequence);
        // PushHighFps and the PopFps in OnKill use the same key, so the high frame rate lasts only
        // while this sequence is alive.
        sequence = DOTween.Sequence().OnStart(() => {
            FpsManager.Instance.PushHighFps(GetType().Name + "Show");
        }).AppendInterval(0.1f).AppendCallback(() => { canvasGroup.alpha = 1; })
           .Append(star.rectTransform
                       .DOScale(new Vector3(0.5f, 0.5f, 1), 0.1f).OnComplete(() => {
                            icon.gameObject.SetActive(true);
                        }))
           .Append(star.rectTransform
                       .DOScale(new Vector3(1f, 1f, 1), 0.1f).OnComplete(() => {
                            white.gameObject.SetActive(false);
                            iconLight.gameObject.SetActive(true);
                        }))
           .AppendInterval(0.5f)
           .Append(star.rectTransform.DORotate(new Vector3(0, 0, -6), 0.25f).SetEase(Ease.InCubic))
           .Join(starPlace
                    .DOLocalMoveX(-70f, 0.25f)
                    .SetEase(Ease.InCubic))
           .Join(textPlace
                    .DOLocalMoveX(-40, 0.25f)
                    .SetEase(Ease.InCubic)
                    .OnStart(() => {
                         // The text holder is shown only when its slide starts, moving from the x
                         // = 100 set by Hide to -40, then settling at -28.
                         textPlace.gameObject.SetActive(true);
                     }))
           .Append(star.rectTransform.DORotate(new Vector3(0, 0, 18), 0.1f).SetEase(Ease.OutCubic))
           .Join(starPlace.DOLocalMoveX(-60f, 0.1f)
                          .SetEase(Ease.OutCubic))
           .Join(textPlace.DOLocalMoveX(-28f, 0.1f)
                          .SetEase(Ease.OutCubic))
           .AppendInterval(0.5f).AppendCallback(() => {
                // rewardPanel is first assigned here, and the OK button appears 0.5 s later, so a
                // click always finds a panel.
                shineAnimator.gameObject.SetActive(true);
                rewardPanelPlace.gameObject.SetActive(true);
                rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
                rewardPanel.Set(rewardToAnimate);
            }).AppendInterval(0.5f).AppendCallback(() => { buttonOk.gameObject.SetActive(true); }).OnKill(() => {
                // This runs on completion and on an early kill alike, so the FPS push is always
                // undone.
                FpsManager.Instance.PopFps(GetType().Name + "Show");
                sequence = null;
            });
    }

    public override void Show() {
        Show(0f);
    }

    /// <summary>
    /// These values are the starting pose Show animates from; changing one means changing the
    /// matching tween target.
    /// </summary>
    public override void Hide() {
        canvasGroup.alpha = 0f;
        shineAnimator.gameObject.SetActive(false);
        star.gameObject.SetActive(false);
        // The sequence later rotates the star from 90 degrees to -6 and then overshoots to 18.
        star.rectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
        starPlace.transform.localPosition = new Vector3(0, 44.5f, 0);
        icon.gameObject.SetActive(false);
        iconLight.gameObject.SetActive(false);
        white.gameObject.SetActive(true);
        textPlace.gameObject.SetActive(false);
        textPlace.localPosition = new Vector3(100, 44.5f, 0);
        buttonOk.gameObject.SetActive(false);
        rewardPanelPlace.gameObject.SetActive(false);
    }
}
