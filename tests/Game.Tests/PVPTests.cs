using System;
using System.Linq;
using System.Text;
using Google;
using Headless;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// PVP from the map's PVP button: the units it needs, the platform's sign-in, the deck editor and the room of rivals that
// the PVP server (PVPServerStub) keeps; a fight starts its battle (the battle itself is the battle tests' part).
public class PVPTests
{
    static readonly CreatureTemplate.CreatureType[] Units =
    {
        CreatureTemplate.CreatureType.h_naked, CreatureTemplate.CreatureType.h_cop, CreatureTemplate.CreatureType.h_medic,
        CreatureTemplate.CreatureType.h_jailer
    };

    static void TapPVPButton()
    {
        Host.Field<Button>(MenuManager.Instance.BottomButtonsPanel, "pvpButton").onClick.Invoke();
        Engine.RunUntil(() => false, 30);
    }

    // The rivals' panels of the room, in their order, and the player's.
    static string[] Room(PVPMenu menu)
    {
        var room = Host.Field<RoomView>(menu, "roomView");
        return room.GetComponentsInChildren<PVPUserPanel>().Skip(1).Select(p => Host.Field<TextV2>(p, "userName").text + " " + Host.Field<TextV2>(p, "score").text)
            .Concat(room.GetComponentsInChildren<PVPMePanel>().Skip(1).Select(p => "me " + string.Join(" ", p.GetComponentsInChildren<TextV2>().Select(t => t.text))))
            .ToArray();
    }

    [Fact]
    public void TheButtonAsksForFourUnitsThenForTheSignIn()
    {
        var path = Host.StartToMap();
        TapPVPButton();
        var available = Assert.IsType<PVPAvailableMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Equal("1/4", Host.Field<TextV2>(Host.Field<CollectBigTextToUnlock>(available, "collectBigTextToUnlock"), "textBig").text);

        // With four units (as the player gets them in the team menu), a player not signed in to Play Games is told to.
        foreach (var unit in Units)
            UnitsManager.Instance.ClaimUnit(unit);
        Host.Relaunch(path, () =>
        {
            TapPVPButton();
            Assert.Null(MenuManager.Instance.CurrentMenu);
            var warning = Host.Field<TextV2>(Host.Field<WarningMessage>(WarningMessageManager.Instance, "message"), "message");
            Assert.Equal(LocalizationManager.Instance.Get("gui.playGames.noLoginView"), warning.text);
        });
    }

    // The device's Play Games account, signed in.
    static void SignIn()
    {
        var token = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"g1\"}")).TrimEnd('=') + ".sig";
        GoogleSignIn.SignInForTests("g1", "Gamer", token);
    }

    [Fact]
    public void SignedInThePlayerSavesADeckJoinsARoomOfRivalsAndWinsAMedalFromOne()
    {
        SignIn();
        var path = Host.StartToMap();
        foreach (var unit in Units)
            UnitsManager.Instance.ClaimUnit(unit);
        TapPVPButton();
        var menu = Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu);

        // No deck yet: the deck editor; the player drags each unit's button onto a cell and saves.
        var edit = Host.Field<EditDeckView>(menu, "editDeckView");
        Assert.True(edit.gameObject.activeSelf);
        var cells = edit.GetComponentsInChildren<PVPUnitCell>().Skip(1).ToArray();
        var buttons = edit.GetComponentsInChildren<PVPHireButton>().Where(b => b.ProvidedUnit != CreatureTemplate.CreatureType.None).ToArray();
        Assert.Equal(Units, buttons.Select(b => b.ProvidedUnit));
        for (var i = 0; i < buttons.Length; i++)
        {
            var drag = new PointerEventData(EventSystem.current) { pointerEnter = cells[i].gameObject };
            ((IBeginDragHandler)buttons[i]).OnBeginDrag(drag);
            ((IDragHandler)buttons[i]).OnDrag(drag);
            ((IEndDragHandler)buttons[i]).OnEndDrag(drag);
        }
        Host.Field<Button>(edit, "saveDeckButton").onClick.Invoke();
        Engine.RunUntil(() => false, 60);

        // The room: nine rivals and the player, last with no medals, in league 1.
        var room = Room(menu);
        Assert.Equal(10, room.Length);
        Assert.Equal("me 10 Player 0", room.Last());
        Assert.Equal("League 1", Host.Field<TextV2>(Host.Field<RoomView>(menu, "roomView"), "leagueText").text);

        // Saved: the next start shows the same room; a rival's fight starts a PVP battle against its team.
        Host.Relaunch(path, SignIn, () =>
        {
            TapPVPButton();
            var saved = Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu);
            Assert.Equal(room, Room(saved));
            Host.Field<Button>(Host.Field<RoomView>(saved, "roomView").GetComponentsInChildren<PVPUserPanel>()[1], "combatButton").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => GameController.Settings != null, 100));
            Assert.Equal(GameController.Mode.PvP, GameController.Settings.Mode);
            Assert.Equal(Units, GameController.Settings.PVPSettings.CurrentPlayerDeck.Select(u => u.CreatureType));

            // The battle's end reports the win: the rival gives the player a medal, and can't be fought again in this league.
            var rival = GameController.Settings.PVPSettings.CurrentEnemy;
            PVPManager.Instance.EndFightUser(rival.UserId, new PVPManager.CancellationToken(), () => { });
            var nick = rival.Nick;
            Host.Relaunch(path, SignIn, () =>
            {
                TapPVPButton();
                Engine.RunUntil(() => false, 100);
                var after = Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu);
                Assert.Equal("me 3 Player 1", Room(after).Last());
                var fought = Host.Field<RoomView>(after, "roomView").GetComponentsInChildren<PVPUserPanel>().Single(p => Host.Field<TextV2>(p, "userName").text == nick);
                Assert.False(Host.Field<Button>(fought, "combatButton").interactable);
            });
        });
    }
}
