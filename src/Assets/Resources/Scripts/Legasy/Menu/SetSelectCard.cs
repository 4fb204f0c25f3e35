/*
 * Shows one set on the set-select screen: its locked or unlocked state, its star progress, its
 * reward, and enter and claim buttons. Init runs once, wires the buttons and draws the card. After
 * that, UpdateCard redraws it whenever the card is enabled and after a reward is claimed.
 * UpdateCard first copies state into fields (from SetManager and MissionsStorage in Default mode,
 * or fixed zeros and false in ComingSoon mode), then the text, material and reward-panel steps and
 * the visibility toggles read only those fields. The "enter" action itself is left to the
 * enterToSet callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSelectCard : MonoBehaviour
{
	public enum CardMode { None, Default, ComingSoon}
	public int SetId { get; private set; }
	public CardMode Mode {get; private set;}

	[SerializeField] TextV2 starBarContent;
	[SerializeField] TextV2 title;
	[SerializeField] TextV2 btnEnterContent;
	[SerializeField] TextV2 textCollect;
	[SerializeField] TextV2 textToUnlock;
	[SerializeField] TextV2 completeLabel;
	[SerializeField] TextV2 claimDescription;
	[SerializeField] TextV2 needStars;
	[SerializeField] TextV2 comingSoon;

	[SerializeField] RectTransform starBar;
	[SerializeField] RectTransform completeHolder;
	[SerializeField] Image setTitleImage;
	[SerializeField] VerticalLayoutGroup lockedInfo;
	[SerializeField] Button btnEnter;
	[SerializeField] PrefabInstance claimButton;
	[SerializeField] Image setImage;
	[SerializeField] Button bigEnterButton;
	[SerializeField] PrefabInstance rewardPanel;
	[SerializeField] RectTransform claimHolder;
	[SerializeField] Sprite setTitleSpriteEven;
	[SerializeField] Sprite setTitleSpriteUneven;
	[SerializeField] SpriteHolder setImages;

	[SerializeField] MaterialGroupReplacer setImageMaterialReplacer;

	bool inited;
	System.Action<SetSelectCard> enterToSet;
	QuestReward reward;
	bool setUnlocked;
	bool haveRewardToClaimNow;
	int earnedStarsInSet;
	int maxStarsInSet;
	int neededStars;
	bool setRewardClaimed;
	Sprite setBackground;

	public void Init(int setId, System.Action<SetSelectCard> enterToSet, CardMode mode)
	{
		// A second Init is ignored with a warning, so buttons are never wired twice and the set id
		// and mode never change.
		if (inited)
		{
			Debug.LogWarning("Trying to init set select card more then 1 time", this);
			return;
		}
		inited = true;

		SetId = setId;
		this.enterToSet = enterToSet;
		Mode = mode;

		bigEnterButton.onClick.AddListener(OnBtnEnterClicked);
		btnEnter.onClick.AddListener(OnBtnEnterClicked);

		claimButton.GetInstance<GreenButton>().onClick.AddListener(OnClaimRewardClick);
		claimHolder.gameObject.SetActive(true);

		UpdateCard();
	}

	void OnEnable()
	{
		// Before Init there is no set id or mode, so redrawing is skipped.
		if(!inited)
		{
			return;
		}
		UpdateCard();
	}

	private void UpdateCard() 
		{
			// State must be read first, because every later step reads the cached fields.
			UpdateCurrentStateVariables();

			UpdateTexts();

			UpdateImageMaterial();

			UpdateRewardPanel();

			starBar.gameObject.SetActive(setUnlocked);
			completeHolder.gameObject.SetActive(setRewardClaimed);

			// Title backgrounds alternate by set parity; for example, set 3 gets
			// setTitleSpriteUneven.
			setTitleImage.sprite = SetId % 2 == 0 ? setTitleSpriteEven : setTitleSpriteUneven;
			// The locked-info block appears only for a locked set in Default mode; ComingSoon
			// cards show their own label instead.
			lockedInfo.gameObject.SetActive(!setUnlocked && Mode == CardMode.Default);
			// Enter and claim are exclusive: while a reward is waiting to be claimed, only the
			// claim button is shown.
			btnEnter.gameObject.SetActive(setUnlocked && !haveRewardToClaimNow);
			claimButton.gameObject.SetActive(haveRewardToClaimNow);
			setImage.sprite = setBackground;

			comingSoon.gameObject.SetActive(Mode == CardMode.ComingSoon);
			
		}

		private void UpdateCurrentStateVariables() 
		{
			// ComingSoon uses fixed values and never queries the managers. CardMode.None falls
			// through to the exception, so a card cannot be drawn in that mode.
			if(Mode == CardMode.ComingSoon)
			{
				reward = null;
				setUnlocked = false;
				haveRewardToClaimNow = false;
				earnedStarsInSet = 0;
				maxStarsInSet = 0;
				neededStars = 0;
				setRewardClaimed = false;
			}
			else if(Mode == CardMode.Default)
			{
            	reward = SetManager.Instance.ExtractReward(SetId);
            	setUnlocked = SetManager.Instance.IsSetUnlocked(SetId);
            	haveRewardToClaimNow = SetManager.Instance.IsHaveRewardForClaimNow(SetId);
            	earnedStarsInSet = MissionsStorage.Instance.GetEarnedStars(SetId);
            	maxStarsInSet = MissionsStorage.Instance.GetMaxStars(SetId);
            	neededStars = SetManager.Instance.GetStarsNeeded(SetId);
            	setRewardClaimed = SetManager.Instance.IsSetRewardClaimed(SetId);
			}
			else
			{
				throw new System.Exception("Undefined card mode: " + Mode);
			}

			
            // The background sprite is looked up as "set" followed by the id, for example "set4".
            // A missing sprite throws in every mode, including ComingSoon.
            if (!setImages.TryGetSprite("set" + SetId, out setBackground))
            {
                throw new System.Exception("Not found background, set: " + SetId);
            }
		}

		private void UpdateTexts()
		{
			starBarContent.text = string.Format("{0}/{1}", earnedStarsInSet, maxStarsInSet);
            title.text = LocalizationManager.Instance.Get("menu.SetSelect.Title") + " " + SetId;
            btnEnterContent.text = LocalizationManager.Instance.Get("menu.SetSelect.EnterButton");
            textCollect.text = LocalizationManager.Instance.Get("menu.SetSelect.Collect");
            textToUnlock.text = LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock");
            completeLabel.text = LocalizationManager.Instance.Get("menu.SetSelect.Complete");
            claimDescription.text = LocalizationManager.Instance.Get("menu.SetSelect.ClaimDescription");
            comingSoon.text = LocalizationManager.Instance.Get("menu.SetSelect.ComingSoon");
            needStars.text = neededStars.ToString();
		}

		private void UpdateImageMaterial()
		{
			// The replacer ends up enabled exactly when the set is locked; it is switched off
			// first so that each redraw starts from the disabled state.
			if (setImageMaterialReplacer.enabled)
            {
                setImageMaterialReplacer.enabled = false;
            }
            if (!setUnlocked)
            {
                setImageMaterialReplacer.enabled = true;
            }
		}

		private void UpdateRewardPanel()
		{
			 // The reward is shown only for an unlocked set whose reward has not been claimed yet;
			 // the claim description follows the same rule.
			 bool rewardPanelEnabled = setUnlocked && !setRewardClaimed;
            rewardPanel.gameObject.SetActive(rewardPanelEnabled);
            claimDescription.gameObject.SetActive(rewardPanelEnabled);

            if (rewardPanelEnabled)
            {
                rewardPanel.GetInstance<RewardPanel>().Set(reward, false, false);
            }
		}

	void OnBtnEnterClicked()
	{
		if(enterToSet != null)
		{
			enterToSet(this);
		}
	}

	void OnClaimRewardClick()
    {
        // The button is hidden before the reward is given. The fly animation uses the same reward
        // object, and UpdateCard then re-reads state so the card reflects the claim.
        claimButton.gameObject.SetActive(false);
        reward.Give(true, true, DropManager.RandomSeed.Common);
        SetManager.Instance.ClaimReward(SetId);

        rewardPanel.GetInstance<RewardPanel>().AnimateFlyingReward(reward, null, false);
        UpdateCard();
    }

	void OnDestroy()
	{
		// Leaves the material replacer disabled when the card is destroyed.
		if(setImageMaterialReplacer.enabled)
		{
			setImageMaterialReplacer.enabled = false;
		}
	}
}
