using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

// What the prefabs and assets that the game loads hold besides blank references, as their files would: by type
// (Art.Build, for any blank object holding a T) or by asset name (Engine.RegisterPrefab): labels of buttons that the code
// looks up, the concrete types of references declared by a base type, the menus of the bundles' assets, the sprites of
// the sprite holders.
public static class Prefabs
{
    private static bool buildingGarage;

    public static void Register()
    {
        Sprites();
        // The sound bundles "sounds/<name>" hold a prefab with the players of their sounds (SoundsMap, SoundsRoulette...);
        // a list of sounds to pick from holds one.
        foreach (SoundManager.SoundBundle bundle in Enum.GetValues(typeof(SoundManager.SoundBundle)))
        {
            var players = typeof(SoundManager).Assembly.GetType(bundle.ToString());
            if (players != null)
                Engine.RegisterPrefab(bundle.ToString().ToLowerInvariant(), () =>
                {
                    var sounds = new GameObject(players.Name).AddComponent(players);
                    foreach (var list in players.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(List<AudioClip>)))
                        list.SetValue(sounds, new List<AudioClip> { AudioClip.Create(list.Name, 4410, 1, 44100, false) });
                    return sounds;
                });
        }
        // Each number of a reward panel stands in its own faded row.
        Art.Build<RewardPanel>(p =>
        {
            p.gameObject.AddComponent<HorizontalLayoutGroup>();
            p.gameObject.AddComponent<ContentSizeFitter>();
            foreach (var text in new[] { "textCoins", "textPrem", "textExp", "textStamina", "textBuffs", "textShopBox1", "textLegBox", "textItems" })
            {
                var row = Child(p.transform, text + "Row");
                row.AddComponent<CanvasGroup>();
                row.AddComponent<HorizontalLayoutGroup>();
                Get<TextV2>(p, text).transform.SetParent(row.transform, false);
            }
        });
        Art.Build<WatchVideoButton>(b => b.gameObject.AddComponent<Button>());
        // A map tile's stamina cost fades out when it is spent.
        Art.Build<CellCostIcon>(i => i.gameObject.AddComponent<CanvasGroup>());
        Shop();
        TimeBoxesAndRoulette();
        Quests();
        Pvp();
        Settings();
        Team();
        Garage();
        Battle();
    }

    // The sprites the game looks up by name in its sprite holders, by the holder's name.
    private static void Sprites()
    {
        var units = Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        foreach (var holder in new[] { "unitsHolder", "units", "unitsImages", "spriteHolderUnits", "spriteHolderBattleItems", "spriteHolderUnitsX2",
            "spriteHolderHumanItem", "spriteHolderHumans", "actionSprites", "areaSprites" })
            Art.Sprites[holder] = units;
        // Battle items by unit (the debug menu's) and by item (the team's).
        var items = new[] { "item_bread", "item_chocolate", "item_knife", "item_clover", "item_blood", "item_helmet", "item_scope",
            "item_horseshoe", "item_armor", "item_machete", "item_laser", "item_amulet" };
        Art.Sprites["itemsHolder"] = units.Concat(items).ToArray();
        Art.Sprites["itemIcons"] = Art.Sprites["spriteHolderItems"] = items;
        Art.Sprites["awardIcons"] = Array.ConvertAll(Enum.GetNames(typeof(Shop.Box)), b => "award_box_" + b);
        // The icon of the currency a unit is hired for, and of a map cell's reward; the ways to get stamina that its menu
        // lists, the hints of the defeat menu, the units' abilities, the icons of the event battles' counters and the PVP
        // units' team badges.
        Art.Sprites["spriteHolder"] = new[] { "award_coins", "award_prem" }.Concat(Enum.GetNames(typeof(Cell.VisualCellReward))).ToArray();
        Art.Sprites["icons"] = Enum.GetNames(typeof(LinksMenuPanel.LinksMenuPanelType)).Concat(Enum.GetNames(typeof(LinkHint.HintType)))
            .Concat(Enum.GetNames(typeof(UnitAbilitiesManager.AbilityId)))
            .Concat(Enum.GetNames(typeof(GameController.Mode)).Select(m => m.ToLowerInvariant())).Concat(new[] { "PVP_Left", "PVP_Right" }).ToArray();
        // A unit's characteristics.
        Art.Sprites["charIconsHolder"] = Art.Sprites["iconsSpHolder"] = new[] { "icon_health", "icon_melee", "icon_ranged", "icon_speed", "icon_fortune",
            "icon_preparetime", "icon_damage", "icon_firedamage", "icon_explosive", "icon_radius", "icon_shield", "icon_slots" };
        // The buffs that a reward gives, flying to the map's buffs button.
        Art.Sprites["spriteHolderBuffs"] = Enum.GetNames(typeof(BuffManager.Type));
        Art.Sprites["spriteHolderShopBoxesBig"] = Art.Sprites["shopBoxesHolder"] = new[] { "box_Shop_Box1", "box_LegBox" };
        // The offer menu's backgrounds, by its content.
        Art.Sprites["bgHolder"] = Enum.GetNames(typeof(OfferMenu.Content));
        Art.Sprites["spriteHolderOpenBoxes"] = new[] { "boxopen_0", "boxopen_1", "boxopen_2", "boxopen_3" };
        Art.Sprites["spriteHolderStickerBottom"] = new[] { "sticker" };
        // The quests panels' buttons: their taps (gold, green, red).
        Art.Sprites["questTapHolder"] = new[] { "gold", "green", "red" }.SelectMany(t => new[] { "quest_" + t, "quest_" + t + "_tap" }).ToArray();
        // The heads (of the quest givers, and the weekly events' banners), the weekly events' icons and backgrounds.
        Art.Sprites["heads"] = Enum.GetNames(typeof(UnitsHeadsStorage.Head)).Select(h => "unit_" + h + "_crop")
            .Concat(Enum.GetNames(typeof(WeeklyEvent.EventTypes)).Select(e => e + "_banner")).ToArray();
        Art.Sprites["eventIcons"] = new[] { "common", "rage", "halloween", "xmas" };
        Art.Sprites["eventHeadsHolder"] = Enum.GetNames(typeof(WeeklyEvent.EventTypes));
        Art.Sprites["panelsSpriteHolder"] = Art.Sprites["iconsSpriteHolder"] = Enumerable.Range(1, 10).Select(l => "league" + l).ToArray();
        var paints = Enum.GetNames(typeof(PaintManager.Paint)).Select(p => "paint_" + p).ToArray();
        Art.Sprites["paintHolder"] = Art.Sprites["paintsHolder"] = paints;
        Art.Sprites["carParts"] = Art.Sprites["carPartsIcons"] = Art.Sprites["spriteHolderCarParts"] = Art.Sprites["partsHolder"] = Enum.GetNames(typeof(CarPartId));
        // The barricade of the battle's sets; the words that a critical hit shows.
        Art.Sprites["barricade"] = new[] { "bg1", "bg1_mask", "bg2", "bg2_mask", "fg", "fg_mask" };
        Art.Sprites["critWords"] = new[] { "crit", "wow" };
        // The lights of a buff on a unit.
        Art.Sprites["lightsHolder"] = new[] { "Red", "LightBlue", "Magenta" };
        Art.Sprites["emptyButtonsSprites"] = Enum.GetNames(typeof(BusSlotButton.ButtonType)).SelectMany(b => new[] { "BusSlot" + b, "BusSlot" + b + "_Tap" }).ToArray();
    }

    // The shop, the trader, the links and offer menus.
    private static void Shop()
    {
        Art.Build<AssistantPackShopMenu>(m =>
        {
            Get<RawImage>(m, "craftRewardFade").gameObject.AddComponent<Button>();
            Get<ScrollRect>(m, "scrollRect").content = (RectTransform)Get<VerticalLayoutGroup>(m, "scrollGroup").transform;
            var valuePack = new AssistantPackShopContent.ShopContent_relation();
            Set(valuePack, "contentType", AssistantPackShopContent.ContentType.valuePack);
            Set(valuePack, "content", Art.Prefab<APshopContent_valuePack>());
            Get<List<AssistantPackShopContent.ShopContent_relation>>(m, "contentList").Add(valuePack);
        });
        // The shop's offers show their coins in a reward panel.
        Art.Build<AssistantPackShopContent>(c => Instance<RewardPanel>(Get<APshopContentController.InitInfo>(c, "initInfo"), "currencyRewardPanelPlace"));
        Art.Build<TraderMenu>(m =>
        {
            Get<RawImage>(m, "craftRewardFade").gameObject.AddComponent<Button>();
            Instance<TraderContent>(m, "instanceTraderContent");
        });
        Art.Build<TraderContent>(c =>
        {
            foreach (var button in new[] { "buttonSell", "buttonCraft", "buttonSellFromCraft" })
                Label(Get<Button>(c, button));
        });
        // What the player sells the trader: the coins he has left, the list in a scroll view as tall as it.
        Art.Build<SellMenu>(m =>
        {
            Instance<RewardPanel>(m, "moneyLeftInstance");
            var scroll = Get<ScrollRect>(m, "scroller");
            scroll.content = (RectTransform)Get<VerticalLayoutGroup>(m, "itemPanelsParent").transform;
            Viewport(scroll);
            scroll.viewport.gameObject.AddComponent<HorizontalLayoutGroup>();
        });
        Art.Build<ShopMenuSection>(s =>
        {
            s.gameObject.AddComponent<LayoutElement>();
            Set(s, "groupPanels", Child(s.transform, "GroupPanels").AddComponent<HorizontalLayoutGroup>());
        });
        Art.Build<OpenCasesSection>(s =>
        {
            Instance<CasePanel>(s, "leftCasePanelInstance");
            Instance<CasePanel>(s, "rightCasePanelInstance");
        });
        Art.Build<CasePanel>(p =>
        {
            Instance<RewardPanel>(p, "rewardPanelInstance");
            Get<GreenButton>(p, "buttonOpen").gameObject.AddComponent<MaterialGroupReplacer>();
        });
        // A box opened: the menu fades as a whole; the opened case's image plays the box's opening (a state a box) and tells
        // its end to the handler beside it; then the box's chests come out at the chest place.
        Art.Build<AssistantPackOpenMenu>(m =>
        {
            m.gameObject.AddComponent<CanvasGroup>();
            var opened = Get<Animator>(m, "animatorOpenedCase");
            opened.gameObject.AddComponent<Image>();
            opened.gameObject.AddComponent<AnimationEventHandler>();
            opened.runtimeAnimatorController = Art.Controller("caseOpen", Array.ConvertAll(new[] { "Shop_Box1", "LegBox" },
                b => Art.Clip("CaseOpen_" + b, 1f, false, Art.Event(1f, "OnAnimationEvent"))));
            Instance<ChestPlace>(m, "chestPlaceInstance");
        });
        // The chest place is a part of the menu's UI.
        Art.Build<ChestPlace>(p => p.gameObject.AddComponent<RectTransform>());
        Art.Build<QuestRewardCard>(c =>
        {
            Instance<RewardPanel>(c, "titleRewardInstance");
            Instance<SingleQuestReward>(c, "singleRewardInstance");
        });
        Art.Build<ButtonBuyBig>(b => Instance<RewardPanel>(b, "rewardPanelInstance"));
        Art.Build<LinksMenu>(m => Instance<LinksMenuContent>(m, "linksMenuContentInstance"));
        // A changer's layouts: the links menus' content has two, a map cell's reward icon three (items, a case, fuel).
        Art.Build<RectTransformChanger>(c =>
        {
            Set(c, "rect", c.transform);
            for (var i = 0; i < 3; i++)
                c.AddCurrentRectParam();
        });
        // The offer menu has places for up to four paints, units and abilities of a bundle.
        Art.Build<OfferMenu>(m =>
        {
            Set(m, "paintImages", Children<Image>(m, "paint", 4));
            Set(m, "costManaPrefabInstances", Instances<CostMana>(m, "costMana"));
            Set(m, "abilityBundlePrefabInstances", Instances<UnitAbilityButton>(m, "abilityBundle"));
            Set(m, "abilityEachUnitPrefabInstances", Instances<UnitAbilityButton>(m, "abilityEachUnit"));
            Instance<RewardPanel>(m, "currencyRewardPrefabInstance");
        });
        // An item's panel shows up to three of its characteristics.
        Art.Build<SmallCharacteristicsPanelsList>(l => Set(l, "panels", Children<SmallCharacteristicPanel>(l, "panel", 4)));
    }

    // The menus of the bundles "bundles/menus/<name>": their asset holds the menu's prefab.
    private static void TimeBoxesAndRoulette()
    {
        Art.Build<RouletteScriptable>(s =>
        {
            var menu = Art.Prefab<RouletteMenu>();
            Set(s, "menu", menu);
            Set(menu, "assetScriptable", s);
            Set(s.PrefabController, "assetScriptable", s);
        });
        Art.Build<TimeBoxesScriptable>(s => Set(s, "menu", Art.Prefab<TimeBoxesMenu>()));
        Art.Build<TimeBoxesMenu>(m => Instance<WatchVideoButton>(m, "buttonWatchVideoInstance"));
        Art.Build<BaseTimeBoxesMenuPanel>(p => Instance<ProgressBar>(p, "progressBarInstance"));
        Art.Build<TimeBoxesMenuPanel>(p =>
        {
            Instance<RewardPanel>(p, "rewardPanelInstance");
            Get<Image>(p, "imageStickerTop").gameObject.AddComponent<HueShader>();
            Get<Image>(p, "imageStickerBottom").gameObject.AddComponent<HueShader>();
            Set(p, "boxOpeningAnimators", new List<RuntimeAnimatorController>
                { Art.Controller("boxOpening0", Art.Clip("open", 1, true)), Art.Controller("boxOpening1", Art.Clip("open", 1, true)) });
            Set(Get<PositionChanger>(p, "imgBoxOpenPositions"), "positions", new List<Vector3> { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero });
        });
    }

    // The quest giver's menu, the inbox and the weekly event's menu.
    private static void Quests()
    {
        // Its buttons and progress bar are the sections it switches between; its OK button glows.
        Art.Build<QuestUnitMenu>(m =>
        {
            Instance<RewardPanel>(m, "rewardPanelInstance");
            Instance<WatchVideoButton>(m, "buttonWatchVideoInstance");
            Set(m, "buttonOk", Child(m.transform, "ButtonOk").AddComponent<GreenButton>());
            Set(Get<SectionSelector>(m, "sectionSelectorButtons"), "sections", new[] { "buttonOk", "buttonWatchVideoInstance", "buttonSupport", "progressBar", "buttonClaim" }
                .Select(f => Get<Component>(m, f).gameObject).ToArray());
        });
        Art.Build<InboxMenu>(m => Label(Get<Button>(m, "buttonAcceptAll")));
        // The reward of an ended event's place shows in a reward panel.
        Art.Build<WeeklyEventRewardMenu>(m => Instance<RewardPanel>(m, "rewardPanelInstance"));
        // The weekly event's leaderboard: its reward panels show a reward panel made from its prefab.
        Engine.RegisterPrefab("Menus/WeeklyEventMenu", () =>
        {
            var menu = new GameObject("WeeklyEventMenu", typeof(RectTransform)).AddComponent(GameType("WeeklyEventMenu"));
            var panels = Child(menu.transform, "Panels").AddComponent(GameType("WeeklyEventMenuPanelsController"));
            var reward = Child(panels.transform, "RewardPanelPrefab").AddComponent(GameType("WeeklyEventRewardPanel"));
            var rewards = Child(reward.transform, "RewardPanel").AddComponent<PrefabInstance>();
            Set(rewards, "prefab", Art.Prefab<RewardPanel>().gameObject);
            Set(reward, "rewardPanelInstance", rewards);
            Set(panels, "prefabRewardPanel", reward);
            Set(menu, "panels", panels);
            return menu;
        });
    }

    // PVP: the menu of a player without enough units (its bundle's asset holds it, it shows the units to collect); the PVP
    // menu's views report to it, the cells and buttons of its deck editor have their unit level icons, its head panels and
    // the end of a fight their rewards.
    private static void Pvp()
    {
        Art.Build<PVPAvailableScriptable>(s => Set(s, "menu", Art.Prefab<PVPAvailableMenu>()));
        Art.Build<PVPAvailableMenu>(m => Instance<CollectBigTextToUnlock>(m, "prefabInstanceCollectUnits"));
        Art.Build<PVPUnitCell>(c => Instance<UnitLevelIcon>(c, "prefabInstanceUnitLevelIcon"));
        Art.Build<PVPHireButton>(b => Instance<UnitLevelIcon>(b, "prefabInstanceUnitLevelIcon"));
        Art.Build<PVPMenu>(m =>
        {
            foreach (var view in new[] { "roomView", "editDeckView", "rewardView" })
                Set(Get<ViewColleague>(m, view), "mediator", m);
        });
        Art.Build<PVPHeadPanel>(p => Instance<RewardPanel>(p, "rewardPanelInstance"));
        Art.Build<EndPVPBattleMenu>(m => Instance<RewardPanel>(m, "rewardPanelInstance"));
    }

    // The profile's and the privacy menu's settings toggles, the language list, the debug menu.
    private static void Settings()
    {
        // The toggle prefab (on, as Unity's toggle control is made) with its caption.
        var toggle = Engine.Prefab(() =>
        {
            var made = new GameObject("SettingsToggle", typeof(RectTransform)).AddComponent<Toggle>();
            made.isOn = true;
            Child(made.transform, "Caption", typeof(RectTransform)).AddComponent<TextV2>();
            return made;
        });
        Art.Build<ProfileMenu>(m =>
        {
            foreach (var name in new[] { "soundToggle", "musicToggle", "tipsToggle", "notificationsToggle" })
                Set(Get<PrefabInstance>(m, name), "prefab", toggle.gameObject);
        });
        Art.Build<PrivacyAcceptMenu>(m => Set(Get<PrefabInstance>(m, "prefabInstanceToggle"), "prefab", toggle.gameObject));
        Art.Build<LanguageSelectMenu>(m => Viewport(Get<ScrollRect>(m, "scroller")));
        // The debug menu's panels are its children.
        Art.Build<DebugMenu>(m =>
        {
            foreach (var panel in new[] { typeof(DebugMenuCurrency), typeof(DebugMenuBoxes), typeof(DebugMenuLocalTime), typeof(DebugMenuTimeBoxes), typeof(DebugMenuUpgradeUnits) })
                Child(m.transform, panel.Name, typeof(RectTransform)).AddComponent(panel);
        });
    }

    // The team: units' buttons and cards, the items to put into their slots, the zombiepedia; the rank menu.
    private static void Team()
    {
        Art.Build<UnitButton>(b => Instance<UnitLevelIcon>(b, "prefabInstanceUnitLevelIcon"));
        // The values of a param are outlined.
        Art.Build<UnitParamPanel>(p =>
        {
            foreach (var text in new[] { "currentValue", "nextValue" })
                Get<TextV2>(p, text).gameObject.AddComponent<OutlineV2>();
        });
        // A unit's card: five params, three characteristics, its sections, its scroll view.
        Art.Build<UnitUpgradeContent>(c =>
        {
            Set(c, "paramPanels", Children<UnitParamPanel>(c, "paramPanel", 5).ToList());
            Set(c, "smallCharPanels", Children<SmallCharacteristicPanel>(c, "smallCharPanel", 3));
            Instance<ExclusiveUnitSection>(c, "exclusiveSection");
            Instance<AutomaticUpgradeSection>(c, "automaticUpgradeSection");
            Instance<CostMana>(c, "prefabInstanceCostMana");
            var scroll = Get<ScrollRect>(c, "scrollRect");
            scroll.content = (RectTransform)Child(scroll.transform, "Content", typeof(RectTransform)).transform;
            Viewport(scroll);
        });
        // A level's panel of the card's change of stats: three characteristics, its slots' group fitted to them.
        Art.Build<UnitUpgradePanel>(p =>
        {
            Set(p, "smallCharPanels", Children<SmallCharacteristicPanel>(p, "smallCharPanel", 3));
            Get<HorizontalLayoutGroup>(p, "itemsGroup").gameObject.AddComponent<ContentSizeFitter>();
        });
        // An item's panel in the list: three characteristics, greyed when disabled.
        Art.Build<PutItemPanel>(p =>
        {
            Set(p, "smallCharPanels", Children<SmallCharacteristicPanel>(p, "smallCharPanel", 3));
            p.gameObject.AddComponent<MaterialGroupReplacer>();
            // Its sell button (to the trader) shows the price by a coin.
            var cost = Child(Get<Button>(p, "buttonSell").transform, "Cost");
            Child(cost.transform, "Coin").AddComponent<Image>();
            Child(cost.transform, "Label").AddComponent<TextV2>();
        });
        // The list of items to put into a slot.
        Art.Build<PutItemMenu>(m =>
        {
            Viewport(Get<ScrollRect>(m, "scroller"));
            Get<Transform>(m, "header").gameObject.AddComponent<LayoutElement>();
        });
        // A zombiepedia page holds a content prefab of each type.
        Art.Build<ZombiepediaPage>(p =>
        {
            foreach (ZombiepediaPageContent.ContentType type in Enum.GetValues(typeof(ZombiepediaPageContent.ContentType)))
            {
                var relation = new ZombiepediaPage.RelationContentTypeToPrefab();
                Set(relation, "type", type);
                Set(relation, "prefab", Art.Prefab<ZombiepediaPageContent>());
                p.PrefabsList.Add(relation);
            }
        });
        // The rank menu shows the rank's reward; its button stands where the new units leave room.
        Art.Build<RankGainedMenu>(m =>
        {
            Instance<RewardPanel>(m, "rewardPanelInstance");
            var ok = Get<Button>(m, "buttonOk").gameObject.AddComponent<PositionChanger>();
            Set(ok, "positions", new List<Vector3> { new Vector3(0, -60, 0), new Vector3(0, -30, 0) });
        });
    }

    // The garage: the bundle "bundles/menus/busupgrade" holds its menu and slot buttons, which keep the bundle's asset; the
    // bundles "busskin/<paint>" hold the bus body in that paint, "busparts/<part>" a part.
    private static void Garage()
    {
        Art.Build<BusUpgradeScriptable>(s =>
        {
            // The menu's own reference to the asset is made blank while the menu is made: that one holds no menu.
            if (buildingGarage)
                return;
            buildingGarage = true;
            Set(s, "menu", Art.Prefab<BusUpgradeMenu>());
            Set(s.Menu, "scriptable", s);
            // Its slot buttons keep it too: a blank asset made for them when first copied would take the menu over.
            foreach (var button in new[] { "slotBtnWithEmptyState", "slotBtnNoEmptyState" })
                Set(Get<BusSlotButton>(s, button), "scriptable", s);
            buildingGarage = false;
        });
        // The darkness at the garage's sides is drawn with a sprite; the slots scroll in a view as wide as the screen.
        Art.Build<BusUpgradeMenu>(m =>
        {
            var slots = Get<ScrollRect>(m, "slotButtonsScroll");
            Viewport(slots);
            slots.viewport.sizeDelta = new Vector2(480, 60);
            foreach (var mask in new[] { "darknessMaskBgL", "darknessMaskBgR" })
                Get<Image>(m, mask).sprite = Sprite(64, 64, 100f);
        });
        foreach (PaintManager.Paint paint in Enum.GetValues(typeof(PaintManager.Paint)))
            Engine.RegisterPrefab(paint.ToString(), BusSkin);
        foreach (CarPartId part in Enum.GetValues(typeof(CarPartId)))
        {
            var type = part.ToString().StartsWith("BusWheels") ? typeof(CarPartWheels) : typeof(CarPartBase);
            Engine.RegisterPrefab(part.ToString().ToLowerInvariant(), () => new GameObject(part.ToString()).AddComponent(type));
        }
    }

    // The bus body: its three layers, its front's sprite, the door whose animation lets a unit out at its third frame, the
    // roof's hatch from which the driver shoots (its animations: open, close, arrows), and on its roof coins (from 100),
    // fuel cans (from 10) and items (from 1).
    private static Component BusSkin()
    {
        var skin = new GameObject("BusSkin").AddComponent<BusSkin>();
        Set(skin, "layers", Enum.GetValues(typeof(CarLayer.LayerType)).Cast<CarLayer.LayerType>().Select(type =>
        {
            var layer = Child(skin.transform, type.ToString()).AddComponent<CarLayer>();
            Set(layer, "type", type);
            return layer;
        }).ToArray());
        var roof = Child(skin.transform, "RoofItems").AddComponent<BusRoof_ItemsHolder>();
        Set(skin, "roofItems", roof);
        Set(roof, "items", new[] { (BusRoof_ItemsHolder.ItemType.coins, 100), (BusRoof_ItemsHolder.ItemType.fuel, 10), (BusRoof_ItemsHolder.ItemType.items, 1) }
            .Select(i =>
            {
                var item = Child(roof.transform, i.Item1.ToString()).AddComponent<BusRoof_Item>();
                Set(item, "type", i.Item1);
                Set(item, "minConditionToAppear", i.Item2);
                Set(item, "layer", CarLayer.LayerType.Front);
                return item;
            }).ToList());
        var body = Child(skin.transform, "SkinFront").AddComponent<SpriteRenderer>();
        body.sprite = Sprite(300, 150);
        Set(skin, "skinFront", body);
        var door = Frames(Child(skin.transform, "Door"), SpriteList(1, 1, "1", "2", "3", "4", "5", "6"));
        Set(door, "onFrameEvents", new List<int> { 3 });
        Set(skin, "doorAnimation", door);
        Set(skin, "doorTop", Frames(Child(skin.transform, "DoorTop"), null));
        Set(skin, "doorTopAnimations", Array.ConvertAll(Enum.GetNames(typeof(BusSkin.DoorTopAnimation)), name => SpriteList(1, 1, name + "1", name + "2", name + "3")));
        return skin;
    }

    // An animation of frames (repainted from its sprites in the game; the sprites as they are here), a tenth of a second each.
    private static RepaintableAnimation Frames(GameObject holder, SpriteHolder frames)
    {
        var animation = holder.AddComponent<RepaintableAnimation>();
        Set(animation, "spriteRenderer", holder.AddComponent<SpriteRenderer>());
        Set(animation, "original", frames);
        Set(animation, "useOriginalSprites", true);
        Set(animation, "frameSeconds", 0.1f);
        Set(animation, "onFrameEvents", new List<int>());
        return animation;
    }

    // The battle: its sets' art (bundle "battlesets/<set>": parallax layers a screen wide, the ground prefabs that the
    // missions name), the units' clips (bundle "units/<type>": an attack lands at its clip's event), the spawners' units,
    // the bases' health bars and levels, the barricade, the hire panel's cards, the driver's menu, the defeat menu, the
    // battle's effects.
    private static void Battle()
    {
        Art.Build<SetBattleResourcesScriptable>(s =>
        {
            Set(s, "parallax", SpriteList(512, 256, "sky", "farForest", "forest", "road"));
            // The weekly events' battles (BackgroundManager) name theirs too.
            var grounds = new[] { "set1_1", "set2_1", "wallMart1", "rage1", "cornFarm1", "xmas1" }.Select(name => Engine.Prefab(() => new GameObject(name).transform).gameObject).ToArray();
            Set(s, "backgrounds", PrefabList(grounds));
            Set(s, "foregrounds", PrefabList(grounds));
        });
        var unitClips = Art.Controller("unit", Art.Clip("Idle", 1f, true), Art.Clip("Move", 1f, true), Art.Clip("Spawn", 0.3f),
            Art.Clip("Death", 0.5f), Art.Clip("Melee", 0.5f, false, Art.Event(0.25f, "OnAnimationEvent")),
            Art.Clip("Fire", 0.3f, false, Art.Event(0.1f, "OnAnimationEvent")), Art.Clip("Aim", 0.2f), Art.Clip("Reload", 0.5f),
            Art.Clip("Special", 0.5f, false, Art.Event(0.25f, "OnAnimationEvent")));
        Art.Build<UnitDataScriptableObject>(d => Set(d, "animator", unitClips));
        Art.Build<Spawner>(s => Set(s, "battleUnitPrefab", Unit()));
        Art.Build<CommonBaseBehaviour>(b =>
        {
            Instance<FxHealthBar>(b, "healthBar");
            Instance<FxBarricadeLevel>(b, "level");
        });
        // The barricade falls with explosions and break particles; it has its offsets in each set.
        Art.Build<BarricadeBehaviour>(b =>
        {
            Explosions(b.transform);
            Set(b, "breakParticles", new List<RuntimeAnimatorController> { Art.Controller("break", Art.Clip("Break", 0.5f)) });
            Set(b, "offsets", Enumerable.Range(0, SetManager.MaxSetCount + 1).Select(_ => new BarricadePositions()).ToList());
        });
        // A card of the hire panel has a card's size.
        Art.Build<CommonHireButton>(c => Get<Image>(c, "buttonImage").sprite = Sprite(80, 100));
        // The driver's menu: the driver, who comes out when a tutorial's step starts, and goes at a tap.
        Art.Build<CanvasHudBattle>(h => Instance<DriverMenu>(h, "driverMenuInstance"));
        Art.Build<DriverMenu>(m =>
        {
            var driver = Child(m.transform, "Driver").AddComponent<CharacterAppear>();
            driver.gameObject.SetActive(false);
            Set(m, "driver", driver);
        });
        // The defeat menu: the mission's complexity and the retry buttons, each made from its prefab.
        Art.Build<DefeatMenu>(m =>
        {
            Instance<MissionComplexityText>(m, "missionComplexityText");
            Instance<RetryStaminaButton>(m, "retryStaminaButtonHolder");
            Instance<RetryVideoButton>(m, "retryVideoButtonHolder");
        });
        // Texts that fade out (a CanvasGroup beside them); a loot box whose item icon shows when it opens; an explosion's area.
        Art.Build<FxDamageText>(t => t.gameObject.AddComponent<CanvasGroup>());
        Art.Build<FxLootItem>(l => Get<FxEarnedItem>(l, "earnedItemIcon").gameObject.SetActive(false));
        Art.Build<BoxColliderExplosion>(e => Get<BoxCollider>(e, "explosionCollider").size = new Vector3(80f, 10f, 50f));
        // A bullet hits what its trigger sphere meets.
        Art.Build<Bullet>(b => b.gameObject.AddComponent<SphereCollider>().isTrigger = true);
    }

    // A unit: its animator, on the object of its sprite, sends the clips' events to the AnimationEventHandler beside it; its
    // body (a capsule a unit's size, standing on the road) is what bullets hit.
    internal static BattleUnit Unit()
    {
        return Engine.Prefab(() =>
        {
            var unit = new GameObject("BattleUnit").AddComponent<BattleUnit>();
            var sprite = Child(unit.transform, "Animator", typeof(Animator), typeof(SpriteRenderer), typeof(AnimationEventHandler));
            Set(unit, "animator", sprite.GetComponent<Animator>());
            Set(unit, "animationEventHandler", sprite.GetComponent<AnimationEventHandler>());
            var body = unit.gameObject.AddComponent<CapsuleCollider>();
            body.radius = 12f;
            body.height = 60f;
            body.center = new Vector3(0f, 30f, 0f);
            Set(unit, "capsuleCollider", body);
            return unit;
        });
    }

    // The explosions of a base that falls (ExplosionOnDeath/explosion1..4), shown then: each tells its end by its clip's event.
    internal static GameObject Explosions(Transform parent)
    {
        var explosions = Child(parent, "ExplosionOnDeath");
        explosions.SetActive(false);
        var clip = Art.Controller("explosion", Art.Clip("Explosion", 0.4f, false, Art.Event(0.4f, "OnAnimationEvent")));
        for (var i = 1; i <= 4; i++)
        {
            var explosion = Child(explosions.transform, "explosion" + i, typeof(Animator), typeof(AnimationEventHandler));
            explosion.SetActive(false);
            explosion.GetComponent<Animator>().runtimeAnimatorController = clip;
        }
        return explosions;
    }

    // The battle items that the hire panel drops on the road, by name: a barrel falls (hitting what is under it at its clip's
    // first event) and stands at the second; a medkit lands and heals around it.
    internal static PrefabsHolder ActionDrops()
    {
        var barrel = Engine.Prefab(() =>
        {
            var standing = new GameObject("Barrel", typeof(BoxCollider)).AddComponent<BarrelBehaviour>();
            Animated(standing, "item_barrel", Art.Clip("item_barrel_idle", 1f, true), Art.Clip("item_barrel_death", 0.5f, false, Art.Event(0.5f, "OnAnimationEvent")));
            return standing;
        });
        var drop = Engine.Prefab(() =>
        {
            var falling = new GameObject("item_barrel").AddComponent<BarrelDrop>();
            Animated(falling, "item_barrel_drop", Art.Clip("item_barrel_drop", 0.6f, false, Art.Event(0.3f, "OnAnimationEvent"), Art.Event(0.5f, "OnAnimationEvent")));
            Set(falling, "barrelType", "item_barrel");
            Set(falling, "barrelInstance", barrel);
            return falling;
        });
        var medkit = Engine.Prefab(() =>
        {
            var kit = new GameObject("item_medkit").AddComponent<MedkitBehaviour>();
            var animator = kit.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = Art.Controller("item_medkit", Art.Clip("Idle", 1f, true), Art.Clip("Spawn", 0.5f));
            Set(kit, "animator", animator);
            return kit;
        });
        // A molotov and a nitrogen burst into their areas where they land.
        var molotov = Engine.Prefab(() => new GameObject("item_molotov").AddComponent<MolotovSpawner>());
        var nitrogen = Engine.Prefab(() => new GameObject("item_nitrogen").AddComponent<NitrogenSpawner>());
        return PrefabList(drop.gameObject, medkit.gameObject, molotov.gameObject, nitrogen.gameObject);
    }

    // An item's animator with these clips, on the object of its sprite, sending their events to the handler beside it.
    private static void Animated(Component item, string name, params AnimationClip[] clips)
    {
        var sprite = Child(item.transform, "Animator", typeof(Animator), typeof(AnimationEventHandler));
        sprite.GetComponent<Animator>().runtimeAnimatorController = Art.Controller(name, clips);
        Set(item, "animator", sprite.GetComponent<Animator>());
        Set(item, "animationHandler", sprite.GetComponent<AnimationEventHandler>());
    }

    // A blank sprite of the given size in pixels, at a pixel a unit unless said.
    private static Sprite Sprite(int width, int height, float pixelsPerUnit = 1f)
    {
        return UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    }

    // A sprite holder of blank sprites of a size with these names.
    private static SpriteHolder SpriteList(int width, int height, params string[] names)
    {
        var holder = ScriptableObject.CreateInstance<SpriteHolder>();
        Set(holder, "sprites", names.Select(name =>
        {
            var sprite = Sprite(width, height);
            sprite.name = name;
            return sprite;
        }).ToList());
        return holder;
    }

    // A prefab holder of these prefabs.
    private static PrefabsHolder PrefabList(params GameObject[] prefabs)
    {
        var holder = ScriptableObject.CreateInstance<PrefabsHolder>();
        Set(holder, "prefabs", prefabs.ToList());
        return holder;
    }

    // A PrefabInstance field holding a prefab of T.
    private static void Instance<T>(object owner, string field) where T : Component
    {
        Set(Get<PrefabInstance>(owner, field), "prefab", Art.Prefab<T>().gameObject);
    }

    // Copies of a blank prefab of T under the parent.
    private static T[] Children<T>(Component parent, string name, int count) where T : Component
    {
        var children = new T[count];
        for (var i = 0; i < count; i++)
        {
            children[i] = UnityEngine.Object.Instantiate(Art.Prefab<T>(), parent.transform, false);
            children[i].name = name + i;
        }
        return children;
    }

    private static PrefabInstance[] Instances<T>(Component parent, string name) where T : Component
    {
        var instances = Children<PrefabInstance>(parent, name, 4);
        foreach (var instance in instances)
            Set(instance, "prefab", Art.Prefab<T>().gameObject);
        return instances;
    }

    // A button's label, which the code looks up.
    private static void Label(Button button)
    {
        Child(button.transform, "Label").AddComponent<TextV2>();
    }

    // A scroll view's viewport, sized by its layout element.
    private static void Viewport(ScrollRect scroll)
    {
        scroll.viewport = (RectTransform)Child(scroll.transform, "Viewport", typeof(RectTransform)).AddComponent<LayoutElement>().transform;
    }

    // A class of the game that only the game's own code names (internal).
    private static Type GameType(string name)
    {
        return typeof(Game).Assembly.GetType(name);
    }
}
