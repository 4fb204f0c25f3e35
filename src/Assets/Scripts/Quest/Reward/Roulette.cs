/*
 * Shared roulette types: the contract for a center-reward controller (Init with options, after
 * which ReadyToClaim fires, then Give and Clear), the lighting modes, brightness levels and spin
 * directions, and the options bundle passed to Init.
 */
using System;
using UnityEngine;

public class Roulette
{
    public interface IRewardController
    {
        event Action ReadyToClaim;
        void Init(Roulette.RewardOptions options, bool animate);
        void Clear();
        void Give();
    }
    
    /// <summary>
    /// These values are cast straight to a lamp's 0-to-1 lighting, so Off means dark and Full means
    /// fully lit.
    /// </summary>
    public enum Brightness
    {
        Off = 0,
        Full = 1,
    }
    
    public enum Direction
    {
        Clockwise = -1,
        CounterClockwise = 1,
    }

    public enum Lighting
    {
        None = 0,
        Initial = 1,
        Rotate = 2,
        Reward = 3,
        RewardInitial = 4,
        Freeze = 5,
    }

    public class RewardOptions
    {
        public Func<QuestReward> GetCurrentReward { get; set; }
        public RewardPanel Panel { get; set; }
        public JumpingAnimation Jumping { get; set; }
        public RouletteScriptable AssetScriptable { get; set; }
        public Transform MoneyExplosionHolder { get; set; }
        public Transform HolderChestPlace { get; set; }
    }

    public delegate void ToggleCanvasFadeDelegate(bool active);
}
