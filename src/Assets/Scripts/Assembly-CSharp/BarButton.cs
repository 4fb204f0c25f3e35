/*
 * A top-bar button for coins, premium currency or fuel that, on click, pulses its icon and opens
 * the matching menu. Init must be called to set the bar type and icon and to register the click
 * listener, and Awake requires MenuManager to exist already. The pulse runs on a duplicate Image
 * made as a child of the icon; the real icon is hidden until the tween completes.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BarButton : MonoBehaviour
{
	[SerializeField]
	private MenuManager.Bar barType;
	private Image scalingImage;
	private Tween tweenImageScale;
	private Image imageToScale;
	
	private void Awake()
	{
		if (MenuManager.Instance == null)
		{
			throw new Exception("MenuManager must be assigned before BarButton.Awake()");
		}
	}

	public void Init(MenuManager.Bar barType, Image imageToScale)
	{
		this.barType = barType;
		this.imageToScale = imageToScale;
		Button component = base.GetComponent<Button>();
		component.onClick.AddListener(OnBarButtonClick);
	}

	private void PrepareScalingImage()
	{
		// The copy is created on first use; later clicks reuse it and reset its scale to 1, since
		// a killed tween may have left it part-way.
		if (scalingImage == null)
		{
			scalingImage = UnityEngine.Object.Instantiate<Image>(CommonUIPrefabs.Instance.Image, imageToScale.transform, false);
			scalingImage.gameObject.name = imageToScale.gameObject.name + "_scale";
			scalingImage.sprite = imageToScale.sprite;
			scalingImage.SetNativeSize();
			scalingImage.gameObject.SetActive(true);
		}
		else
		{
			scalingImage.gameObject.SetActive(true);
			scalingImage.transform.localScale = Vector3.one;
		}
		imageToScale.enabled = false;
	}

	private void OnBarButtonClick()
	{
		// Killing the running pulse first lets rapid clicks restart it instead of stacking tweens.
		TweenUtils.KillAndNull(ref tweenImageScale);
		PrepareScalingImage();
		// Scales to 1.5 over 0.1 s, and two Yoyo loops bring it back, so the whole pulse takes 0.2
		// s.
		tweenImageScale = scalingImage.rectTransform.DOScale(1.5f, 0.1f);
		tweenImageScale.SetEase(Ease.OutCirc);
		tweenImageScale.SetLoops(2, LoopType.Yoyo);
		tweenImageScale.OnComplete(TweenComplete);
		tweenImageScale.OnKill(delegate
		{
			tweenImageScale = null;
		});
		switch (barType)
		{
		// Coins and premium both open the assistant pack shop on its coins tab, and only if it
		// isn't already showing. Fuel presents the stamina menu on every click.
		case MenuManager.Bar.CoinsBar:
		case MenuManager.Bar.PremBar:
			if (!MenuManager.Instance.GetMenu<AssistantPackShopMenu>().IsShowing)
			{
				MenuManager.Instance.Present<AssistantPackShopMenu>(delegate(AssistantPackShopMenu m)
				{
					m.Init(AssistantPackShopMenu.OpenState.Coins, false);
				});
			}
			break;
		case MenuManager.Bar.FuelBar:
			MenuManager.Instance.Present<StaminaMenu>();
			break;
		default:
			throw new Exception("Unexpected clicked bar type: " + barType);
		}
	}

	private void TweenComplete()
	{
		scalingImage.gameObject.SetActive(false);
		imageToScale.enabled = true;
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref tweenImageScale);
	}
}
