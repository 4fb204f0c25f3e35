/*
 * Tile reward variant of EnterTheTileMenu: shows the reward stored on a map cell and lets the
 * player claim it. Init must supply the cell before Show, because the reward, the tile image and
 * the claim all read it. Claiming marks the cell collected, records its coordinate in
 * TilesStorage, gives the reward, animates it and closes the menu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TileRewardMenu : EnterTheTileMenu
{
    [SerializeField]
    private Image centralStar = null;

    private Cell cell;

    public void Init(Cell cell)
    {
        this.cell = cell;
    }

    protected override void SetReward()
    {
        base.SetReward();

        if (cell.CellReward != null)
        {
            RewardPanel.Set(cell.CellReward, true, false);
        }
    }

    protected override void SetStars()
    {
        base.SetStars();
        // Turns on the middle star and shows the box icon in it at native size.
        Stars[1].SetActive(true);
        centralStar.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite("boxMenu");
        centralStar.SetNativeSize();
    }

    protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // Ignores the given index and always uses the cell's own tile id.
        base.SetTileImage(cell.TileId, tilesHolder);
    }

    public override void Show()
    {
        base.Show();

        ButtonOkResourceImage.gameObject.SetActive(false);
        this.TextCaption.text = LocalizationManager.Instance.Get("gui.menu.tileReward.resourcesFound");
        this.TextName.text = LocalizationManager.Instance.Get("gui.menu.tileReward.fuelTrack");
        this.TextButtonOk.text = LocalizationManager.Instance.Get("quest.claim");
    }

    protected override void OnButtonOKClicked()
    {
        if (RankStorage.Instance.NeedTakeReward)
        {
            // we don't want to close this menu while rank menu is visible
            return;
        }

        cell.MarkAsRewardCollected();
        TilesStorage.Instance.CellCollection.AddCollectedRewardTileCoord(cell.Coord);
        QuestReward reward = cell.CellReward;
        reward.Give(true, true, DropManager.RandomSeed.Common);
        RewardPanel.AnimateFlyingReward(reward, null, false);
        RaiseMenuClosed();
    }

    protected override void OnToggleInfoClicked(UnityEngine.UI.Toggle toggle)
    {
        // Only switching the toggle on shows the item list. Switching it off does nothing here.
        if (!toggle.isOn)
        {
            return;
        }

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Averaging entries
        // 1 and 2 gives the middle of the toggle's top edge, which is shifted 4 units down in the
        // menu's space to place the arrow.
        var toggleCorners = new Vector3[4];
        ((RectTransform)toggle.transform).GetWorldCorners(toggleCorners);
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            m.MenuClosed += OnItemListMenuClosed;
            var arrowPos = m.transform.InverseTransformPoint((toggleCorners[1] + toggleCorners[2]) / 2) + new Vector3(0, -4, 0);
            string header = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
            var options = new PutItemMenuOptions();
            options.SetItems(cell.CellReward.Items, m.ItemsHolder);
            options.ArrowPosition = arrowPos;
            options.HeaderText = header;
            m.Init(options);
        }, MenuManager.PresentMenuOptions.None);
    }
}
