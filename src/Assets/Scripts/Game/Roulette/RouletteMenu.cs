/*
 * Window that hosts the roulette. Awake builds the controller, lever, spin tweens and a private
 * copy of the fade material, and if a saved reward is still pending it restores the wheel at that
 * reward. Pulling the lever picks a reward, starts the spin and records the launch date. Claiming,
 * by button or by hiding the window, gives the central reward and clears the pending one. The
 * controller's canvas-fade event switches the lighting and tweens the fade colour.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteMenu : WindowMenu
{
	[SerializeField] private RouletteScriptable assetScriptable;
	[SerializeField] private RectTransform holderController;
	[SerializeField] private RectTransform holderLever;
	[SerializeField] private Button buttonClaim;
	[SerializeField] private TextV2 labelButtonBack;
	[SerializeField] private Button buttonBack;
	[SerializeField] private RectTransform holderChestPlace;
	[SerializeField] private MaterialGroupReplacer canvasMaterialReplacer;
	[SerializeField] private Button fullScreenClaim;
	
	private Material canvasMaterialCopy;
	private Tween fadeCanvasTween;
	private RouletteTweens rouletteTweens;
	private bool needSyncOnHide;

	public RouletteController Controller { get; private set; }
	public RouletteLever Lever { get; private set; }
	
	protected override void Awake()
	{
		base.Awake();

		// The order matters: the controller is set up with rewards and lamps before lighting modes
		// are switched on it.
		Controller = Instantiate(assetScriptable.PrefabController, holderController, false);
		Controller.Init(holderChestPlace);
		Controller.ResetRotation();
		Controller.CreateRewards(RouletteManager.Instance.RewardsConfig.QuestRewardsClone);
		Controller.CreateLamps();
		Controller.ToggleCanvasFade += OnToggleCanvasFade;

		// A reward that is still pending from a saved game is restored below through
		// SetupRewardForClaim instead of the initial lighting.
		var haveReward = RouletteManager.Instance.NextWinRewardID != RouletteManager.UndefinedID;
		if (!haveReward)
			Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);
		
		Lever = Instantiate(assetScriptable.PrefabLever, holderLever);
		// The lever asks the manager's availability each time through this callback, so a spin is
		// only possible while the feature is available.
		Lever.Init(IsRotationAvailable);
		Lever.DisabledPositionReached += OnDisabledPositionReached;
		
		rouletteTweens = new RouletteTweens();
		rouletteTweens.Init(Controller);

		// The material is copied so that the fade tween's colour changes stay off the shared
		// asset. OnDestroy destroys the copy.
		canvasMaterialCopy = Instantiate(assetScriptable.CanvasFadeMaterial);
		canvasMaterialReplacer.Material = canvasMaterialCopy;

		if (haveReward)
		{
			SetupRewardForClaim();
		}

		buttonClaim.onClick.AddListener(OnButtonClaimClicked);

		// The full-screen claim area is shown only while the canvas fade is active.
		fullScreenClaim.gameObject.SetActive(false);
		fullScreenClaim.onClick.AddListener(OnButtonClaimClicked);

		labelButtonBack.text = LocalizationManager.Instance.Get("gui.btn.back");

		buttonBack.onClick.AddListener(OnButtonCloseClick);
	}

	private void OnButtonCloseClick()
	{
		// The back button is hidden during a spin, so clicks are ignored until then.
		if (!buttonBack.gameObject.activeSelf)
			return;

		RaiseMenuClosed();
	}

	private void OnDisabledPositionReached()
	{
		// Production builds show a warning. Other builds throw so that the case is noticed.
		if (Game.IsProduction)
		{
			WarningMessageManager.Instance.ShowMessage("FAILED TO ROTATE!");
		}
		else
		{
			throw new Exception("Roulette: Unexpected case. Rotating is unavilable but lever disabled position reached.");
		}
	}

	private bool IsRotationAvailable()
	{
		return RouletteManager.Instance.IsFeatureAvailable;
	}

	public override void Show()
	{
		base.Show();
		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
	}
	
	/// <summary>
	/// Closing the window also claims a reward that is ready. It then synchronizes only if a spin
	/// or claim happened while the window was open.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		TryClaim();
		if (needSyncOnHide)
			SyncManager.Instance.Synchronize(false);
	}

	/// <summary>
	/// The lever subscription, the map UI state and the high-FPS request are paired with OnDisable.
	/// FPS requests are keyed by this type's name.
	/// </summary>
	private void OnEnable()
	{
		Lever.LeverSnappedManual += OnLeverSnappedManual;
		
		MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);

		FpsManager.Instance.PushHighFps(GetType().Name);
	}
	
	private void OnDisable()
	{
		Lever.LeverSnappedManual -= OnLeverSnappedManual;
		
		// MapController may already be gone during teardown.
		if (MapController.Instance != null)
			MapController.Instance.ToggleUI(MapController.MapUIStates.Default);

		FpsManager.Instance.PopFps(GetType().Name);
	}

	private void OnLeverSnappedManual()
	{
		DebugUtils.Log();
		
		// The reward must be selected before Rotate, because Rotate reads the destination angle
		// for it.
		RouletteManager.Instance.SelectNextReward();
		
		rouletteTweens.Rotate();

		SoundManager.Instance.TryPlayOn<SoundsRoulette>(m => m.PlayRouletteRoll());

		// Hides the way back so the spin cannot be left midway. SetLastLaunchNow then uses up
		// today's spin.
		buttonBack.gameObject.SetActive(false);
		RouletteManager.Instance.SetLastLaunchNow();
		needSyncOnHide = true;
	}

	private void OnButtonClaimClicked()
	{
		if (TryClaim())
			RaiseMenuClosed();
	}

	private bool TryClaim()
	{
		// Does nothing until the controller reports that the reward can be claimed.
		if (!Controller.ReadyToClaim)
			return false;
		
		DebugUtils.Log("ReadyToClaim");

		Controller.GiveCentralReward();
		Lever.UnSnapLever();
		Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);
		RouletteManager.Instance.ClearNextReward();
		needSyncOnHide = true;
		return true;
	}

	private void SetupRewardForClaim()
	{
		Lever.SnapLever();
		
		// Zero full rotations: the wheel is placed straight on the reward segment, with no spin.
		var angle = RouletteManager.Instance.GetDestinationAngleForNextReward(0);
		
		Controller.SetRotation(angle);
		Controller.Lighting.SwitchMode(Roulette.Lighting.RewardInitial);
		Controller.PlaceCentralReward(false);
	}

	private void OnToggleCanvasFade(bool active)
	{
		if (active)
		{
			Controller.Lighting.SwitchMode(Roulette.Lighting.Freeze);
		}
		else
		{
			Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);	
		}
		// The fade target alpha. Turning the fade on tweens alpha from 0 to 0.71, and turning it
		// off tweens from 0.71 to 0.
		const float dim = 0.71f;
		
		var highlight = new Color(0, 0.098f, 0.302f, 0);

		float to;
		if (active)
		{
			if (!canvasMaterialReplacer.enabled)
				canvasMaterialReplacer.enabled = true;
			
			to = dim;
		}
		else
		{
			highlight.a = dim;
			to = 0;
		}

		canvasMaterialCopy.SetColor(Colors.LerpColor.Id, highlight);

		// Any running fade is killed first so that two tweens never write the colour at once.
		// OnKill clears the field once the tween ends.
		TweenUtils.KillAndNull(ref fadeCanvasTween);
		fadeCanvasTween = DOTween
			.To(() => highlight.a, h =>
			{
				highlight.a = h;
				canvasMaterialCopy.SetColor(Colors.LerpColor.Id, highlight);
			}, to, 0.5f)
			.OnComplete(() =>
			{
				// The replacer is switched off only after a fade-out completes, so the material
				// stays visible until the alpha reaches 0.
				if (!active && canvasMaterialReplacer.enabled)
					canvasMaterialReplacer.enabled = false;
			})
			.OnKill(OnEndFadeCanvas);

		fullScreenClaim.gameObject.SetActive(active);
	}

	private void OnEndFadeCanvas()
	{
		fadeCanvasTween = null;
	}
	
 	protected override void OnDestroy()
	{
		// Spin tweens and the fade tween are killed before the material copy is destroyed. The
		// roulette sound bundle is unloaded if the sound manager still exists.
		rouletteTweens.Dispose();
		rouletteTweens = null;
		
		TweenUtils.KillAndNull(ref fadeCanvasTween);

		if (canvasMaterialReplacer.enabled)
			canvasMaterialReplacer.enabled = false;
		if (SoundManager.Instance != null)
			SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsRoulette);

		Destroy(canvasMaterialCopy);
		canvasMaterialCopy = null;
		
		base.OnDestroy();
	}
}
