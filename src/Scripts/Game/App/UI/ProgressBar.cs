/*
 * Drives a UI progress bar. Setting Progress stretches a mask rect's right anchor to that fraction
 * and hides the mask near zero. Other setters recolor the foreground and glow, resize the width,
 * dim the border and background, and toggle a clock animation that is added on first use. Outside
 * production, Awake wires the speed button to raise CheatButtonClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
	/// <summary>
	/// Starts with an empty delegate, so raising it needs no null check.
	/// </summary>
	public event Action CheatButtonClicked = delegate {};
	
	[SerializeField] private Button speedButton;
	[SerializeField] private TextV2 progressText;
	[SerializeField] private RectTransform mask;
	[SerializeField] private RectTransform barMaskRect;
	[SerializeField] private GreenGlow glow;
	[SerializeField] private Image imageBorder;
	[SerializeField] private Image imageBackground;
	[SerializeField] private Image imageForeground;
	[SerializeField] private Image imageClock;
	[SerializeField, Range(0, 1)] private float progress;

	private bool isTransparentBackground;

	private JumpingAnimation clockJumping;

	public Image ImageClock {
		get { return imageClock; }
	}

	public bool ClockJumping {
		set {
			if(clockJumping == null) {
				// Created once on first set, then reused.
				clockJumping = imageClock.gameObject.AddComponent<JumpingAnimation>();
			}

			clockJumping.enabled = value;
		}
	}

	public Colors.CommonEnum Color {
		set {
			switch(value) {
				case Colors.CommonEnum.Green:
					imageForeground.color = Colors.ProgressBarGreen;
					break;
				case Colors.CommonEnum.Yellow:
					imageForeground.color = Colors.ProgressBarYellow;
					break;
				default:
					// Throws before glow.Color is set, so the glow keeps its color.
					throw new Exception("Unexpected color: " + value);
			}

			glow.Color = value;
		}
	}

	public float Width {
		set {
			RectTransform rect = (RectTransform)transform;
			Vector2 size = rect.sizeDelta;
            size.x = value;
            rect.sizeDelta = size;

            glow.RefreshWidth();
		}
	}

	public float Progress {
		get { return progress; }
		set {
			// An unchanged value skips the bar refresh.
			if(progress == value) {
				return;
			}

			progress = value;
			UpdateBar();
		}
	}

	public string Text {
		set { progressText.text = value; }
	}

	public bool IsTransparentBackground {
		get { return isTransparentBackground; }
		set {
			if(isTransparentBackground == value) {
				return;
			}

			isTransparentBackground = value;
			imageBorder.SetAlpha(value ? 0.6F : 1F);
			imageBackground.SetAlpha(value ? 0.1F : 1F);
		}
	}

	private void Awake() {
		if(!Game.IsProduction) {
			speedButton.onClick.AddListener(OnCheatButtonClicked);
		}

		// Applies the serialized progress value at startup.
		UpdateBar();
	}

	private void OnCheatButtonClicked() {
		CheatButtonClicked();
	}

	private void UpdateBar() {
		if(mask != null) {
			// Values below the threshold, such as 0.00005, count as empty.
			mask.gameObject.SetActive(progress >= 0.0001);
		}

		if(barMaskRect != null) {
			Vector2 anchorMax = barMaskRect.anchorMax;
			// A progress of 0.25 makes the mask span a quarter of its parent's width.
			anchorMax.x = progress;
			barMaskRect.anchorMax = anchorMax;
		}
	}
}
