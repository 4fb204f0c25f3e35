/*
 * A button for one buff type: it shows the buff's count, light sprite and animation, and raises
 * BuffCalled on click while the count is above zero. Its particles play only while every entry in
 * activeReasons is true. OnEnable and OnDisable toggle one reason, menu show and close events
 * toggle another, and outside callers toggle the panel and tutorial reasons. Init sets the type,
 * the count and the parent menu used in the menu check.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class BuffButton : MonoBehaviour
{
	public enum ActiveReason
	{
		None,
		ActiveByPanel,
		ActiveByTutorial,
		ActiveByTopMenus,
		ActiveByButtonEnabled
	}

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image buffImage;

	[SerializeField]
	private Image lightImage;

	[SerializeField]
	private Button buffButton;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private GameObject buffCircle;

	[SerializeField]
	private TextV2 buffCount;

	[SerializeField]
	private SpriteHolder lightsHolder;

	[SerializeField]
	private ParticleSystem particles;

	[SerializeField]
	private float bottomBalloonOffset;

	private BuffManager.Type buffType;

	private int count;
    /// <summary>
    /// None has no entry, and ToggleActiveReason rejects it. ButtonEnabled starts false and becomes
    /// true in OnEnable.
    /// </summary>
    private Dictionary<BuffButton.ActiveReason, bool> activeReasons = new Dictionary<BuffButton.ActiveReason, bool>()
    {
        {
            BuffButton.ActiveReason.ActiveByPanel,
            true
        },
        { BuffButton.ActiveReason.ActiveByTutorial, true },
        { BuffButton.ActiveReason.ActiveByTopMenus, true },
        { BuffButton.ActiveReason.ActiveByButtonEnabled, false }
    };
	private CommonMenu parentMenu;

	public event Action<BuffButton> BuffCalled = (BuffButton a) => {};

	public CanvasGroup CanvasGroup
	{
		get
		{
			return canvasGroup;
		}
	}

	public Image Image
	{
		get
		{
			return buffImage;
		}
	}

	public BuffManager.Type Type
	{
		get
		{
			return buffType;
		}
	}

	public float BottomBalloonOffset
	{
		get
		{
			return bottomBalloonOffset;
		}
	}

	private void Awake()
	{
		buffButton.onClick.AddListener(OnBuffButtonClicked);
	}

	/// <summary>
	/// Acts only when the value actually changes. Setting any single reason to false turns the
	/// particles off and deactivates their object, even if all the other reasons are true.
	/// </summary>
	public void ToggleActiveReason(BuffButton.ActiveReason reason, bool state)
	{
		if (reason == BuffButton.ActiveReason.None)
		{
			throw new Exception("Invalid active reason: " + reason);
		}
		if (activeReasons[reason] != state)
		{
			activeReasons[reason] = state;
			bool flag = activeReasons.All((KeyValuePair<BuffButton.ActiveReason, bool> c) => c.Value);
			particles.gameObject.SetActive(flag);
			if (flag)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
	}

	private void OnEnable()
	{
		CommonMenu.AnyMenuShowed += OnAnyMenuShowed;
		CommonMenu.AnyMenuClosed += OnAnyMenuClosed;
		ToggleActiveReason(BuffButton.ActiveReason.ActiveByButtonEnabled, true);
	}

	private void OnDisable()
	{
		CommonMenu.AnyMenuShowed -= OnAnyMenuShowed;
		CommonMenu.AnyMenuClosed -= OnAnyMenuClosed;
		ToggleActiveReason(BuffButton.ActiveReason.ActiveByButtonEnabled, false);
	}

	/// <summary>
	/// The TopMenus reason is kept if the current menu is this button's parent with no
	/// high-priority menu open, or if it is a PutItemMenu; any other menu clears it.
	/// </summary>
	private void OnAnyMenuShowed()
	{
		CommonMenu currentMenu = MenuManager.Instance.CurrentMenu;
		CommonMenu currentMenu2 = MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High);
		if ((currentMenu != null && currentMenu == parentMenu && currentMenu2 == null) || currentMenu is PutItemMenu)
		{
			return;
		}
		ToggleActiveReason(BuffButton.ActiveReason.ActiveByTopMenus, false);
	}

	/// <summary>
	/// Any menu closing restores the reason, even if other menus are still open.
	/// </summary>
	private void OnAnyMenuClosed()
	{
		ToggleActiveReason(BuffButton.ActiveReason.ActiveByTopMenus, true);
	}

	public void UpdateCount(int count)
	{
		this.count = count;
		buffCount.text = count.ToString();
	}

	/// <summary>
	/// With a null parent, the parent check in OnAnyMenuShowed never matches. The animator state
	/// played is the buff type's name.
	/// </summary>
	public void Init(BuffManager.Type buffType, int count = 1, CommonMenu parent = null)
	{
		this.buffType = buffType;
		parentMenu = parent;
		UpdateCount(count);
		Colors.SetParticlesStartColor(particles, Colors.BuffColors[buffType]);
		lightImage.sprite = BuffManager.GetBuffLight(buffType, lightsHolder);
		lightImage.SetNativeSize();
		animator.Play(buffType.ToString());
	}

	public void SetAsActive(bool isActive)
	{
		base.gameObject.SetActive(isActive);
		// Alpha and the circle object are set opposite to the active flag.
		canvasGroup.alpha = (float)(isActive ? 1 : 0);
		buffCircle.SetActive(!isActive);
	}

	private void OnBuffButtonClicked()
	{
		if (count > 0)
		{
			BuffCalled(this);
		}
	}

	public void SetScale(int scale)
	{
		// An integer scale of 2 gives (2, 2, 2), applied to the buff image and the particles only.
		Vector3 v = Vector3.one * scale;
		buffImage.transform.localScale = v;
		particles.transform.localScale = v;
	}
}
