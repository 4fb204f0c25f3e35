using System.Linq;
using Headless;
using UnityEngine;
using Xunit;

public class TimeBoxesTests
{
    static TimeBoxesMenuPanel Panel(TimeBoxInfo box)
    {
        // The quests panel's time boxes button presents the menu.
        var menu = MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init());
        Engine.RunUntil(() => false, 60);
        return menu.GetComponentsInChildren<TimeBoxesMenuPanel>().First(p => p.BoxInfo == box);
    }

    [Fact]
    public void ABoxOpensOverTimeAndItsRewardIsClaimed()
    {
        Host.StartToMap();
        var money = MoneyManager.Instance;
        // A new player's first box is the tutorial's (3 minutes); the others open in 1 to 8 hours.
        var boxes = TimeBoxes.Instance;
        var box = Enumerable.Range(0, boxes.GetBoxCount()).Select(boxes.GetBoxInfo).First(b => b.State == TimeBoxes.BoxState.Opening);
        var claim = Panel(box).transform.Find("buttonClaim").gameObject;
        Assert.False(claim.activeSelf);
        MenuManager.Instance.CurrentMenu.RaiseMenuClosed();

        // The game's clock runs with its frames.
        var step = Engine.FrameStep;
        Engine.FrameStep = 60;
        var ready = Engine.RunUntil(() => box.State == TimeBoxes.BoxState.ReadyToClaim, 600);
        Engine.FrameStep = step;
        Assert.True(ready);

        var coins = money.CurrencyAmount(InGameCurrencies.Coins);
        var reward = box.Reward;
        claim = Panel(box).transform.Find("buttonClaim").gameObject;
        Assert.True(claim.activeSelf);
        claim.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.RunUntil(() => false, 200);
        Assert.Equal(coins + reward.Currencies[InGameCurrencies.Coins], money.CurrencyAmount(InGameCurrencies.Coins));
        Assert.True(TimeBoxes.Instance.IsTutorialDone);
        Assert.Equal(TimeBoxes.BoxState.Opening, box.State);
    }
}
