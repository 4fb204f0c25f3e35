/*
 * Draws one 194x256 book page as a UI Graphic whose vertices come from one of the parent menu's
 * four flip animations, chosen by page side and OutsidePageAnimationMode. Init must run once
 * before anything is drawn. SetRotateValue turns a drag value into this page's own scroll and fade
 * according to its position and side, then marks the graphic dirty so that OnPopulateMesh rebuilds
 * the mesh from those values.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaPageGraphics : Graphic {
	public const int Width = 194;
	public const int Height = 256;

	[SerializeField]
	private Texture customTexture;

	private bool inited;
	private ZombiepediaMenu.PageSideType pageSideType;
	private ZombiepediaMenu.PagePositionType positionType;
	private RectTransform mainRect;
	private float scrollValue;
	private float fadeValue;
	private Color fadeColor;
	private ZombiepediaMenu parentMenu;
	/// <summary>
	/// Starting at float.MinValue means the first filtered SetRotateValue call never matches and
	/// always redraws.
	/// </summary>
	private float lastScrollValue = float.MinValue;
	private float lastFadeValue = float.MinValue;

	public override Texture mainTexture {
		get {
			return customTexture == null ? s_WhiteTexture : customTexture;
		}
	}

	public ZombiepediaMenu.PageSideType PageSide {
		get {
			return pageSideType;
		}
	}

	public bool OutsidePageAnimationMode {
		get;
		set;
	}

	/// <summary>
	/// Init sets this to -1; a negative value means the fade comes from the eased fadeValue, while
	/// zero or more overrides it in OnPopulateMesh.
	/// </summary>
	public float HardFade {
		get;
		set;
	}

	private ZombiepediaAnimation Animation {
		get {
			if(OutsidePageAnimationMode) {
				if(pageSideType == ZombiepediaMenu.PageSideType.Left) {
					return parentMenu.AnimationFlipOutLeft;
				}
				return parentMenu.AnimationFlipOutRight;
			}
			if(pageSideType == ZombiepediaMenu.PageSideType.Left) {
				return parentMenu.AnimationFlipLeft;
			}
			return parentMenu.AnimationFlipRight;
		}
	}

	public void Init(ZombiepediaMenu parentMenu, ZombiepediaMenu.PageSideType pageSideType, ZombiepediaMenu.PagePositionType positionType) {
		if(inited) {
			throw new System.InvalidOperationException("Trying to init book graphic more than one time");
		}
		inited = true;
		this.pageSideType = pageSideType;
		this.positionType = positionType;
		this.parentMenu = parentMenu;
		mainRect = (RectTransform)transform;
		mainRect.sizeDelta = new Vector2(Width, Height);
		// With a bottom-left pivot, the left page at x = -194 ends exactly at the origin, and the
		// right page starts at x = 1.
		mainRect.pivot = new Vector2(0f, 0f);
		raycastTarget = false;
		if(pageSideType == ZombiepediaMenu.PageSideType.Left) {
			mainRect.anchoredPosition = new Vector2(-Width, 0f);
		}
		if(pageSideType == ZombiepediaMenu.PageSideType.Right) {
			mainRect.anchoredPosition = new Vector2(1f, 0f);
		}
		HardFade = -1f;
	}

	public void SetTexture(Texture t) {
		customTexture = t;
	}

	private float GetFadeValue() {
		var value = 0f;
		var min = 0f;
		var max = 0.6f;
		var ease = Interpolate.EaseType.EaseInQuint;
		// The arguments give a start of 0, a span of 0.6 and fadeValue as progress over a duration
		// of 1, so the shade never passes 0.6.
		value = Interpolate.Ease(ease)(min, max - min, fadeValue, 1f);
		return value;
	}

	protected override void OnPopulateMesh(VertexHelper vh) {
		// Unity can rebuild the mesh before Init has run, when parentMenu is still null, so
		// nothing is drawn until then.
		if(!inited) return;
		var animation = Animation;
		if(HardFade < 0f) {
			animation.SetFade(GetFadeValue(), fadeColor);
		} else {
			animation.SetFade(HardFade, fadeColor);
		}
		animation.UpdateVerticies(vh, scrollValue, false);
	}

	/// <summary>
	/// value is the drag amount, negative when it belongs to the left side. For example, on the
	/// front left page with the left page grabbed, value -0.4 gives a black fade of 0.6 and a
	/// scroll of 0.4. With the right page grabbed, the same -0.4 gives a fade of 0.4 and a scroll
	/// of 1.
	/// </summary>
	public void SetRotateValue(float value, ZombiepediaMenu.PageSideType grabbedPage, bool filterUseless = false) {
		fadeValue = 0f;
		// Fade and colour are reset on every call; only the branches below that darken the page
		// switch the colour to black.
		fadeColor = Colors.ZombiepediaFade;
		//right page
		if(positionType == ZombiepediaMenu.PagePositionType.Front && pageSideType == ZombiepediaMenu.PageSideType.Right) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Left) {
				fadeValue = Mathf.Clamp(value, 0f, 1f);
			}
			if(grabbedPage == ZombiepediaMenu.PageSideType.Right) {
				fadeValue = Mathf.Clamp(1f - value, 0f, 1f);
				fadeColor = Color.black;
			}
			// Any grab other than this page's own side keeps the front page at full scroll.
			if(grabbedPage != ZombiepediaMenu.PageSideType.Right) {
				value = 1f;
			}
		}
		//left page
		if(positionType == ZombiepediaMenu.PagePositionType.Front && pageSideType == ZombiepediaMenu.PageSideType.Left) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Right) {
				fadeValue = Mathf.Clamp(-value, 0f, 1f);
			}
			if(grabbedPage == ZombiepediaMenu.PageSideType.Left) {
				fadeValue = Mathf.Clamp(1f + value, 0f, 1f);
				fadeColor = Color.black;
			}
			if(grabbedPage != ZombiepediaMenu.PageSideType.Left) {
				value = -1f;
			}
			// Negating maps the left side's negative drag onto the 0..1 range that the final clamp
			// keeps.
			value = -value;
		}
		//invisible page
		if(positionType == ZombiepediaMenu.PagePositionType.Invisible && pageSideType == ZombiepediaMenu.PageSideType.Left) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Right) {
				fadeValue = Mathf.Clamp(1f + value, 0f, 1f);
				fadeColor = Color.black;
			}
			if(grabbedPage != ZombiepediaMenu.PageSideType.Right) {
				// An invisible page stays at scroll 0 unless the opposite page is being dragged.
				value = 0f;
			}
			value = -value;
		}
		if(positionType == ZombiepediaMenu.PagePositionType.Invisible && pageSideType == ZombiepediaMenu.PageSideType.Right) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Left) {
				fadeValue = Mathf.Clamp(1f - value, 0f, 1f);
				fadeColor = Color.black;
			}
			if(grabbedPage != ZombiepediaMenu.PageSideType.Left) {
				value = 0f;
			}
		}
		//back page
		if(positionType == ZombiepediaMenu.PagePositionType.Back && pageSideType == ZombiepediaMenu.PageSideType.Left) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Left) {
				fadeValue = Mathf.Clamp(-value, 0f, 1f);
			} else {
				fadeValue = 1f;
			}
			value = 1f;
		}
		if(positionType == ZombiepediaMenu.PagePositionType.Back && pageSideType == ZombiepediaMenu.PageSideType.Right) {
			if(grabbedPage == ZombiepediaMenu.PageSideType.Right) {
				fadeValue = Mathf.Clamp(value, 0f, 1f);
			} else {
				fadeValue = 1f;
			}
			value = 1f;
		}
		value = Mathf.Clamp(value, 0f, 1f);
		// filterUseless skips SetAllDirty and the mesh rebuild when the clamped scroll and the
		// fade exactly match the last applied values.
		if(filterUseless && value == lastScrollValue && fadeValue == lastFadeValue) return;
		lastScrollValue = value;
		lastFadeValue = fadeValue;
		scrollValue = value;
		SetAllDirty();
	}
}
