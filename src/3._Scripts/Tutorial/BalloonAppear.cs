/*
 * Drives a tutorial balloon. ShowAgain activates it and selects the section matching a Selection
 * value. It fills the top and bottom descriptions from localization keys built on BalloonDescId,
 * then scales and fades the balloon in. Hide plays the reverse and deactivates it. Both
 * transitions ignore time scale and raise an event once ShowTime has passed. Setter methods write
 * cost and bar numbers tinted with the resource colors.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BalloonAppear : MonoBehaviour
{
	public string BalloonDescId { get; set; }

	/// <summary>
	/// Order matters: CoAppear casts the value to the selector's section index, so Empty is section
	/// 0, Barrel 1, and so on.
	/// </summary>
	public enum Selection { Empty, Barrel, AimZombie, WaterBar, RageBar, FinalWave, NoiseBar, RageButton, Medkit, MoraleIcon, EliteUnit }

	const float ShowTime = 0.1f;

    private const string TopSuffix = "_top";
    private const string BottomSuffix = "_bottom";

    [SerializeField] TextV2 descTop;
    [SerializeField] TextV2 descBottom;
	[SerializeField] SectionSelector selector;
	[SerializeField] CanvasGroup canvasGroup;
	[SerializeField] TextV2 textBarrelHireCost;
	[SerializeField] TextV2 waterBarText;
	[SerializeField] TextV2 rageBarText;
	[SerializeField] TextV2 textMinigunRageCost;
	[SerializeField] CanvasGroup noiseBar;
	[SerializeField] Image imageFinalWave;

    bool wasShowed;

	Selection selection;

	public event System.Action BalloonTextAppeared = delegate {};
	public event System.Action BalloonTextDisappeared = delegate {};

	/// <summary>
	/// Показан ли уже балун.
	/// </summary>
	public bool IsShowed() => this.wasShowed;

	/// <summary>
	/// Always shows balloon, even if it was shown before.
	/// </summary>
	public void ShowAgain(Selection selection)
	{
		// Set before the animation starts, so IsShowed reports true even while the balloon is
		// still appearing.
		this.wasShowed = true;

		// StartCoroutine needs an active object, so the balloon is activated before the coroutine
		// is started.
		if (!this.gameObject.activeInHierarchy)
			this.gameObject.SetActive(true);

		StartCoroutine(CoAppear(selection));

		switch (selection)
        {
            case Selection.WaterBar:
                waterBarText.text = (WaterManager.MaxWater / 2).ToString();
                waterBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
                break;

            case Selection.RageBar:
                break;
        }
	}

    public CanvasGroup NoiseBar => this.noiseBar;
    
    public void Hide()
	{
        StartCoroutine(CoHide());
	}

    /// <summary>
    /// Looks up BalloonDescId plus the suffix; for example an id of "x" with TopSuffix checks
    /// "x_top". A missing key hides that text and clears it.
    /// </summary>
    private void InitText(TextV2 text, string suffix)
    {
        if (LocalizationManager.Instance.Contains(this.BalloonDescId + suffix))
        {
            text.gameObject.SetActive(true);
            text.text = LocalizationManager.Instance.Get(this.BalloonDescId + suffix);
        }
        else
        {
            text.gameObject.SetActive(false);
            text.text = string.Empty;
        }
    }

    IEnumerator CoAppear(Selection selection)
	{
		// Starts at 75% scale and zero alpha and tweens to full over ShowTime; the tweens ignore
		// time scale, so they also play while the game is paused.
		this.canvasGroup.transform.localScale = new Vector3(0.75f, 0.75f, 1);
		canvasGroup.transform.DOScale(new Vector3(1f, 1f, 1), ShowTime).SetUpdate(UpdateType.Normal, true);

		canvasGroup.alpha = 0;
		canvasGroup.DOFade(1, ShowTime).SetUpdate(UpdateType.Normal, true);

		selector.ActiveSectionIndex = (int)selection;

		this.InitText(this.descTop, TopSuffix);
        this.InitText(this.descBottom, BottomSuffix);

		// Waits out ShowTime on unscaled time, matching the tweens, so listeners are told only
		// after the animation has had time to finish.
		float delay = Time.unscaledTime + ShowTime;
		while (Time.unscaledTime <= delay)
			yield return null;

		this.BalloonTextAppeared();
	}

	IEnumerator CoHide()
	{
		// Resets to full size and opacity first, so the hide always animates from the fully shown
		// state.
		this.canvasGroup.transform.localScale = new Vector3(1f, 1f, 1);
		canvasGroup.transform.DOScale(new Vector3(0.75f, 0.75f, 1), ShowTime).SetUpdate(UpdateType.Normal, true);

		canvasGroup.alpha = 1;
		canvasGroup.DOFade(0, ShowTime).SetUpdate(UpdateType.Normal, true);

		float delay = Time.unscaledTime + ShowTime;
		while (Time.unscaledTime <= delay)
			yield return null;

		this.BalloonTextDisappeared();
		// The balloon ends inactive, and a later ShowAgain activates it again.
		this.gameObject.SetActive(false);
	}

	public void SetBarrelHireCost(int cost)
	{
		this.textBarrelHireCost.text = cost.ToString();
		this.textBarrelHireCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
	}

	public Image ImageFinalWave => this.imageFinalWave;

    public void SetRageBarText(int rage)
    {
        rageBarText.text = rage.ToString();
        rageBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
    }

    public void SetMinigunRageCost(int cost)
    {
        textMinigunRageCost.text = cost.ToString();
        textMinigunRageCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
    }
}
