using Headless;
using UnityEngine;
using Xunit;

public class TimeBoxesTests
{
    [Fact]
    public void ABoxOpensOverTimeAndItsRewardIsClaimed()
    {
        Host.StartToMap();
        var money = MoneyManager.Instance;
        // The quests panel's time boxes button presents the menu; a new player's first box is the tutorial's (3 minutes).
        var menu = MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init());
        Engine.RunUntil(() => false, 30);
        var panel = menu.GetComponentInChildren<TimeBoxesMenuPanel>();
        var box = panel.BoxInfo;
        Assert.Equal(TimeBoxes.BoxState.Opening, box.State);
        var claim = panel.transform.Find("buttonClaim").gameObject;
        Assert.False(claim.activeSelf);

        var coins = money.CurrencyAmount(InGameCurrencies.Coins);
        var reward = box.Reward;
        var step = Engine.FrameStep;
        Engine.FrameStep = 10;
        Assert.True(Engine.RunUntil(() => box.State == TimeBoxes.BoxState.ReadyToClaim, 30));
        Engine.FrameStep = step;
        Engine.RunUntil(() => false, 60);
        Assert.True(claim.activeSelf);

        claim.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.RunUntil(() => false, 200);
        Assert.Equal(coins + reward.Currencies[InGameCurrencies.Coins], money.CurrencyAmount(InGameCurrencies.Coins));
        Assert.True(TimeBoxes.Instance.IsTutorialDone);
    }
}
