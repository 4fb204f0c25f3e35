/*
 * Fills the tile window for one mission. Init must run before Show, because it stores the mission
 * and finds the map cell whose TileId picks the picture. Show writes the texts, and the base Show
 * then draws the tile, the stars and the reward through the overrides here. OK opens the stamina
 * menu when stamina is short; otherwise it locks the window, takes the stamina and starts the
 * battle.
 */
using UnityEngine;
using UnityEngine.UI;

// The window of a mission on the map: its name, kind, stars and possible reward; its OK button ("to battle") spends
// the mission's stamina and loads the battle.
public class EnterTheBattleMenu : EnterTheTileMenu
{
    [SerializeField] private MissionComplexityText missionComplexityText;

    private MissionInfo mission;
    private bool fromItemSearch;

    public MissionInfo Mission { get { return mission; } }

    private int StaminaCost
    {
        // Side missions (IsAdditional) cost the side-battle stamina from the web config; all other
        // missions cost the battle stamina.
        get { return mission.IsAdditional ? WebConfigParams.Instance.StaminaSpendSideBattle : WebConfigParams.Instance.StaminaSpendBattle; }
    }

    // fromItemSearch: the player came looking for an item, so the mission's possible items open with the menu.
    public void Init(MissionInfo mission, bool fromItemSearch)
    {
        this.mission = mission;
        this.fromItemSearch = fromItemSearch;
        var cell = TilesStorage.Instance.CellCollection.GetCellByMission(mission.Id);
        // A mission with no cell on the map falls back to tile 0.
        TileIndex = cell != null ? cell.TileId : 0;
    }

    public override void Show()
    {
        TextCaption.text = LocalizationManager.Instance.Get("mission.id" + mission.Id);
        TextName.text = string.Format(LocalizationManager.Instance.Get("menu.StageSelect.Title"), mission.SetId);
        TextButtonOk.text = LocalizationManager.Instance.Get("gui.btn.tobattle");
        missionComplexityText.InitForMission(mission, MissionComplexityText.Format.EnterTheBattleMenu);

        base.Show();
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();

        if (fromItemSearch)
        {
            // The flag is cleared first, so the item list opens only on the first completed show
            // after Init.
            fromItemSearch = false;
            RewardPanel.ToggleInfo.isOn = true;
        }
    }

    protected override void SetStars()
    {
        base.SetStars();

        var earned = MissionsStorage.Instance.GetMissionData(mission.Id).Stars;
        // The base has hidden all the stars, so the earned ones are lit from the first, capped at
        // the star count: 2 earned lights star1 and star2, and 5 earned lights all three.
        for (int i = 0; i < earned && i < Stars.Length; i++)
            Stars[i].SetActive(true);
    }

    protected override void SetReward()
    {
        base.SetReward();

        RewardPanel.Set(mission.Reward, true);
    }

    protected override void OnButtonOKClicked()
    {
        if (StaminaManager.Instance.Stamina < StaminaCost)
        {
            // Short on stamina: the stamina menu replaces all menus, which come back when it
            // closes, and no stamina is spent.
            MenuManager.Instance.Present<StaminaMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
            return;
        }

        // Locking first makes the base's OK guard ignore further taps, so the stamina is taken and
        // the battle is loaded only once.
        Lock();
        StaminaManager.Instance.Remove(StaminaCost);
        MapController.Instance.LoadBattle(mission);
    }

    protected override void OnToggleInfoClicked(Toggle toggle)
    {
        if (!toggle.isOn)
            return;

        // World corners come as bottom-left, top-left, top-right, bottom-right, so the mean of
        // corners 1 and 2 is the middle of the toggle's top edge. The arrow goes there in the
        // list's local space, moved 4 units down.
        var toggleCorners = new Vector3[4];
        ((RectTransform)toggle.transform).GetWorldCorners(toggleCorners);
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            m.MenuClosed += OnItemListMenuClosed;
            var options = new PutItemMenuOptions();
            options.SetPossibleMissionRewards(MissionsStorage.Instance.CalcPossibleMissionReward(mission), m.ItemsHolder,
                Game.Instance.RewardResources.BarIcons);
            options.ArrowPosition = m.transform.InverseTransformPoint((toggleCorners[1] + toggleCorners[2]) / 2) + new Vector3(0, -4, 0);
            options.HeaderText = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
            m.Init(options);
        });
    }
}
