/*
 * Shows reward amounts in one row per resource type, each tracked by a ResourceState stored at the
 * index of its Resource value. Set or Reset fills the target values, and Reset must run before any
 * setter because it creates the state list. AnimateNumbers freezes the layout at its full width,
 * hides all rows and starts a coroutine that reveals the non-zero rows one by one, each counting
 * up. The flying-reward methods hand icon positions to the game's FlyingRewardAnimator; the
 * panel-to-panel variant also adds each currency step to the destination panel's row as it lands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

public class RewardPanel : MonoBehaviour
{
	/// <summary>
	/// This is the delay between starting consecutive rows; with three non-zero rows, the last one
	/// starts at 1.4 s.
	/// </summary>
	private const float DelayBetweenNumbers				= 0.7f;
	private const float SingleNumberAnimationDuration	= 0.4f;

	public event Action<Toggle> ToggleInfoClicked = delegate {};

	public Toggle ToggleInfo { get { return toggleInfo; } }

	/// <summary>
	/// Only coins and premium map to rows; any other currency throws.
	/// </summary>
	private static Resource CurrencyToResource( InGameCurrencies currency )
	{
		switch( currency )
		{
			case InGameCurrencies.Coins:	return Resource.Coins;
			case InGameCurrencies.Prem:		return Resource.Prem;
			default:						throw new Exception();
		}
	}
	
	private void Awake()
	{
		toggleInfo.onValueChanged.AddListener( OnToggleInfoValueChanged );
	}

	/// <summary>
	/// Stops a running reveal and creates the states on the first call, so setters and
	/// AnimateNumbers fail before the first Reset. It also re-enables the layout groups that
	/// AnimateNumbers disabled.
	/// </summary>
	public void Reset()
	{
		if( coAnimateNumbers != null )
		{
			StopCoroutine( coAnimateNumbers );
			coAnimateNumbers = null;
		}
		
		if( resourceStates == null )
		{
			// The list index equals the Resource value; AddResource and the target-value lookups
			// index by that cast.
			resourceStates = new List<ResourceState>( (int)Resource.Count );
			for( int i = 0; i < (int)Resource.Count; ++i )
			{
				resourceStates.Add( new ResourceState( (Resource)i, this ) );
			}
		}
		else
		{
			for( int i = 0; i < (int)Resource.Count; ++i )
			{
				resourceStates[i].Reset();
			}
		}

		DisableElements();

		SetHorizontalGroupsEnabled( true );
	}

	private void DisableElements()
	{
		for( int i = 0; i < (int)Resource.Count; ++i )
		{
			var state = resourceStates[ i ];
			state.DisableElement();				
		}
	}

	public void SetCurrency( InGameCurrencies currency, int amount )
	{
		// An invisible currency returns early and leaves its row at its previous target.
		if( MoneyManager.Instance.IsCurrencyInvisible( currency ) )
		{
			return;
		}
		
		var resource = CurrencyToResource( currency );
		SetResourceTargetValue( resource, amount );
	}

	public void SetExperience( int amount )
	{
		SetResourceTargetValue( Resource.XP, amount );
	}
	
	public void SetStamina( int amount )
	{
		SetResourceTargetValue( Resource.Stamina, amount );
	}
	
	public void SetBuffs( int amount )
	{
		SetResourceTargetValue( Resource.Buffs, amount );
	}
	
	public void SetShopBoxes( Shop.Box boxType, int amount )
	{
		Resource resource;
		switch( boxType )
		{
			case Shop.Box.Shop_Box1:		resource = Resource.Shop_Box1; break;
			case Shop.Box.LegBox:			resource = Resource.LegBox; break;
			default:						throw new Exception();
		}

		SetResourceTargetValue( resource, amount );
	}
	
	public void SetBoxes( int amount, bool showInfoButton )
	{
		SetResourceTargetValue( Resource.Boxes, amount );
		// The info toggle appears only when there is at least one item and the caller asked for
		// it.
		toggleInfo.gameObject.SetActive( amount > 0 && showInfoButton );
	}

	public void SetPossibleItems()
	{
		textItems.transform.parent.gameObject.SetActive( true );
		// The text is written directly rather than through the Boxes state, so its target is
		// unchanged, and a later AnimateNumbers rewrites this text from that target.
		textItems.text = "?";
		toggleInfo.gameObject.SetActive( true );
	}
	
	public void Set( QuestReward reward, bool showInfoButton = false, bool showPlusSign = false )
	{
		// Resetting first zeroes every row, so resources absent from this reward end up hidden.
		Reset();
		this.showPlusSign = showPlusSign;

		foreach( var pair in reward.Currencies.Where( c => c.Key != InGameCurrencies.Spins ) )
		{
			SetCurrency( pair.Key, pair.Value );
		}
		
		SetExperience( reward.XP );
		SetStamina( reward.Stamina );
		// Random and listed buffs share one row; for example, 2 random buffs and 3 listed ones
		// give 5.
		SetBuffs( reward.RandomBuffs + reward.BuffList.Count() );

		foreach( var pair in reward.Packs )
		{
			if( pair.Value > 0 )
			{
				SetShopBoxes( pair.Key, pair.Value );
			}
		}
		// The items row counts items and car parts plus paints; for example, 4 items and 1 paint
		// show 5.
		SetBoxes( reward.TotalItemsAndCarPartsCount + reward.TotalPaints, showInfoButton );
	}

	private void OnToggleInfoValueChanged( bool isOn )
	{
		ToggleInfoClicked( toggleInfo );
	}
	
	/// <summary>
	/// The call is ignored while a reveal is running. PrepareToAnimate writes the final values
	/// first so the forced canvas update measures the full width, which is then pinned before the
	/// groups are disabled, keeping rows from shifting as they appear.
	/// </summary>
	public void AnimateNumbers( Action lastItemAppearedCallback = null )
	{
		if( coAnimateNumbers != null )
		{
			return;
		}

		for( int i = 0; i < (int)Resource.Count; ++i )
		{
			var state = resourceStates[ i ];
			state.PrepareToAnimate();
		}
		
		// Update menu layout
		Canvas.ForceUpdateCanvases();

		SetHorizontalGroupsEnabled( false );
		
		DisableElements();
		
		coAnimateNumbers = StartCoroutine( CoAnimateNumbers( lastItemAppearedCallback ) );
	}

	private IEnumerator CoAnimateNumbers( Action lastItemAppearedCallback )
	{
		// Only rows with a non-zero target take part. For example, coins 100 and XP 50 give a
		// count of 2: coins animate, then a 0.7 s wait, then XP, with no wait after the last row
		// before the callback.
		var activeNumbers = resourceStates.Where( s => s.TargetValue != 0 );
		int count = activeNumbers.Count();

		int i = 0;
		foreach( var state in activeNumbers )
		{
			state.Animate();
			
			if( ++i < count )
			{
				yield return new WaitForSeconds( DelayBetweenNumbers );
			}
		}

		// The handle is cleared before the callback, so the callback may start another
		// AnimateNumbers.
		coAnimateNumbers = null;
		
		if( lastItemAppearedCallback != null )
		{
			lastItemAppearedCallback();
		}
	}

	/// <summary>
	/// When enabling, a width of -1 clears the pinned preferred width. When disabling, a
	/// LayoutElement is added if missing and fixed to the current preferred width, so the panel
	/// keeps its size while the groups are off.
	/// </summary>
	private void SetHorizontalGroupsEnabled( bool isEnabled )
	{
		var layoutElement = gameObject.GetComponent< LayoutElement >();
		if( isEnabled )
		{
			if( layoutElement != null )
			{
				layoutElement.preferredWidth = -1;
			}
		}
		else
		{
			if( layoutElement == null )
			{
				layoutElement = gameObject.AddComponent< LayoutElement >();
			}
			layoutElement.preferredWidth = LayoutUtility.GetPreferredWidth( ( RectTransform )transform );
		}
		GetComponent< HorizontalLayoutGroup >().enabled = isEnabled;
		GetComponent< ContentSizeFitter >().enabled = isEnabled;
		
		for( int i = 0; i < (int)Resource.Count; ++i )
		{
			var state = resourceStates[ i ];
			state.SetLayoutGroupEnabled( isEnabled );
		}
	}

	public void AnimateFlyingReward( QuestReward reward, Action completeCallback = null, bool shiftItemsDestPosDown = false )
	{
		// Only start positions come from this panel's icons here.
		Game.Instance.FlyingRewardAnimator.AnimateReward( reward,
														  SetStartPosition,
														  completeCallback,
														  FlyingMoney.Options.None,
														  null,
														  shiftItemsDestPosDown
														  );
	}

	public void AnimateFlyingRewardToRewardPanel( QuestReward reward, RewardPanel destPanel, Action completeCallback = null )
	{
		// Each landed currency step is added to the destination's matching row; a currency other
		// than coins or premium throws inside CurrencyToResource.
		var onCurrencyStepCompleted = new FlyingRewardAnimator.CurrencyStepCompletedCallback(
			( currency, amountInStep ) => { destPanel.AddResource( CurrencyToResource( currency ), amountInStep ); }
		);
		
		Game.Instance.FlyingRewardAnimator.AnimateReward( reward,
														  ( rewardType, positions ) => SetPositions( rewardType, positions, destPanel ),
														  completeCallback,
														  FlyingMoney.Options.None,
														  onCurrencyStepCompleted,
														  false
														  );
	}

	/// <summary>
	/// Raises the target and animates without the fade reset, so the number tweens from its current
	/// display value up to the new total.
	/// </summary>
	private void AddResource( Resource resource, int amount )
	{
		var state = resourceStates[ ( int )resource ];
		state.TargetValue += amount;
		state.Animate( false );
	}

	private void SetPositions( RewardType rewardType, FlyingRewardAnimator.Positions positions, RewardPanel destPanel )
	{
		SetStartPosition( rewardType, positions );
		destPanel.SetEndPosition( rewardType, positions );
	}

	private void SetStartPosition( RewardType rewardType, FlyingRewardAnimator.Positions positions )
	{
		positions.StartPosition = GetAnimPosition( rewardType, true );
	}

	private void SetEndPosition( RewardType rewardType, FlyingRewardAnimator.Positions positions )
	{
		positions.EndPosition = GetAnimPosition( rewardType, false );
	}
	
	public Image GetImageForRewardType( RewardType rewardType )
	{
		switch( rewardType )
		{
			case RewardType.Coins:				return imageCoins;
			case RewardType.Prem:				return imagePrem;
			case RewardType.Experience:			return imageExp;
			case RewardType.Stamina:			return imageStamina;
			case RewardType.ShopBox1:			return imageShopBox1;
			case RewardType.LegBox:				return imageLegBox;
			case RewardType.Items:				return imageItems;
			case RewardType.Buffs:				return imageBuffs;
			case RewardType.Paints:				return imagePaints;
			default:
				Debug.LogWarning( "GetImageForRewardType " + rewardType );
				return null;
		}
	}
	
	/// <summary>
	/// Returns null for reward types without an icon, after GetImageForRewardType logs a warning.
	/// </summary>
	private FlyingMoney.AnimPosition GetAnimPosition( RewardType rewardType, bool isStart )
	{
		var image = GetImageForRewardType( rewardType );
		if( image == null )
		{
			return null;
		}
		return new FlyingMoney.AnimPosition( image );
	}

	private void SetResourceTargetValue( Resource resource, int value )
	{
		resourceStates[ (int)resource ].SetValue( value );
	}

	private int GetResourceTargetValue( Resource resource )
	{
		return resourceStates[ (int)resource ].TargetValue;
	}
	
	private TextV2 GetTextForResource( Resource resource )
	{
		switch( resource )
		{
			case Resource.Coins:		return textCoins;
			case Resource.Prem:			return textPrem;
			case Resource.XP:			return textExp;
			case Resource.Stamina:		return textStamina;
			case Resource.Buffs:		return textBuffs;
			case Resource.Shop_Box1:	return textShopBox1;
			case Resource.LegBox:		return textLegBox;
			case Resource.Boxes:		return textItems;
			default:					throw new InvalidOperationException( resource.ToString() );
		}
	}

	/// <summary>
	/// Only coins, XP and items have animators; the other rows never play the clip.
	/// </summary>
	private Animator GetAnimator( Resource resource )
	{
		switch( resource )
		{
			case Resource.Coins:		return animatorCoin;
			case Resource.XP:			return animatorExp;
			case Resource.Boxes:		return animatorItems;
			default:					return null;
		}
	}
	
	public TextV2 GetTextForCurrency( InGameCurrencies currency )
	{
		switch( currency )
		{
			case InGameCurrencies.Coins:		return textCoins;
			case InGameCurrencies.Prem:			return textPrem;
			default:							throw new Exception();
		}
	}
	
	#region Private nested
	private enum Resource
	{
		Coins,
		Prem,
		XP,
		Stamina,
		Buffs,
		Shop_Box1,
		LegBox,
		Boxes,

		Count
	}

	/// <summary>
	/// TargetValue is the amount to reach, and DisplayValue is what the text currently shows.
	/// </summary>
	private class ResourceState
	{
		private RewardPanel		panel;
		private TextV2			text;
		private CanvasGroup		parentObject;
		private Tween			tweenText;
		private Tween			tweenFade;
		private Animator		animator;
		private SectionSelector	sectionSelector;
		private bool			animatorStarted;

		public int TargetValue
		{
			get;
			set;
		}
		
		public int DisplayValue
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Expects the text's parent to hold a CanvasGroup for fading, and a SectionSelector two
		/// levels above the animator when there is one.
		/// </summary>
		public ResourceState( Resource resource, RewardPanel panel )
		{
			this.panel = panel;
			this.text = panel.GetTextForResource( resource );
			this.parentObject = text.transform.parent.GetComponent<CanvasGroup>();
			this.animator = panel.GetAnimator( resource );
			if( animator != null )
			{
				this.sectionSelector = animator.transform.parent.parent.GetComponent<SectionSelector>();
			}
		}

		/// <summary>
		/// Restores full alpha so that a fade cut short does not leave the row half transparent.
		/// </summary>
		private void KillFadeTween()
		{
			TweenUtils.KillAndNull( ref tweenFade, false );
			parentObject.alpha = 1;
		}
		
		public void Reset()
		{
			animatorStarted = false;
			TargetValue = 0;
			TweenUtils.KillAndNull( ref tweenText, false );
			KillFadeTween();
			SetDisplayText( 0, true );
			if( sectionSelector != null )
			{
				sectionSelector.ActiveSectionIndex = 0;
			}
		}

		public void PrepareToAnimate()
		{
			TweenUtils.KillAndNull( ref tweenText, false );
			KillFadeTween();
			SetDisplayText( TargetValue, true );
		}
		
		/// <summary>
		/// A zero target hides the row and returns false. Otherwise the row fades in over 0.2 s
		/// with counting sounds, and values above 1 tween over 0.4 s with OutCubic; a target of 250
		/// starts at 1 and counts up to 250.
		/// </summary>
		public bool Animate( bool resetStartValue = true )
		{
			TweenUtils.KillAndNull( ref tweenText, false );
			
			if( TargetValue == 0 )
			{
				KillFadeTween();
				parentObject.gameObject.SetActive( false );
				if( sectionSelector != null )
				{
					sectionSelector.ActiveSectionIndex = 0;
				}
				return false;
			}

			if( resetStartValue )
			{
				if( sectionSelector != null )
				{
					sectionSelector.ActiveSectionIndex = 1;
				}
				// With a non-zero target, SetDisplayText turns this 0 into 1, so the count visibly
				// starts at 1.
				SetDisplayText( 0, true );
				KillFadeTween();
				parentObject.alpha = 0;
				PlayRewardMenuCountingSound();
				tweenFade = parentObject.DOFade( 1, 0.2f ).OnKill( () => tweenFade = null );
			}

			if( TargetValue <= 1 )
			{
				SetDisplayText( TargetValue, true );
			}
			else
			{
				tweenText = DOTween.To( () => DisplayValue, v => SetDisplayText( v ), TargetValue, SingleNumberAnimationDuration )
				                   .SetEase( Ease.OutCubic )
				                   .OnKill( () => tweenText = null );
			}
			
			return true;
		}

		private void PlayRewardMenuCountingSound()
		{
			// The sound count is capped at 5 and the clicks are spread over 0.4 s; a target of 3
			// plays 3 clicks about 0.13 s apart, and 100 plays 5 clicks 0.08 s apart.
			Game.Instance.StartCoroutine( CoPlayRewardMenuCounting( TargetValue > 4 ? 5 : TargetValue ) );
		}

		private IEnumerator CoPlayRewardMenuCounting( int count )
		{
			for( int i = 0; i < count; ++i )
			{
				SoundManager.Instance.TryPlayOn< SoundsCommon >( m => m.PlayRewardMenuCounting() );
				yield return new WaitForSeconds( SingleNumberAnimationDuration / count );
			}
		}

		private void SetDisplayText( int amount, bool force = false )
		{
			// A counting row never shows 0 while its target is non-zero.
			if( amount == 0 && TargetValue != 0 )
			{
				amount = 1;
			}
			// Unforced calls skip unchanged values, so the text is not rebuilt on every tween
			// frame that rounds to the same number.
			if( !force && amount == DisplayValue )
			{
				return;
			}

			DisplayValue = amount;
			parentObject.gameObject.SetActive( amount > 0 );
			text.text = FxMoneyFormatter.FormatMoney( amount, panel.showPlusSign );
			// The clip plays once per reset cycle, and only while the reveal coroutine is running.
			if( amount > 0 && !animatorStarted && animator != null && panel.coAnimateNumbers != null )
			{
				animatorStarted = true;
				animator.Play( ClipData.HashAnim, 0, 0 );
			}
		}

		public void DisableElement()
		{
			parentObject.gameObject.SetActive( false );
		}

		/// <summary>
		/// Sets the target and the shown text at once; the row becomes visible only for positive
		/// values.
		/// </summary>
		public void SetValue( int value )
		{
			TargetValue = value;
			SetDisplayText( value, true );
		}

		public void SetLayoutGroupEnabled( bool enabled )
		{
			parentObject.GetComponent< HorizontalLayoutGroup >().enabled = enabled;
		}
	}
	#endregion

	#region Private fields
	[ SerializeField ] private TextV2	textCoins;
	[ SerializeField ] private TextV2	textPrem;
	[ SerializeField ] private TextV2	textExp;
	[ SerializeField ] private TextV2	textStamina;
	[ SerializeField ] private TextV2	textBuffs;
	[ SerializeField ] private TextV2	textShopBox1;
	[ SerializeField ] private TextV2	textLegBox;
	[ SerializeField ] private TextV2	textItems;

	[ SerializeField ] private Image 	imageCoins;
	[ SerializeField ] private Image 	imagePrem;
	[ SerializeField ] private Image 	imageExp;
	[ SerializeField ] private Image	imageStamina;
	[ SerializeField ] private Image	imageBuffs;
	[ SerializeField ] private Image	imageShopBox1;
	[ SerializeField ] private Image	imageLegBox;
	[ SerializeField ] private Image	imageItems;
	[ SerializeField ] private Image	imagePaints;
	
	[ SerializeField ] private Toggle	toggleInfo;
	[ SerializeField ] private Animator	animatorCoin;
	[ SerializeField ] private Animator	animatorExp;
	[ SerializeField ] private Animator animatorItems;

	private bool				showPlusSign;
	private List< ResourceState > resourceStates;

	/// <summary>
	/// This handle is non-null while the reveal runs; AnimateNumbers uses it as a guard, and
	/// SetDisplayText uses it to decide whether to play the animator.
	/// </summary>
	private Coroutine			coAnimateNumbers;
	#endregion
}
