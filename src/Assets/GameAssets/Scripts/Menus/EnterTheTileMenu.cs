/*
 * Shared frame for the map's tile windows. Awake wires the close, OK and info-toggle events once.
 * Each Show resets the window through three virtual steps, the tile picture, the stars and the
 * reward, which subclasses extend by calling the base first. OK taps reach OnButtonOKClicked only
 * while the window is showing and not locked; by default, OK just closes it.
 */
using UnityEngine;
using UnityEngine.UI;

// The window of a map tile: its picture, stars, caption, name, reward and an OK button.
public abstract class EnterTheTileMenu : WindowMenu
{
    [SerializeField] private Image tileImage;
    [SerializeField] private GameObject star1;
    [SerializeField] private GameObject star2;
    [SerializeField] private GameObject star3;
    [SerializeField] private RewardPanel rewardPanel;
    [SerializeField] private Button buttonOk;
    [SerializeField] private Image buttonOkResourceImage;
    [SerializeField] private TextV2 textCaption;
    [SerializeField] private TextV2 textName;
    [SerializeField] private TextV2 textButtonOk;

    private GameObject[] stars;

    /// <summary>
    /// The array is built once, on first read, in the order star1, star2, star3, so that a count of
    /// n lights the first n stars.
    /// </summary>
    protected GameObject[] Stars { get { return stars ?? (stars = new[] { star1, star2, star3 }); } }
    protected RewardPanel RewardPanel { get { return rewardPanel; } }
    protected Button ButtonOk { get { return buttonOk; } }
    protected Image ButtonOkResourceImage { get { return buttonOkResourceImage; } }
    protected TextV2 TextCaption { get { return textCaption; } }
    protected TextV2 TextName { get { return textName; } }
    protected TextV2 TextButtonOk { get { return textButtonOk; } }
    protected int TileIndex { get; set; }

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonOk.onClick.AddListener(OnButtonOkClickedIfShowing);
        rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
    }

    public override void Show()
    {
        base.Show();

        SetTileImage(TileIndex, MapController.Instance.MapGenerator.TilesSpriteHolder);
        SetStars();
        SetReward();
        buttonOkResourceImage.gameObject.SetActive(true);
    }

    protected virtual void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // Sprites are looked up by name, so TileIndex 3 shows "tile3".
        tileImage.sprite = tilesHolder.GetSprite("tile" + tileIndex);
    }

    protected virtual void SetStars()
    {
        foreach (var star in Stars)
            star.SetActive(false);
    }

    protected virtual void SetReward()
    {
        rewardPanel.Reset();
    }

    private void OnButtonOkClickedIfShowing()
    {
        // Drops taps while the window is locked or not showing, such as a second tap after a
        // subclass has locked it.
        if (!Locked && IsShowing)
            OnButtonOKClicked();
    }

    protected virtual void OnButtonOKClicked()
    {
        RaiseMenuClosed();
    }

    // The reward panel's info toggle: shows what the tile may give.
    protected abstract void OnToggleInfoClicked(Toggle toggle);

    // The list opened from the info toggle closed: the toggle goes off.
    protected void OnItemListMenuClosed(CommonMenu menu, CloseOptions options)
    {
        // The handler is added each time the list opens, so it removes itself to run once per
        // opening.
        menu.MenuClosed -= OnItemListMenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }
}
