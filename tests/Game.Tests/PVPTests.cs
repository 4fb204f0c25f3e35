using System;
using System.Linq;
using System.Text;
using Google;
using Headless;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// PVP from the map's PVP button: the units it needs, the platform's sign-in, the deck editor and the room of rivals that
// the PVP server (PVPServerStub) keeps; a fight from its battle to its end menu.
public class PVPTests
{
    /// <summary>
    /// The four units the PVP button asks for, in the order the deck editor shows their buttons.
    /// </summary>
    static readonly CreatureTemplate.CreatureType[] Units =
    {
        CreatureTemplate.CreatureType.h_naked, CreatureTemplate.CreatureType.h_cop, CreatureTemplate.CreatureType.h_medic,
        CreatureTemplate.CreatureType.h_jailer
    };

    static void TapPVPButton()
    {
        Host.Field<Button>(MenuManager.Instance.BottomButtonsPanel, "pvpButton").onClick.Invoke();
        // The condition never holds, so this only lets 30 frames pass for the menu to open.
        Engine.RunUntil(() => false, 30);
    }

    // The rivals' panels of the room, in their order, and the player's.
    static string[] Room(PVPMenu menu)
    {
        var room = Host.Field<RoomView>(menu, "roomView");
        // Both lists skip the first panel found; with that a room reads nine rivals and one line
        // for the player.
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
        // One of the four units needed is held at the start.
        Assert.Equal("1/4", Host.Field<TextV2>(Host.Field<CollectBigTextToUnlock>(available, "collectBigTextToUnlock"), "textBig").text);

        // With four units (as the player gets them in the team menu), a player not signed in to Play Games is told to.
        foreach (var unit in Units)
            UnitsManager.Instance.ClaimUnit(unit);
        Host.Relaunch(path, () =>
        {
            TapPVPButton();
            // No menu opens; the warning is shown instead.
            Assert.Null(MenuManager.Instance.CurrentMenu);
            var warning = Host.Field<TextV2>(Host.Field<WarningMessage>(WarningMessageManager.Instance, "message"), "message");
            Assert.Equal(LocalizationManager.Instance.Get("gui.playGames.noLoginView"), warning.text);
        });
    }

    // The device's Play Games account, signed in.
    static void SignIn()
    {
        // A three-part token whose middle part is the claims' JSON in base64 with its padding
        // trimmed; its subject is the account id passed below.
        var token = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"g1\"}")).TrimEnd('=') + ".sig";
        GoogleSignIn.SignInForTests("g1", "Gamer", token);
    }

    // A signed-in player with the four units taps the PVP button: no deck yet, the deck editor; he drags each unit's button
    // onto a cell and saves. The menu.
    static PVPMenu SaveADeck()
    {
        foreach (var unit in Units)
            UnitsManager.Instance.ClaimUnit(unit);
        TapPVPButton();
        var menu = Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu);
        var edit = Host.Field<EditDeckView>(menu, "editDeckView");
        Assert.True(edit.gameObject.activeSelf);
        // The first cell found is skipped; cells[i] receives the i-th button's unit.
        var cells = edit.GetComponentsInChildren<PVPUnitCell>().Skip(1).ToArray();
        // Buttons with no unit are left out, so the rest must match Units in order.
        var buttons = edit.GetComponentsInChildren<PVPHireButton>().Where(b => b.ProvidedUnit != CreatureTemplate.CreatureType.None).ToArray();
        Assert.Equal(Units, buttons.Select(b => b.ProvidedUnit));
        for (var i = 0; i < buttons.Length; i++)
        {
            // The drop goes to the object in pointerEnter; the same event goes through begin, drag
            // and end.
            var drag = new PointerEventData(EventSystem.current) { pointerEnter = cells[i].gameObject };
            ((IBeginDragHandler)buttons[i]).OnBeginDrag(drag);
            ((IDragHandler)buttons[i]).OnDrag(drag);
            ((IEndDragHandler)buttons[i]).OnEndDrag(drag);
        }
        Host.Field<Button>(edit, "saveDeckButton").onClick.Invoke();
        // 60 frames for the saved deck's room to show.
        Engine.RunUntil(() => false, 60);
        return menu;
    }

    // A fight from a rival's panel: its battle starts at the player's tap, runs to its end menu, whose OK goes back to the
    // map. Whether the player won.
    static bool Fight(PVPUserPanel rival)
    {
        Host.Field<Button>(rival, "combatButton").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100));
        // One more frame after the controller appears, before the locker is tapped.
        Engine.RunFrame();
        Host.Field<Button>(GameController.Instance.PVPBattleGui, "locker").onClick.Invoke();
        EndPVPBattleMenu end = null;
        // Done only when the end menu's OK shows, not the menu alone; 3000 frames bound the whole
        // fight.
        Assert.True(Engine.RunUntil(() => (end = MenuManager.Instance.CurrentMenu as EndPVPBattleMenu) != null
            && Host.Field<Button>(end, "buttonOk").gameObject.activeSelf, 3000), "the fight did not end on its end menu");
        // Read before the OK, which leaves the battle for the map.
        var won = GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon;
        Host.Field<Button>(end, "buttonOk").onClick.Invoke();
        Assert.True(Engine.RunUntil(Host.MapLoaded, 300), "the map did not load");
        return won;
    }

    static PVPUserPanel[] Rivals()
    {
        // Looked up again on each call, since the PVP menu is opened anew after every fight.
        return Host.Field<RoomView>(MenuManager.Instance.CurrentMenu, "roomView").GetComponentsInChildren<PVPUserPanel>().Skip(1).ToArray();
    }

    [Fact]
    public void SignedInThePlayerSavesADeckJoinsARoomOfRivalsAndWinsAMedalFromOne()
    {
        SignIn();
        var path = Host.StartToMap();
        var menu = SaveADeck();

        // The room: nine rivals and the player, last with no medals, in league 1.
        var room = Room(menu);
        Assert.Equal(10, room.Length);
        Assert.Equal("me 10 Player 0", room.Last());
        Assert.Equal("League 1", Host.Field<TextV2>(Host.Field<RoomView>(menu, "roomView"), "leagueText").text);

        // Saved: the next start shows the same room; the player fights the rivals down the room until he beats one.
        Host.Relaunch(path, SignIn, () =>
        {
            // Faults gathered over all the fights below; none may occur.
            var faults = BattleTests.Faults();
            TapPVPButton();
            var saved = Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu);
            // The same rivals, order and scores as before the relaunch.
            Assert.Equal(room, Room(saved));
            string nick = null;
            // Stops at the first win, or after all nine rivals (room.Length - 1).
            for (var i = 0; nick == null && i < room.Length - 1; i++)
            {
                // After a fight the map is back and the PVP menu must be opened again.
                if (!(MenuManager.Instance.CurrentMenu is PVPMenu))
                    TapPVPButton();
                var rival = Rivals()[i];
                var name = Host.Field<TextV2>(rival, "userName").text;
                // The rival's name is kept only for a won fight.
                nick = Fight(rival) ? name : null;
            }
            Assert.NotNull(nick);
            Assert.Empty(faults);

            // The end menu reported the win: the rival gave the player a medal, and can't be fought again in this league.
            Host.Relaunch(path, SignIn, () =>
            {
                TapPVPButton();
                // 100 frames for the room to load.
                Engine.RunUntil(() => false, 100);
                // The player's line now ends with one medal.
                Assert.EndsWith(" Player 1", Room(Assert.IsType<PVPMenu>(MenuManager.Instance.CurrentMenu)).Last());
                var fought = Rivals().Single(p => Host.Field<TextV2>(p, "userName").text == nick);
                // The beaten rival's combat button is off.
                Assert.False(Host.Field<Button>(fought, "combatButton").interactable);
            });
        });
    }

    // The deck editor edits a copy of the deck: units taken off and cancelled stay in the deck that a fight sends. A unit
    // tapped leaves its cell, as does one dragged off the cells and dropped over nothing; a button dropped there places none.
    [Fact]
    public void CancellingTheDeckEditorKeepsTheSavedDeck()
    {
        SignIn();
        Host.StartToMap();
        var menu = SaveADeck();
        Host.Field<Button>(Host.Field<RoomView>(menu, "roomView"), "editDeckButton").onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        var edit = Host.Field<EditDeckView>(menu, "editDeckView");
        // The cells holding units of the saved deck.
        var cells = edit.GetComponentsInChildren<PVPUnitCell>().Where(c => c.IsCellOccupied).ToArray();
        ((IPointerClickHandler)cells[0]).OnPointerClick(new PointerEventData(EventSystem.current));
        var overNothing = new PointerEventData(EventSystem.current);
        // The button for the unit of cells[1]; once that unit is off, this button could place it
        // again, so a drop that placed anything would change the count checked below.
        var button = edit.GetComponentsInChildren<PVPHireButton>().First(b => b.ProvidedUnit == cells[1].CreatureType);
        foreach (var dragged in new MonoBehaviour[] { cells[1], button })
        {
            ((IBeginDragHandler)dragged).OnBeginDrag(overNothing);
            ((IDragHandler)dragged).OnDrag(overNothing);
            ((IEndDragHandler)dragged).OnEndDrag(overNothing);
        }
        // Two fewer: one tapped off, one dragged off; the button placed none.
        Assert.Equal(cells.Length - 2, edit.GetComponentsInChildren<PVPUnitCell>().Count(c => c.IsCellOccupied));
        Host.Field<Button>(edit, "closeButton").onClick.Invoke();
        Engine.RunUntil(() => false, 30);

        Host.Field<Button>(Rivals()[0], "combatButton").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameController.Settings != null, 100));
        // The four units as saved, in order, despite the edits.
        Assert.Equal(Units, GameController.Settings.PVPSettings.CurrentPlayerDeck.Select(u => u.CreatureType));
    }
}
