/*
 * Collects the game's colour constants and lookup tables keyed by resources, currencies, buffs and
 * weekly events. It also has small helpers that set or fade particle start colours. The tables are
 * built once, when the class is first used, and the leaderboard text table is built from
 * WeeklyEventPrimaryColors through EventTextColors.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// The game's named colours and palettes.
public static class Colors
{
    public enum CommonEnum
    {
        Green,
        Yellow
    }

    public enum PutItemPanelColorsEnum
    {
        CommonPanelBG,
        CommonIconBG,
        SelectedPanelBG
    }

    public enum LBPanelsTextColorsEnum
    {
        GeneralMe,
        GeneralOther,
        CommonMe,
        CommonOther,
        TotalMe,
        TotalOther
    }

    // The shader property that tints a sprite towards a colour.
    public static class LerpColor
    {
        /// <summary>
        /// The id is looked up once, so material calls can pass an int instead of the property
        /// name.
        /// </summary>
        public static readonly int Id = Shader.PropertyToID("_LerpColor");
    }

    // Leaderboard rows: mine, then even and uneven rows of the others.
    public class PanelColors
    {
        private readonly Color32[] colors;

        public PanelColors(Color32 me, Color32 even, Color32 uneven)
        {
            // The indexers' plus-one offset relies on this me, even, uneven order.
            colors = new[] { me, even, uneven };
        }

        /// <summary>
        /// The type's integer value plus one is the index, so values -1, 0 and 1 pick me, even and
        /// uneven. Any other value throws IndexOutOfRangeException. Both indexers share the same
        /// array.
        /// </summary>
        public Color32 this[LeaderBoardPanel.PanelType type] { get { return colors[(int)type + 1]; } }
        public Color32 this[WeeklyEventPanel.PanelType type] { get { return colors[(int)type + 1]; } }
    }

    // Leaderboard row texts: of the general leaderboard, and of each weekly event's.
    public class PanelTextColors
    {
        /// <summary>
        /// The general table holds the General and Total keys, while each per-event table holds the
        /// Common and Total keys.
        /// </summary>
        private readonly Dictionary<LBPanelsTextColorsEnum, Color32> general;
        private readonly Dictionary<WeeklyEventManager.EventTypes, Dictionary<LBPanelsTextColorsEnum, Color32>> events;

        public PanelTextColors(Dictionary<LBPanelsTextColorsEnum, Color32> general,
            Dictionary<WeeklyEventManager.EventTypes, Dictionary<LBPanelsTextColorsEnum, Color32>> events)
        {
            this.general = general;
            this.events = events;
        }

        /// <summary>
        /// Reads the general table only; a key it lacks throws KeyNotFoundException.
        /// </summary>
        public Color32 this[LBPanelsTextColorsEnum type] { get { return general[type]; } }
        /// <summary>
        /// Returns the event's table itself, so a change made through it changes the shared
        /// colours.
        /// </summary>
        public Dictionary<LBPanelsTextColorsEnum, Color32> this[WeeklyEventManager.EventTypes eventType] { get { return events[eventType]; } }
    }

    public static readonly Color DefaultUnitColor = Color.white;
    public static readonly Color TransparantWhite = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// A Color32 converts to Color by dividing each byte by 255.
    /// </summary>
    public static readonly Color PoisonColor = new Color32(126, 217, 52, 255);
    public static readonly Color GreenAvailableText = new Color32(152, 235, 67, 255);
    public static readonly Color MoneyTextInsufficient = new Color32(235, 62, 47, 255);
    public static readonly Color ProgressBarGreen = new Color32(99, 190, 51, 255);
    public static readonly Color ProgressBarYellow = new Color32(244, 196, 48, 255);
    public static readonly Color AdsBackground = new Color(0f, 0f, 0f, 0.8f);
    public static readonly Color ZombiepediaFade = new Color32(38, 28, 19, 255);

    public static readonly Dictionary<PutItemPanelColorsEnum, Color> PutItemPanelColors = new Dictionary<PutItemPanelColorsEnum, Color>
    {
        { PutItemPanelColorsEnum.CommonPanelBG, new Color32(74, 61, 48, 255) },
        { PutItemPanelColorsEnum.CommonIconBG, new Color32(52, 43, 34, 255) },
        { PutItemPanelColorsEnum.SelectedPanelBG, new Color32(121, 98, 57, 255) }
    };

    public static readonly Dictionary<WaterManager.Resource, Color> ActiveBattleButtonColors = new Dictionary<WaterManager.Resource, Color>
    {
        { WaterManager.Resource.Water, new Color32(94, 200, 255, 255) },
        { WaterManager.Resource.Rage, new Color32(255, 84, 56, 255) }
    };

    public static readonly Dictionary<WaterManager.Resource, Color> BlinkingBarColors = new Dictionary<WaterManager.Resource, Color>
    {
        { WaterManager.Resource.Water, new Color32(40, 120, 200, 255) },
        { WaterManager.Resource.Rage, new Color32(200, 40, 30, 255) }
    };

    public static readonly Dictionary<InGameCurrencies, Color> InGameCurrenciesColors = new Dictionary<InGameCurrencies, Color>
    {
        { InGameCurrencies.Coins, new Color32(255, 214, 63, 255) },
        { InGameCurrencies.Spins, new Color32(120, 230, 255, 255) },
        { InGameCurrencies.Prem, new Color32(255, 120, 220, 255) },
        { InGameCurrencies.Tickets, new Color32(130, 255, 130, 255) }
    };

    public static readonly Dictionary<BuffManager.Type, Color> BuffColors = new Dictionary<BuffManager.Type, Color>
    {
        { BuffManager.Type.EnhancedTeam, new Color32(255, 88, 70, 255) },
        { BuffManager.Type.ImprovedGenerator, new Color32(90, 190, 255, 255) },
        { BuffManager.Type.EnergyDrink, new Color32(255, 220, 60, 255) }
    };

    /// <summary>
    /// Each event table has an entry for every event type listed; looking up a type that is not
    /// listed throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventColors = new Dictionary<WeeklyEventManager.EventTypes, Color>
    {
        { WeeklyEventManager.EventTypes.None, Color.white },
        { WeeklyEventManager.EventTypes.Rage, new Color32(255, 96, 64, 255) },
        { WeeklyEventManager.EventTypes.WallMart, new Color32(255, 210, 80, 255) },
        { WeeklyEventManager.EventTypes.Xmas, new Color32(150, 220, 255, 255) },
        { WeeklyEventManager.EventTypes.CornFarm, new Color32(240, 200, 90, 255) }
    };

    public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventPrimaryColors = new Dictionary<WeeklyEventManager.EventTypes, Color>
    {
        { WeeklyEventManager.EventTypes.None, Color.white },
        { WeeklyEventManager.EventTypes.Rage, new Color32(255, 60, 40, 255) },
        { WeeklyEventManager.EventTypes.WallMart, new Color32(255, 190, 40, 255) },
        { WeeklyEventManager.EventTypes.Xmas, new Color32(110, 200, 255, 255) },
        { WeeklyEventManager.EventTypes.CornFarm, new Color32(230, 180, 50, 255) }
    };

    public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventMenuBloodColors = new Dictionary<WeeklyEventManager.EventTypes, Color>
    {
        { WeeklyEventManager.EventTypes.None, new Color32(140, 0, 0, 255) },
        { WeeklyEventManager.EventTypes.Rage, new Color32(140, 0, 0, 255) },
        { WeeklyEventManager.EventTypes.WallMart, new Color32(120, 20, 0, 255) },
        { WeeklyEventManager.EventTypes.Xmas, new Color32(30, 70, 140, 255) },
        { WeeklyEventManager.EventTypes.CornFarm, new Color32(100, 60, 0, 255) }
    };

    public static readonly PanelColors LBPanelColors = new PanelColors(
        new Color32(121, 98, 57, 255), new Color32(74, 61, 48, 255), new Color32(62, 51, 40, 255));

    /// <summary>
    /// Built after WeeklyEventPrimaryColors because static fields initialise in text order. If this
    /// were moved above it, the lookup would meet a null dictionary and the type initialiser would
    /// throw.
    /// </summary>
    public static readonly PanelTextColors LBPanelTextColors = new PanelTextColors(
        new Dictionary<LBPanelsTextColorsEnum, Color32>
        {
            { LBPanelsTextColorsEnum.GeneralMe, new Color32(255, 236, 160, 255) },
            { LBPanelsTextColorsEnum.GeneralOther, new Color32(230, 220, 200, 255) },
            { LBPanelsTextColorsEnum.TotalMe, new Color32(255, 214, 63, 255) },
            { LBPanelsTextColorsEnum.TotalOther, new Color32(255, 255, 255, 255) }
        },
        new Dictionary<WeeklyEventManager.EventTypes, Dictionary<LBPanelsTextColorsEnum, Color32>>
        {
            { WeeklyEventManager.EventTypes.None, EventTextColors(WeeklyEventPrimaryColors[WeeklyEventManager.EventTypes.None]) },
            { WeeklyEventManager.EventTypes.Rage, EventTextColors(WeeklyEventPrimaryColors[WeeklyEventManager.EventTypes.Rage]) },
            { WeeklyEventManager.EventTypes.WallMart, EventTextColors(WeeklyEventPrimaryColors[WeeklyEventManager.EventTypes.WallMart]) },
            { WeeklyEventManager.EventTypes.Xmas, EventTextColors(WeeklyEventPrimaryColors[WeeklyEventManager.EventTypes.Xmas]) },
            { WeeklyEventManager.EventTypes.CornFarm, EventTextColors(WeeklyEventPrimaryColors[WeeklyEventManager.EventTypes.CornFarm]) }
        });

    // The zombiepedia's unit parameter icons, repainted from the game's palette to the book's.
    public static readonly Dictionary<Color32, Color32> ZombiepediaUnitParamsRepaint = new Dictionary<Color32, Color32>
    {
        { new Color32(255, 255, 255, 255), new Color32(64, 46, 30, 255) },
        { new Color32(0, 0, 0, 255), new Color32(206, 178, 128, 255) }
    };

    /// <summary>
    /// Every call builds a new table. The event's primary colour serves as both TotalMe and
    /// TotalOther, and the Common colours are the same for every event.
    /// </summary>
    private static Dictionary<LBPanelsTextColorsEnum, Color32> EventTextColors(Color32 total)
    {
        return new Dictionary<LBPanelsTextColorsEnum, Color32>
        {
            { LBPanelsTextColorsEnum.CommonMe, new Color32(255, 236, 160, 255) },
            { LBPanelsTextColorsEnum.CommonOther, new Color32(230, 220, 200, 255) },
            { LBPanelsTextColorsEnum.TotalMe, total },
            { LBPanelsTextColorsEnum.TotalOther, total }
        };
    }

    public static Color ChangeAlpha(Color color, float alpha)
    {
        // Color is a struct, so only the local copy changes and the caller's colour is untouched.
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Sets one colour on the root and every child system, so nested effects are tinted together.
    /// </summary>
    public static void SetParticlesStartColor(ParticleSystem particles, Color color)
    {
        // Includes the given system itself and its inactive children, since includeInactive is
        // true.
        foreach (var system in particles.GetComponentsInChildren<ParticleSystem>(true))
        {
            // The main module is a struct view over the system, and assigning through the local
            // writes the colour to the system.
            var main = system.main;
            main.startColor = color;
        }
    }

    // Fades the particles' start colour out, then calls back.
    public static Tween HideParticles(ParticleSystem particles, float duration, Action onComplete)
    {
        // The start colour is read once, so the fade keeps its RGB and only lowers alpha from its
        // value at the call down to 0.
        var color = particles.main.startColor.color;
        // The returned tween lets the caller kill the fade; onComplete runs only if the tween
        // finishes.
        return DOTween.To(() => color.a, a =>
            {
                // Only the given system is changed, not its children, unlike
                // SetParticlesStartColor.
                var main = particles.main;
                main.startColor = ChangeAlpha(color, a);
            }, 0f, duration)
            .OnComplete(() => onComplete());
    }
}
