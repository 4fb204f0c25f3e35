using System;
using System.Collections.Generic;
using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;

// What the prefabs of the team, the garage, stamina, rank and buffs hold besides blank references, as their files would.
public static class UpgradePrefabs
{
    private static bool buildingGarage;

    public static void Register()
    {
        var units = Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        Art.Sprites["spriteHolderUnits"] = units;
        foreach (var holder in new[] { "spriteHolderBattleItems", "spriteHolderUnitsX2", "spriteHolderHumanItem", "spriteHolderHumans" })
            Art.Sprites[holder] = units;
        // The icon of the currency a unit is hired for.
        AddSprites("spriteHolder", "award_coins", "award_prem");
        // The ways to get stamina that its menu lists.
        AddSprites("icons", Enum.GetNames(typeof(LinksMenuPanel.LinksMenuPanelType)));
        Art.Build<UnitButton>(b => Instance<UnitLevelIcon>(b, "prefabInstanceUnitLevelIcon"));
        // A unit's card shows three characteristics.
        var icons = new[] { "icon_health", "icon_melee", "icon_ranged", "icon_speed", "icon_fortune", "icon_preparetime", "icon_damage",
            "icon_firedamage", "icon_explosive", "icon_radius", "icon_shield", "icon_slots" };
        foreach (var holder in new[] { "charIconsHolder", "iconsSpHolder" })
            Art.Sprites[holder] = icons;
        // The values of a param are outlined.
        Art.Build<UnitParamPanel>(p =>
        {
            foreach (var text in new[] { "currentValue", "nextValue" })
                Scenes.Get<TextV2>(p, text).gameObject.AddComponent<OutlineV2>();
        });
        // A unit's card: five params, three characteristics, its sections.
        Art.Build<UnitUpgradeContent>(c =>
        {
            Scenes.Set(c, "paramPanels", Children<UnitParamPanel>(c, "paramPanel", 5).ToList());
            Scenes.Set(c, "smallCharPanels", Children<SmallCharacteristicPanel>(c, "smallCharPanel", 3));
            Instance<ExclusiveUnitSection>(c, "exclusiveSection");
            Instance<AutomaticUpgradeSection>(c, "automaticUpgradeSection");
            Instance<CostMana>(c, "prefabInstanceCostMana");
            Content(Scenes.Get<ScrollRect>(c, "scrollRect"));
        });
        var items = new[] { "item_bread", "item_chocolate", "item_knife", "item_clover", "item_blood", "item_helmet", "item_scope",
            "item_horseshoe", "item_armor", "item_machete", "item_laser", "item_amulet" };
        foreach (var holder in new[] { "itemsHolder", "itemIcons" })
            AddSprites(holder, items);
        // An item's panel in the list: three characteristics, greyed when disabled.
        Art.Build<PutItemPanel>(p =>
        {
            Scenes.Set(p, "smallCharPanels", Children<SmallCharacteristicPanel>(p, "smallCharPanel", 3));
            p.gameObject.AddComponent<MaterialGroupReplacer>();
        });
        // The list of items to put into a slot.
        Art.Build<PutItemMenu>(m =>
        {
            Viewport(Scenes.Get<ScrollRect>(m, "scroller"));
            Scenes.Get<Transform>(m, "header").gameObject.AddComponent<LayoutElement>();
        });
        // A zombiepedia page holds a content prefab of each type.
        Art.Build<ZombiepediaPage>(p =>
        {
            foreach (ZombiepediaPageContent.ContentType type in Enum.GetValues(typeof(ZombiepediaPageContent.ContentType)))
            {
                var relation = new ZombiepediaPage.RelationContentTypeToPrefab();
                Scenes.Set(relation, "type", type);
                Scenes.Set(relation, "prefab", Art.Prefab<ZombiepediaPageContent>());
                p.PrefabsList.Add(relation);
            }
        });

        // The rank menu shows the rank's reward; its button stands where the new units leave room.
        Art.Build<RankGainedMenu>(m =>
        {
            Instance<RewardPanel>(m, "rewardPanelInstance");
            var ok = Scenes.Get<Button>(m, "buttonOk").gameObject.AddComponent<PositionChanger>();
            Scenes.Set(ok, "positions", new List<Vector3> { new Vector3(0, -60, 0), new Vector3(0, -30, 0) });
        });

        // The garage: the bundle "bundles/menus/busupgrade" holds its menu, which keeps the bundle's asset.
        Art.Build<BusUpgradeScriptable>(s =>
        {
            // The menu's own reference to the asset is made blank while the menu is made: that one holds no menu.
            if (buildingGarage)
                return;
            buildingGarage = true;
            Scenes.Set(s, "menu", Art.Prefab<BusUpgradeMenu>());
            Scenes.Set(s.Menu, "scriptable", s);
            buildingGarage = false;
        });
        // The darkness at the garage's sides is drawn with a sprite; the slots scroll in a view as wide as the screen.
        Art.Build<BusUpgradeMenu>(m =>
        {
            var slots = Scenes.Get<ScrollRect>(m, "slotButtonsScroll");
            Viewport(slots);
            slots.viewport.sizeDelta = new Vector2(480, 60);
            foreach (var mask in new[] { "darknessMaskBgL", "darknessMaskBgR" })
                Scenes.Get<Image>(m, mask).sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        });
        var paints = Enum.GetNames(typeof(PaintManager.Paint)).Select(p => "paint_" + p).ToArray();
        foreach (var holder in new[] { "paintHolder", "paintsHolder" })
            Art.Sprites[holder] = paints;
        Art.Sprites["carParts"] = Enum.GetNames(typeof(CarPartId));
        Art.Sprites["emptyButtonsSprites"] = Enum.GetNames(typeof(BusSlotButton.ButtonType)).SelectMany(b => new[] { "BusSlot" + b, "BusSlot" + b + "_Tap" }).ToArray();
        // The bundle "busskin/<paint>" holds the bus body in that paint, "busparts/<part>" a part.
        foreach (PaintManager.Paint paint in Enum.GetValues(typeof(PaintManager.Paint)))
            Engine.RegisterPrefab(paint.ToString(), BusSkin);
        foreach (CarPartId part in Enum.GetValues(typeof(CarPartId)))
        {
            var type = part.ToString().StartsWith("BusWheels") ? typeof(CarPartWheels) : typeof(CarPartBase);
            Engine.RegisterPrefab(part.ToString().ToLowerInvariant(), () => new GameObject(part.ToString()).AddComponent(type));
        }
    }

    // The bus body: its three layers, and on its roof coins (from 100), fuel cans (from 10) and items (from 1).
    private static Component BusSkin()
    {
        var skin = new GameObject("BusSkin").AddComponent<BusSkin>();
        Scenes.Set(skin, "layers", Enum.GetValues(typeof(CarLayer.LayerType)).Cast<CarLayer.LayerType>().Select(type =>
        {
            var layer = Scenes.Child(skin.transform, type.ToString()).AddComponent<CarLayer>();
            Scenes.Set(layer, "type", type);
            return layer;
        }).ToArray());
        var roof = Scenes.Child(skin.transform, "RoofItems").AddComponent<BusRoof_ItemsHolder>();
        Scenes.Set(skin, "roofItems", roof);
        Scenes.Set(roof, "items", new[] { (BusRoof_ItemsHolder.ItemType.coins, 100), (BusRoof_ItemsHolder.ItemType.fuel, 10), (BusRoof_ItemsHolder.ItemType.items, 1) }
            .Select(i =>
            {
                var item = Scenes.Child(roof.transform, i.Item1.ToString()).AddComponent<BusRoof_Item>();
                Scenes.Set(item, "type", i.Item1);
                Scenes.Set(item, "minConditionToAppear", i.Item2);
                Scenes.Set(item, "layer", CarLayer.LayerType.Front);
                return item;
            }).ToList());
        return skin;
    }

    // Adds sprites to a blank sprite holder's list (a holder of that name elsewhere keeps its own).
    private static void AddSprites(string holder, params string[] sprites)
    {
        Art.Sprites.TryGetValue(holder, out var had);
        Art.Sprites[holder] = (had ?? new string[0]).Union(sprites).ToArray();
    }

    // A scroll view's viewport, sized by its layout element.
    private static void Viewport(ScrollRect scroll)
    {
        scroll.viewport = (RectTransform)Scenes.Child(scroll.transform, "Viewport").AddComponent<LayoutElement>().transform;
    }

    private static void Content(ScrollRect scroll)
    {
        var content = new GameObject("Content", typeof(RectTransform));
        content.transform.SetParent(scroll.transform, false);
        scroll.content = (RectTransform)content.transform;
    }

    // A PrefabInstance field holding a prefab of T.
    private static void Instance<T>(object owner, string field) where T : Component
    {
        Scenes.Set(Scenes.Get<PrefabInstance>(owner, field), "prefab", Art.Prefab<T>().gameObject);
    }

    private static T[] Children<T>(Component owner, string name, int count) where T : Component
    {
        return Enumerable.Range(0, count).Select(i => Engine.Prefab(() => Scenes.Child(owner.transform, name + i).AddComponent<T>())).ToArray();
    }
}
