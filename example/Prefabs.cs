using Headless;
using UnityEngine;
using UnityEngine.UI;

// What the prefabs and assets that the game loads hold besides blank references, as their files would: labels of buttons
// that the code looks up, the concrete types of references declared by a base type, the menus of the bundles' assets.
public static class Prefabs
{
    public static void Register()
    {
        // The menus of the bundles "bundles/menus/<name>": their asset holds the menu's prefab.
        Art.Build<RouletteScriptable>(s =>
        {
            var menu = Art.Prefab<RouletteMenu>();
            Scenes.Set(s, "menu", menu);
            Scenes.Set(menu, "assetScriptable", s);
            Scenes.Set(s.PrefabController, "assetScriptable", s);
        });
        Art.Build<TimeBoxesScriptable>(s => Scenes.Set(s, "menu", Art.Prefab<TimeBoxesMenu>()));
        Art.Sprites["spriteHolderShopBoxesBig"] = new[] { "box_Shop_Box1", "box_LegBox" };
        Art.Sprites["spriteHolderOpenBoxes"] = new[] { "boxopen_0", "boxopen_1", "boxopen_2", "boxopen_3" };
        Art.Sprites["spriteHolderStickerBottom"] = new[] { "sticker" };

        // The shop and the trader.
        Art.Build<AssistantPackShopMenu>(m =>
        {
            Get<RawImage>(m, "craftRewardFade").gameObject.AddComponent<Button>();
            Get<ScrollRect>(m, "scrollRect").content = (RectTransform)Get<VerticalLayoutGroup>(m, "scrollGroup").transform;
            var valuePack = new AssistantPackShopContent.ShopContent_relation();
            Scenes.Set(valuePack, "contentType", AssistantPackShopContent.ContentType.valuePack);
            Scenes.Set(valuePack, "content", Art.Prefab<APshopContent_valuePack>());
            Get<System.Collections.Generic.List<AssistantPackShopContent.ShopContent_relation>>(m, "contentList").Add(valuePack);
        });
        Art.Build<TraderMenu>(m =>
        {
            Get<RawImage>(m, "craftRewardFade").gameObject.AddComponent<Button>();
            Instance<TraderContent>(Get<PrefabInstance>(m, "instanceTraderContent"));
        });
        Art.Build<TraderContent>(c =>
        {
            foreach (var button in new[] { "buttonSell", "buttonCraft", "buttonSellFromCraft" })
                Label(Get<Button>(c, button));
        });
        Art.Build<ShopMenuSection>(s =>
        {
            s.gameObject.AddComponent<LayoutElement>();
            Scenes.Set(s, "groupPanels", Scenes.Child(s.transform, "GroupPanels").AddComponent<HorizontalLayoutGroup>());
        });
        Art.Build<OpenCasesSection>(s =>
        {
            Instance<CasePanel>(Get<PrefabInstance>(s, "leftCasePanelInstance"));
            Instance<CasePanel>(Get<PrefabInstance>(s, "rightCasePanelInstance"));
        });
        Art.Build<CasePanel>(p =>
        {
            Instance<RewardPanel>(Get<PrefabInstance>(p, "rewardPanelInstance"));
            Get<GreenButton>(p, "buttonOpen").gameObject.AddComponent<MaterialGroupReplacer>();
        });
        Art.Build<QuestRewardCard>(c =>
        {
            Instance<RewardPanel>(Get<PrefabInstance>(c, "titleRewardInstance"));
            Instance<SingleQuestReward>(Get<PrefabInstance>(c, "singleRewardInstance"));
        });
        Art.Build<ButtonBuyBig>(b => Instance<RewardPanel>(Get<PrefabInstance>(b, "rewardPanelInstance")));
        Art.Build<LinksMenu>(m => Instance<LinksMenuContent>(Get<PrefabInstance>(m, "linksMenuContentInstance")));
        // The links menus' content has two layouts.
        Art.Build<RectTransformChanger>(c =>
        {
            Scenes.Set(c, "rect", c.transform);
            c.AddCurrentRectParam();
            c.AddCurrentRectParam();
        });
        // The time boxes menu and its panels.
        Art.Build<TimeBoxesMenu>(m => Instance<WatchVideoButton>(Get<PrefabInstance>(m, "buttonWatchVideoInstance")));
        Art.Build<BaseTimeBoxesMenuPanel>(p => Instance<ProgressBar>(Get<PrefabInstance>(p, "progressBarInstance")));
        Art.Build<TimeBoxesMenuPanel>(p =>
        {
            Instance<RewardPanel>(Get<PrefabInstance>(p, "rewardPanelInstance"));
            Get<Image>(p, "imageStickerTop").gameObject.AddComponent<HueShader>();
            Get<Image>(p, "imageStickerBottom").gameObject.AddComponent<HueShader>();
            Scenes.Set(p, "boxOpeningAnimators", new System.Collections.Generic.List<RuntimeAnimatorController>
                { Art.Controller("boxOpening0", Art.Clip("open", 1, true)), Art.Controller("boxOpening1", Art.Clip("open", 1, true)) });
            Scenes.Set(Get<PositionChanger>(p, "imgBoxOpenPositions"), "positions", new System.Collections.Generic.List<Vector3> { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero });
        });
        Art.Build<WatchVideoButton>(b => b.gameObject.AddComponent<Button>());
        // The offer menu has places for up to four paints, units and abilities of a bundle.
        Art.Build<OfferMenu>(m =>
        {
            Scenes.Set(m, "paintImages", Children<Image>(m, "paint"));
            Scenes.Set(m, "costManaPrefabInstances", Instances<CostMana>(m, "costMana"));
            Scenes.Set(m, "abilityBundlePrefabInstances", Instances<UnitAbilityButton>(m, "abilityBundle"));
            Scenes.Set(m, "abilityEachUnitPrefabInstances", Instances<UnitAbilityButton>(m, "abilityEachUnit"));
            Instance<RewardPanel>(Get<PrefabInstance>(m, "currencyRewardPrefabInstance"));
        });
        // An item's panel shows up to three of its characteristics.
        Art.Build<SmallCharacteristicsPanelsList>(l => Scenes.Set(l, "panels", Children<SmallCharacteristicPanel>(l, "panel")));
        // Each number of a reward panel stands in its own faded row.
        Art.Build<RewardPanel>(p =>
        {
            p.gameObject.AddComponent<HorizontalLayoutGroup>();
            p.gameObject.AddComponent<ContentSizeFitter>();
            foreach (var text in new[] { "textCoins", "textPrem", "textExp", "textStamina", "textBuffs", "textShopBox1", "textLegBox", "textItems" })
            {
                var row = Scenes.Child(p.transform, text + "Row");
                row.AddComponent<CanvasGroup>();
                row.AddComponent<HorizontalLayoutGroup>();
                Get<TextV2>(p, text).transform.SetParent(row.transform, false);
            }
        });
    }

    private static T Get<T>(object target, string field)
    {
        var type = target.GetType();
        while (type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) == null)
            type = type.BaseType;
        return (T)type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    // A PrefabInstance holding a prefab of T.
    private static void Instance<T>(PrefabInstance instance) where T : Component
    {
        Scenes.Set(instance, "prefab", Art.Prefab<T>().gameObject);
    }

    private static T[] Children<T>(Component parent, string name) where T : Component
    {
        var children = new T[4];
        for (var i = 0; i < children.Length; i++)
        {
            children[i] = Object.Instantiate(Art.Prefab<T>(), parent.transform, false);
            children[i].name = name + i;
        }
        return children;
    }

    private static PrefabInstance[] Instances<T>(Component parent, string name) where T : Component
    {
        var instances = Children<PrefabInstance>(parent, name);
        foreach (var instance in instances)
            Instance<T>(instance);
        return instances;
    }

    private static void Label(Button button)
    {
        Scenes.Child(button.transform, "Label").AddComponent<TextV2>();
    }
}
