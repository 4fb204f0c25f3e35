using System.Collections.Generic;
using System.Reflection;
using Headless;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// What each scene of the build holds: the engine builds these root objects when the scene loads (the references left
// unset get blank objects, as a prefab with empty children would).
public static class Scenes
{
    public static void Register()
    {
        Art.MixerGroups = new[] { "Master", "Battle" };
        // The sprites the game looks up by name in its sprite holders: currency bar icons, mission cell icons, and the
        // tiles of each set's map (bundle "maptiles/<set>").
        Art.Sprites["barIcons"] = new[] { "bar_coins", "bar_prem", "bar_tickets", "bar_fuel" };
        Art.Sprites["spriteHolderMissionIcons"] = new[] { "zombiesMap", "starsMap", "skullMap" };
        for (var set = 1; set <= SetManager.MaxSetCount; set++)
            Art.Sprites[set.ToString()] = new[] { "tile1" };
        // The battle's sets (bundle "battlesets/<set>"): the parallax layers, the ground prefabs that the missions name and
        // the barricade.
        Art.Sprites["parallax"] = new[] { "sky", "farForest", "forest", "road" };
        foreach (var layer in Art.Sprites["parallax"])
            Art.SpriteSizes[layer] = new Vector2(512f, 256f);
        Art.Prefabs["backgrounds"] = Art.Prefabs["foregrounds"] = new[] { "set1_1", "set2_1" };
        Art.Sprites["barricade"] = new[] { "bg1", "bg1_mask", "bg2", "bg2_mask", "fg", "fg_mask" };
        Engine.RegisterScene("Starter", () => new GameObject("Starter").AddComponent<StarterSceneController>());
        Engine.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<SplashSceneController>());
        Engine.RegisterScene("Empty", () => { });
        Engine.RegisterScene("Map", BuildMap);
        Engine.RegisterScene(GameController.BattleSceneName, BuildBattle);
        // The sound bundles' prefabs ("sounds/<bundle>"), each holding its players; a list of sounds to pick from holds one.
        foreach (SoundManager.SoundBundle bundle in System.Enum.GetValues(typeof(SoundManager.SoundBundle)))
        {
            var players = typeof(SoundManager).Assembly.GetType(bundle.ToString());
            if (players == null)
                continue;
            Engine.RegisterPrefab(bundle.ToString().ToLowerInvariant(), () =>
            {
                var sounds = new GameObject(players.Name).AddComponent(players);
                foreach (var list in players.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (list.FieldType == typeof(List<AudioClip>))
                        list.SetValue(sounds, new List<AudioClip> { AudioClip.Create(list.Name, 4410, 1, 44100, false) });
                }
                return sounds;
            });
        }
        // The units' art (bundle "units/<type>"): the clips that the behaviours play; an attack lands at its clip's event.
        var unitClips = Art.Controller("unit", Art.Clip("Idle", 1f, true), Art.Clip("Move", 1f, true), Art.Clip("Spawn", 0.3f),
            Art.Clip("Death", 0.5f), Art.Clip("Melee", 0.5f, false, Art.Event(0.25f, "OnAnimationEvent")),
            Art.Clip("Fire", 0.3f, false, Art.Event(0.1f, "OnAnimationEvent")), Art.Clip("Aim", 0.2f), Art.Clip("Reload", 0.5f));
        foreach (CreatureTemplate.CreatureType type in System.Enum.GetValues(typeof(CreatureTemplate.CreatureType)))
            Art.Controllers[type.ToString().ToLowerInvariant()] = unitClips;
        // The words that a critical hit shows.
        Art.Sprites["critWords"] = new[] { "crit", "wow" };
        // The icons of the hire panel's unit and item cards.
        Art.Sprites["spriteHolderUnits"] = Art.Sprites["actionSprites"] = Art.Sprites["areaSprites"] = System.Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        // The defeat menu: the mission's complexity and the retry buttons, each made from its prefab, and a hint's prefab.
        Engine.RegisterPrefab("Menus/DefeatMenu", () =>
        {
            var menu = new GameObject("DefeatMenu", typeof(RectTransform)).AddComponent<DefeatMenu>();
            Set(menu, "missionComplexityText", Holder(menu.transform, "Complexity", () => new GameObject("MissionComplexityText", typeof(RectTransform)).AddComponent<MissionComplexityText>()));
            Set(menu, "retryStaminaButtonHolder", Holder(menu.transform, "RetryStamina", () => new GameObject("RetryStaminaButton", typeof(RectTransform)).AddComponent<RetryStaminaButton>()));
            Set(menu, "retryVideoButtonHolder", Holder(menu.transform, "RetryVideo", () => new GameObject("RetryVideoButton", typeof(RectTransform)).AddComponent<RetryVideoButton>()));
            Set(menu, "linkMenuPrefab", Prefab<LinkHint>("LinkHint", typeof(RectTransform)));
            return menu;
        });
        Art.Sprites["icons"] = System.Enum.GetNames(typeof(LinkHint.HintType));
        // The bus: a skin for each paint ("busskin/<paint>") and its parts ("busparts/<part>").
        foreach (PaintManager.Paint paint in System.Enum.GetValues(typeof(PaintManager.Paint)))
            Engine.RegisterPrefab(paint.ToString(), BusSkin);
        foreach (CarPartId part in System.Enum.GetValues(typeof(CarPartId)))
            Engine.RegisterPrefab(part.ToString().ToLowerInvariant(), () => part.ToString().StartsWith("BusWheels")
                ? new GameObject(part.ToString()).AddComponent<CarPartWheels>() : new GameObject(part.ToString()).AddComponent<CarPartBase>());
        // A menu's reward panel: each figure's text sits under a CanvasGroup that shows or hides it.
        Engine.RegisterPrefab("Menus/EnterTheBattleMenu", () =>
        {
            var menu = new GameObject("EnterTheBattleMenu", typeof(RectTransform)).AddComponent<EnterTheBattleMenu>();
            Set(menu, "rewardPanel", RewardPanel(menu.transform));
            return menu;
        });
    }

    // The sound manager (it stays, as the map is loaded again), the loading screen and the map; the map's buttons are
    // under its UI (bgUI), the battle's bars of the shared menu manager are inactive, and the map's cells are made from
    // the generator's prefab.
    private static void BuildMap()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("LoadScreen").AddComponent<LoadScreenPresenter>();
        var map = new GameObject("MapController").AddComponent<MapController>();
        var bgUI = Child(map.transform, "BgUI");
        var menus = Child(map.transform, "MenuManager").AddComponent<MenuManager>();
        var battleBars = Child(menus.transform, "BattleBars");
        battleBars.SetActive(false);
        Set(map, "bgUI", bgUI);
        Set(map, "menuManager", menus);
        Set(menus, "bottomButtonsPanel", Child(bgUI.transform, "BottomButtons").AddComponent<BottomButtonsPanel>());
        Set(menus, "setChangeButton", Child(bgUI.transform, "SetChangeButton").AddComponent<SetChangeButton>());
        Set(menus, "zombiesCounter", Child(battleBars.transform, "ZombiesCounter").AddComponent<EventZombiesCounter>());
        Set(menus, "waterBar", Child(battleBars.transform, "WaterBar").AddComponent<WaterBar>());
        Set(menus, "rageBar", Child(battleBars.transform, "RageBar").AddComponent<RageBar>());
        var generator = Child(map.transform, "MapGenerator").AddComponent<MapGenerator>();
        Set(map, "mapGenerator", generator);
        Set(generator, "cellViewerPrefab", Engine.Prefab(() =>
        {
            var cell = new GameObject("CellViewer").AddComponent<CellViewer>();
            Set(cell, "rewardIconPrefab", RewardIcon());
            return cell;
        }));
    }

    // The icon of a cell's reward: a sprite for each kind of reward, and the icon's rectangle for items, a case, fuel.
    private static RewardIcon RewardIcon()
    {
        return Engine.Prefab(() =>
        {
            var icon = new GameObject("RewardIcon", typeof(RectTransform)).AddComponent<RewardIcon>();
            Set(icon, "spriteHolder", Sprites(System.Enum.GetNames(typeof(Cell.VisualCellReward))));
            var changer = icon.gameObject.AddComponent<RectTransformChanger>();
            var rect = typeof(RectTransformChanger).GetNestedType("RectParams", BindingFlags.NonPublic);
            var rects = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(rect));
            for (var i = 0; i < 3; i++)
                rects.Add(System.Activator.CreateInstance(rect, true));
            Set(changer, "rectParams", rects);
            Set(changer, "rect", icon.transform);
            Set(icon, "transformChanger", changer);
            return icon;
        });
    }

    // The battle: the bus with its door spawner and its driver (out of sight), the HUD with the hire panel and the
    // driver's menu, the battle's menu manager (the map's buttons and the event counter hidden), the controller with its
    // cameras, fade and prefabs, the tutorial with its steps (each shown when it starts) and the mission's objects,
    // awoken in that order.
    private static void BuildBattle()
    {
        var unit = UnitPrefab();
        var bus = new GameObject("BattleBus", typeof(BoxCollider), typeof(BusBehaviour)).AddComponent<BattleBus>();
        var humanSpawner = Child(bus.transform, "HumanSpawner").AddComponent<HumanSpawner>();
        Set(humanSpawner, "battleUnitPrefab", unit);
        Set(bus, "spawner", humanSpawner);
        Set(bus, "billPrefab", unit);
        Base(bus.GetComponent<BusBehaviour>());
        Set(bus.GetComponent<BusBehaviour>(), "explosionOnDeath", Explosions(bus.transform));
        var driver = Child(bus.transform, "Driver");
        driver.SetActive(false);
        var driverMove = driver.AddComponent<DriverMoveFromBus>();
        Set(driverMove, "bus", bus);
        Set(driverMove, "humanSpawner", humanSpawner);
        var driverAnimator = Child(driver.transform, "DriverAnimator");
        driverAnimator.SetActive(false);
        Set(driverMove, "driverAnimator", driverAnimator.AddComponent<Animator>());
        Set(bus, "driverMoveFromBus", driverMove);

        var hud = new GameObject("CanvasHudBattle", typeof(RectTransform)).AddComponent<CanvasHudBattle>();
        var units = Child(hud.transform, "UnitsPanel").AddComponent<UnitsPanel>();
        Set(hud, "unitsPanel", units);
        Set(units, "unitButtonPrefab", HireButton<UnitHireButton>());
        Set(units, "actionButtonPrefab", HireButton<ActionHireButton>());
        Set(units, "dropAreaViewer", Child(units.transform, "DropAreaViewer").AddComponent<DropAreaViewer>());
        Set(hud, "driverMenuInstance", Holder(hud.transform, "DriverMenu", () =>
        {
            var menu = new GameObject("DriverMenu", typeof(RectTransform)).AddComponent<DriverMenu>();
            var character = Child(menu.transform, "Driver").AddComponent<CharacterAppear>();
            character.gameObject.SetActive(false);
            Set(menu, "driver", character);
            return menu;
        }));

        var menus = new GameObject("MenuManager").AddComponent<MenuManager>();
        var mapButtons = Child(menus.transform, "MapButtons");
        mapButtons.SetActive(false);
        Set(menus, "bottomButtonsPanel", Child(mapButtons.transform, "BottomButtons").AddComponent<BottomButtonsPanel>());
        Set(menus, "setChangeButton", Child(mapButtons.transform, "SetChangeButton").AddComponent<SetChangeButton>());
        Set(menus, "waterBar", Child(menus.transform, "WaterBar").AddComponent<WaterBar>());
        Set(menus, "rageBar", Child(menus.transform, "RageBar").AddComponent<RageBar>());
        var zombiesCounter = Child(menus.transform, "ZombiesCounter");
        zombiesCounter.SetActive(false);
        Set(menus, "zombiesCounter", zombiesCounter.AddComponent<EventZombiesCounter>());

        var game = new GameObject("GameController").AddComponent<GameController>();
        var camera = Child(game.transform, "MainCamera", typeof(Camera), typeof(ScreenColorOverlay)).GetComponent<Camera>();
        camera.orthographic = true;
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Set(game, "mainCamera", camera);
        Set(game, "fadeController", Child(game.transform, "Fade", typeof(RawImage)).AddComponent<BattleFadeController>());
        Set(game, "newUnitBattleButton", Child(game.transform, "NewUnitButton", typeof(RectTransform), typeof(Button)).AddComponent<NewUnitBattleButton>());
        Set(game, "canvasHudBattle", hud);
        Set(game, "battleEffects", BattleEffects());
        Set(game, "battleBus", bus);
        Set(game, "busPresenterPrefab", Prefab<BusPresenter>("BusPresenter"));
        var zombieSpawner = Prefab<ZombieSpawner>("ZombieSpawner");
        Set(zombieSpawner, "battleUnitPrefab", unit);
        Set(game, "barricadePrefab", Engine.Prefab(() =>
        {
            var barricade = new GameObject("Barricade").AddComponent<BarricadeBehaviour>();
            Base(barricade);
            Explosions(barricade.transform);
            Set(barricade, "breakParticles", new List<RuntimeAnimatorController> { Art.Controller("break", Art.Clip("Break", 0.5f)) });
            var offsets = new List<BarricadePositions>();
            for (var set = 0; set <= SetManager.MaxSetCount; set++)
                offsets.Add(new BarricadePositions());
            Set(barricade, "offsets", offsets);
            Set(barricade, "zombieSpawnerPrefab", zombieSpawner);
            Set(barricade, "breakParticlePrefab", Prefab<BarricadeBreakParticle>("BarricadeBreakParticle"));
            return barricade;
        }));
        Set(game, "battleUnitPrefab", unit);
        Set(game, "bullet", Engine.Prefab(() =>
        {
            var bullet = new GameObject("Bullet").AddComponent<SphereCollider>();
            bullet.isTrigger = true;
            return bullet.gameObject.AddComponent<Bullet>();
        }));
        Set(game, "grenadePrefab", Prefab<Transform>("Grenade").gameObject);
        Set(game, "rageEventGrenadePrefab", Prefab<GrenadeBehaviour>("RageEventGrenade"));
        Set(game, "generatorPrefab", Prefab<GeneratorBehaviour>("Generator"));
        Set(game, "turretPrefab", Prefab<TurretBehaviour>("Turret"));
        Set(game, "holderActionDrops", ActionDrops());
        var explosions = Child(game.transform, "Explosions").AddComponent<Explosions>();
        Set(explosions, "boxColliderExplosion", Engine.Prefab(() =>
        {
            var area = new GameObject("BoxColliderExplosion").AddComponent<BoxCollider>();
            area.size = new Vector3(80f, 10f, 50f);
            var explosion = area.gameObject.AddComponent<BoxColliderExplosion>();
            Set(explosion, "explosionCollider", area);
            return explosion;
        }));
        Set(explosions, "damageExplosion", Prefab<DamageExplosion>("DamageExplosion"));
        Set(game, "explosions", explosions);

        var tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
        foreach (var step in typeof(TutorialManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (!typeof(BaseTutorialStep).IsAssignableFrom(step.FieldType))
                continue;
            var stepObject = Child(tutorial.transform, step.Name);
            stepObject.SetActive(false);
            step.SetValue(tutorial, stepObject.AddComponent(step.FieldType));
        }
        Set(game, "tutorialManager", tutorial);
        new GameObject("MissionObjectsManager").AddComponent<MissionObjectsManager>();
        new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
    }

    // The battle items that the hire panel drops on the road, by name: a barrel falls (hitting what is under it at its
    // clip's first event) and stands at the second; a medkit lands and heals around it.
    private static PrefabsHolder ActionDrops()
    {
        var barrel = Engine.Prefab(() =>
        {
            var standing = new GameObject("Barrel", typeof(BoxCollider)).AddComponent<BarrelBehaviour>();
            Base(standing);
            var sprite = Child(standing.transform, "Animator", typeof(Animator), typeof(AnimationEventHandler));
            sprite.GetComponent<Animator>().runtimeAnimatorController = Art.Controller("item_barrel", Art.Clip("item_barrel_idle", 1f, true),
                Art.Clip("item_barrel_death", 0.5f, false, Art.Event(0.5f, "OnAnimationEvent")));
            Set(standing, "animator", sprite.GetComponent<Animator>());
            Set(standing, "animationHandler", sprite.GetComponent<AnimationEventHandler>());
            return standing;
        });
        var drop = Engine.Prefab(() =>
        {
            var falling = new GameObject("item_barrel").AddComponent<BarrelDrop>();
            var sprite = Child(falling.transform, "Animator", typeof(Animator), typeof(AnimationEventHandler));
            sprite.GetComponent<Animator>().runtimeAnimatorController = Art.Controller("item_barrel_drop",
                Art.Clip("item_barrel_drop", 0.6f, false, Art.Event(0.3f, "OnAnimationEvent"), Art.Event(0.5f, "OnAnimationEvent")));
            Set(falling, "animator", sprite.GetComponent<Animator>());
            Set(falling, "animationHandler", sprite.GetComponent<AnimationEventHandler>());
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
        var drops = Art.Blank<PrefabsHolder>("holderActionDrops");
        Set(drops, "prefabs", new List<GameObject> { drop.gameObject, medkit.gameObject });
        return drops;
    }

    // A bus skin: its layers, its body's sprite, the door whose animation lets a unit out at its third frame, and the hatch.
    private static Component BusSkin()
    {
        var skin = new GameObject("BusSkin").AddComponent<BusSkin>();
        Set(skin, "layers", System.Array.ConvertAll(new[] { CarLayer.LayerType.Back, CarLayer.LayerType.Middle, CarLayer.LayerType.Front }, type =>
        {
            var layer = Child(skin.transform, type.ToString()).AddComponent<CarLayer>();
            Set(layer, "type", type);
            return layer;
        }));
        var body = Child(skin.transform, "SkinFront").AddComponent<SpriteRenderer>();
        body.sprite = Sprite(300, 150);
        Set(skin, "skinFront", body);
        var door = Frames(Child(skin.transform, "Door").transform, Sprites("1", "2", "3", "4", "5", "6"));
        Set(door, "onFrameEvents", new List<int> { 3 });
        Set(skin, "doorAnimation", door);
        // The roof's hatch, from which the driver shoots: its animations (open, close, arrows) one after another.
        Set(skin, "doorTop", Frames(Child(skin.transform, "DoorTop").transform, null));
        Set(skin, "doorTopAnimations", System.Array.ConvertAll(System.Enum.GetNames(typeof(BusSkin.DoorTopAnimation)), name => Sprites(name + "1", name + "2", name + "3")));
        return skin;
    }

    // An animation of frames (repainted from its sprites in the game; the sprites as they are here), a tenth of a second each.
    private static RepaintableAnimation Frames(Transform holder, SpriteHolder frames)
    {
        var animation = holder.gameObject.AddComponent<RepaintableAnimation>();
        Set(animation, "spriteRenderer", holder.gameObject.AddComponent<SpriteRenderer>());
        Set(animation, "original", frames);
        Set(animation, "useOriginalSprites", true);
        Set(animation, "frameSeconds", 0.1f);
        Set(animation, "onFrameEvents", new List<int>());
        return animation;
    }

    // A blank sprite of the given size, at a pixel a unit.
    private static Sprite Sprite(int width, int height)
    {
        return UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 1f);
    }

    // A sprite holder of blank sprites with these names.
    private static SpriteHolder Sprites(params string[] names)
    {
        var holder = ScriptableObject.CreateInstance<SpriteHolder>();
        var sprites = new List<Sprite>();
        foreach (var name in names)
        {
            sprites.Add(Sprite(1, 1));
            sprites[sprites.Count - 1].name = name;
        }
        Set(holder, "sprites", sprites);
        return holder;
    }

    // A unit: its animator, on the object of its sprite, sends the clips' events to the AnimationEventHandler beside it.
    private static BattleUnit UnitPrefab()
    {
        return Engine.Prefab(() =>
        {
            var unit = new GameObject("BattleUnit").AddComponent<BattleUnit>();
            var sprite = Child(unit.transform, "Animator", typeof(Animator), typeof(SpriteRenderer), typeof(AnimationEventHandler));
            Set(unit, "animator", sprite.GetComponent<Animator>());
            Set(unit, "animationEventHandler", sprite.GetComponent<AnimationEventHandler>());
            Set(unit, "capsuleCollider", unit.gameObject.AddComponent<CapsuleCollider>());
            return unit;
        });
    }

    // A card of the hire panel: its button's image (a card's size) under it.
    private static T HireButton<T>() where T : CommonHireButton
    {
        return Engine.Prefab(() =>
        {
            var card = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            var image = Child(card.transform, "Button", typeof(RectTransform), typeof(Image));
            image.GetComponent<Image>().sprite = Sprite(80, 100);
            Set(card, "buttonImage", image.GetComponent<Image>());
            Set(card, "button", image.AddComponent<Button>());
            return card;
        });
    }

    // The battle's effects: texts that fade out (a CanvasGroup beside them), and a loot box whose item icon shows when it
    // opens.
    private static BattleEffects BattleEffects()
    {
        var effects = Art.Blank<BattleEffects>("battleEffects");
        Set(effects, "fxDamageText", Prefab<FxDamageText>("FxDamageText", typeof(CanvasGroup)));
        Set(effects, "fxEarnedResourceText", Prefab<FxEarnedResourceText>("FxEarnedResourceText", typeof(CanvasGroup)));
        Set(effects, "fxLootItem", Engine.Prefab(() =>
        {
            var loot = new GameObject("FxLootItem").AddComponent<FxLootItem>();
            var icon = Child(loot.transform, "EarnedItem", typeof(RectTransform), typeof(CanvasGroup));
            icon.SetActive(false);
            var item = icon.AddComponent<FxEarnedItem>();
            Set(item, "canvasGroup", icon.GetComponent<CanvasGroup>());
            Set(loot, "earnedItemIcon", item);
            return loot;
        }));
        return effects;
    }

    // A base's health bar and level, each made from its prefab.
    private static void Base(CommonBaseBehaviour behaviour)
    {
        Set(behaviour, "healthBar", Holder(behaviour.transform, "HealthBar", () => new GameObject("FxHealthBar").AddComponent<FxHealthBar>()));
        Set(behaviour, "level", Holder(behaviour.transform, "Level", () => new GameObject("FxBarricadeLevel").AddComponent<FxBarricadeLevel>()));
    }

    // A PrefabInstance: the object that makes its prefab's instance under it.
    private static PrefabInstance Holder<T>(Transform parent, string name, System.Func<T> prefab) where T : Component
    {
        var holder = Child(parent, name).AddComponent<PrefabInstance>();
        Set(holder, "prefab", Engine.Prefab(prefab).gameObject);
        return holder;
    }

    // The explosions of a base that falls (ExplosionOnDeath/explosion1..4), shown then: each tells its end by its clip's
    // event.
    private static GameObject Explosions(Transform parent)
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

    private static T Prefab<T>(string name, params System.Type[] components) where T : Component
    {
        return Engine.Prefab(() => new GameObject(name, components).AddComponent<T>());
    }

    private static RewardPanel RewardPanel(Transform parent)
    {
        var panel = Child(parent, "RewardPanel", typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter)).AddComponent<RewardPanel>();
        foreach (var text in new[] { "textCoins", "textPrem", "textExp", "textStamina", "textBuffs", "textShopBox1", "textLegBox", "textItems" })
            Set(panel, text, Child(Child(panel.transform, text, typeof(CanvasGroup), typeof(HorizontalLayoutGroup)).transform, "Text").AddComponent<TextV2>());
        return panel;
    }

    private static GameObject Child(Transform parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A serialized field as the scene file sets it.
    private static void Set(object target, string field, object value)
    {
        var type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            type = type.BaseType;
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
