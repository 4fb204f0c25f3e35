/*
 * Shows the player's level with a fill for rank progress and refreshes it on every ExpGained
 * event. Clicking it opens the profile menu. Listeners are added in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerRank : MonoBehaviour
{
    [SerializeField] private Image gainedBg;
    [SerializeField] private TextV2 rankTxt;
    [SerializeField] private Button rankBtn;

    public Image Icon { get { return gainedBg; } }

    private void Start()
    {
        rankBtn.onClick.AddListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained += OnExpGained;

        Refresh();
    }

    private void OnDestroy()
    {
        rankBtn.onClick.RemoveListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained -= OnExpGained;
    }

    private void Refresh()
    {
        float proc = RankStorage.Instance.PlayerExpPercentToNextRank;
        rankTxt.text = RankStorage.Instance.PlayerLevel.ToString();
        gainedBg.fillAmount = proc;
    }

    private void OnRankBtnClicked()
    {
        var menuManager = MenuManager.Instance;

        // With no menu open, ProfileMenu is presented with no options. If another menu is open, it
        // is presented with HideAllMenus. If ProfileMenu is already current, nothing happens.
        if (menuManager.CurrentMenu == null)
        {
            menuManager.Present<ProfileMenu>(null, MenuManager.PresentMenuOptions.None);
        }
        else if (!(menuManager.CurrentMenu is ProfileMenu))
        {
            menuManager.Present<ProfileMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    private void OnExpGained(int current, int delta)
    {
        Refresh();
    }
}
