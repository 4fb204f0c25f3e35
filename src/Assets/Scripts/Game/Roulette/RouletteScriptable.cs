/*
 * Asset that holds the prefabs, spin easing settings and fade material used to build the roulette
 * window and its rewards. Every member is serialized and exposed read-only. RouletteMenu
 * instantiates the controller and lever from it, RouletteTweens reads the easing, and
 * RouletteRewardChestPlace instantiates the chest place.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteScriptable : CommonBundleScriptableMenu
{
    [SerializeField] private RouletteController prefabController;
    [SerializeField] private RouletteLamp prefabLamp;
    [SerializeField] private RouletteLever prefabLever;
    [SerializeField] private RewardPanel prefabRewardPanel;
    [SerializeField] private FlyingMoneyExplosion prefabFlyingMoneyExplosion;
    [SerializeField] private RouletteLamp prefabRouletteSegmentLamp;
    /// <summary>
    /// Timing and easing for the two phases of the landing animation.
    /// </summary>
    [SerializeField] private EasingOptions rouletteEasing;
    [SerializeField] private Image prefabRouletteRewardLight;
    [SerializeField] private ChestPlace prefabChestPlace;
    /// <summary>
    /// RouletteMenu instantiates a copy of this material and tweens its colour, so this asset
    /// itself is not altered.
    /// </summary>
    [SerializeField] private Material canvasFadeMaterial;
    
	#region Properties

    /// <summary>
    /// The spin first runs past the reward angle by RollBackAngle over TimeStop with EaseStop. It
    /// then returns to the reward angle over TimeBack with EaseBack.
    /// </summary>
    [Serializable]
    public class EasingOptions
    {
        [SerializeField] private Ease easeStop;
        [SerializeField] private Ease easeBack;
        [SerializeField] private float timeStop;
        [SerializeField] private float timeBack;
        /// <summary>
        /// Overshoot in degrees added to the landing angle before the return phase.
        /// </summary>
        [SerializeField] private float rollBackAngle;

        public Ease EaseStop
        {
            get { return easeStop; }
        }

        public Ease EaseBack
        {
            get { return easeBack; }
        }

        public float TimeStop
        {
            get { return timeStop; }
        }

        public float TimeBack
        {
            get { return timeBack; }
        }

        public float RollBackAngle
        {
            get { return rollBackAngle; }
        }
    }

    public RouletteController PrefabController
    {
        get { return prefabController; }
    }

    public RouletteLamp PrefabLamp
    {
        get { return prefabLamp; }
    }

    public RouletteLever PrefabLever
    {
        get { return prefabLever; }
    }

    public RewardPanel PrefabRewardPanel
    {
        get { return prefabRewardPanel; }
    }

    public FlyingMoneyExplosion PrefabFlyingMoneyExplosion
    {
        get { return prefabFlyingMoneyExplosion; }
    }

    public RouletteLamp PrefabRouletteSegmentLamp
    {
        get { return prefabRouletteSegmentLamp; }
    }

    public EasingOptions RouletteEasing
    {
        get { return rouletteEasing; }
    }

    public Image PrefabRouletteRewardLight
    {
        get { return prefabRouletteRewardLight; }
    }

    public ChestPlace PrefabChestPlace
    {
        get { return prefabChestPlace; }
    }

    public Material CanvasFadeMaterial
    {
        get { return canvasFadeMaterial; }
    }
    #endregion
}
