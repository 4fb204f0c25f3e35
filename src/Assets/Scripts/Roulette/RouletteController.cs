/*
 * Builds and runs a 12-segment roulette UI. CreateRewards lays reward panels around a circle and
 * makes a blank center panel. CreateLamps adds segment and rim lamps, then a lighting controller
 * that listens to RotationChanged. SetRotation stores a normalized angle, turns the background and
 * segments and raises RotationChanged. PlaceCentralReward puts the chosen segment's reward in the
 * center under a controller whose ReadyToClaim sets the flag, and GiveCentralReward gives it and
 * resets; Init supplies the chest place that controller receives.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteController : MonoBehaviour 
{
    public const int SegmentsCount = 12;
    /// <summary>
    /// 30 degrees per segment; DefaultRotation is 15, so segment centers fall at 15, 45, 75 degrees
    /// and so on.
    /// </summary>
    public const float AnglePerSegment = 360f / SegmentsCount;
    public const float DefaultRotation = AnglePerSegment / 2;
    public const float PictureAngleOffsetSectors = 1f;
    public const float SegmentLightShowTime = 0.5f;
    public const float SegmentLightAfterShowTime = 0.3f;
    public const float GlowWinShowTime = SegmentLightShowTime / 3;
    public const float SegmentLightHideTime = 0.5f;
    /// <summary>
    /// Two rim lamps per segment, 24 in all, placed 15 degrees apart starting at 7.5.
    /// </summary>
    public const int CountSmallLamps = SegmentsCount * 2;

    private const float RewardsRadius = 85f;
    private const float LampsRadius = 125f;

    /// <summary>
    /// Events start with empty delegates so they can be raised without null checks, as SetRotation
    /// and PlaceCentralReward do.
    /// </summary>
    public event Action RotationChanged = delegate { };
    public event Action NowReadyToClaim = delegate { };
    public event Roulette.ToggleCanvasFadeDelegate ToggleCanvasFade = delegate { };

    public float SegmentsRotation { get; private set; }
    public List<QuestReward> Rewards { get; private set; }
    public QuestReward CenterReward { get; private set; }
    public bool ReadyToClaim { get; private set; }
    public Image SegmentsBg { get { return segmentsBg; } }
    public List<RouletteLamp> Lamps { get; private set; }
    public List<RouletteLamp> SegmentsLamps { get; private set; }
    public RouletteLightingController Lighting { get; private set; }
    public RouletteScriptable AssetScriptable { get { return assetScriptable; } }

    [SerializeField]
    private RouletteScriptable assetScriptable;

    [SerializeField]
    private RectTransform holderSegments;

    [SerializeField]
    private RectTransform holderLamps;

    [SerializeField]
    private RectTransform holderCenterReward;

    [SerializeField]
    private RectTransform holderSegmentLamps;

    [SerializeField]
    private Image segmentsBg;

    [SerializeField]
    private Image glowWin;
    
    private RewardPanel centerRewardPanel;
    private JumpingAnimation centerRewardJumping;
    private RectTransform holderChestPlace;
    private Roulette.IRewardController centerRewardController;


    /// <summary>
    /// Removes children left in the holders and hides the win glow before anything is built;
    /// holderLamps is cleared later, in CreateLamps.
    /// </summary>
    private void Awake()
    {
        ClearChilds(holderCenterReward);
        ClearChilds(holderSegments);
        ClearChilds(holderSegmentLamps);
        glowWin.SetAlpha(0);
    }

    public void Init(RectTransform holderChestPlace)
    {
        this.holderChestPlace = holderChestPlace;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the object is deactivated first to stop it
    /// showing and updating for the rest of this frame.
    /// </summary>
    private void DestroyObject(GameObject obj)
    {
        obj.SetActive(false);
        Destroy(obj);
    }
    
    private void ClearChilds(Transform parent)
    {
        // Children are gathered first and destroyed afterwards, so the loop does not walk the
        // hierarchy while removing from it.
        var toClean = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            toClean.Add(parent.GetChild(i));
        }
        
        foreach (var child in toClean)
        {
            DestroyObject(child.gameObject);
        }
    }

    /// <summary>
    /// Angle is in degrees from the +X axis, counterclockwise. Example: index 0, 30 per segment,
    /// offset 15, radius 85 gives 15 degrees and about (82.1, 22.0).
    /// </summary>
    private Vector2 GetCirclePosition(int index, float anglePerSegment, float angleOffset, float radius)
    {
        var angle = index * anglePerSegment + angleOffset;
        var angleRadians = angle * Mathf.Deg2Rad;
        var rewardX = Mathf.Cos(angleRadians) * radius;
        var rewardY = Mathf.Sin(angleRadians) * radius;
        return new Vector2(rewardX, rewardY);
    }
    
    /// <summary>
    /// Must run before PlaceCentralReward, which indexes Rewards and uses the center panel. Reward
    /// i goes to angle i*30+15, so index 2 sits at 75 degrees.
    /// </summary>
    public void CreateRewards(IEnumerable<QuestReward> rewards)
    {
        ClearChilds(holderSegments);
        ClearChilds(holderCenterReward);

        CreateCenterReward();
        Rewards = new List<QuestReward>(rewards);

        for (int i = 0; i < Rewards.Count; i++)
        {
            // Same angle as the position, so each panel's rotation matches its place on the
            // circle.
            var angle = i * AnglePerSegment + DefaultRotation;
            var pos = GetCirclePosition(i, AnglePerSegment, DefaultRotation, RewardsRadius);
            PlaceRewardAt(Rewards[i], pos, angle, holderSegments, true);
        }
    }

    /// <summary>
    /// The center starts as an empty QuestReward with a disabled JumpingAnimation; both are handed
    /// to the reward controller in PlaceCentralReward.
    /// </summary>
    private void CreateCenterReward()
    {
        CenterReward = new QuestReward();
        centerRewardPanel = PlaceRewardAt(CenterReward, Vector2.zero, 0f, holderCenterReward, false);
        centerRewardJumping = centerRewardPanel.gameObject.AddComponent<JumpingAnimation>();
        centerRewardJumping.enabled = false;
    }
    
    private RewardPanel PlaceRewardAt(QuestReward reward, Vector2 pos, float angle, RectTransform parent, bool needLight)
    {
        // The light is instantiated before the panel, so as an earlier sibling it is drawn
        // underneath it.
        if (needLight)
        {
            var panelLight = Instantiate(assetScriptable.PrefabRouletteRewardLight, parent, false);
            panelLight.rectTransform.anchoredPosition = pos;
        }

        var panel = Instantiate(assetScriptable.PrefabRewardPanel, parent, false);
        var panelRt = (RectTransform) panel.transform;
        // Centered anchors and pivot make anchoredPosition an offset from the parent's center,
        // matching the circle coordinates.
        var anchors = new Vector2(0.5f, 0.5f);
        panelRt.anchorMin = anchors;
        panelRt.anchorMax = anchors;
        panelRt.pivot = anchors;
        panelRt.anchoredPosition = pos;
        panel.transform.localRotation = Quaternion.Euler(0, 0, angle);
        panel.Set(reward, false, false);

        return panel;
    }

    /// <summary>
    /// Builds 12 segment lamps and 24 rim lamps, all dark, then the lighting controller, which must
    /// come last because it reads SegmentsLamps and Lamps.
    /// </summary>
    public void CreateLamps()
    {
        ClearChilds(holderSegmentLamps);
        
        SegmentsLamps = new List<RouletteLamp>();
        for (int i = 0; i < SegmentsCount; i++)
        {
            // Segment lamps are rotated, not moved: lamp 0 gets 0*30+15+1 = 16 degrees, lamp 1
            // gets 46.
            var segmentRotation = i * AnglePerSegment + DefaultRotation + PictureAngleOffsetSectors;
            
            var segmentLamp = Instantiate(assetScriptable.PrefabRouletteSegmentLamp, holderSegmentLamps, false);
            segmentLamp.transform.localRotation = Quaternion.Euler(0, 0, segmentRotation);
            SegmentsLamps.Add(segmentLamp);
            
            segmentLamp.gameObject.name = "SegmentLamp_" + i;
            segmentLamp.Lighting = 0;
        }

        ClearChilds(holderLamps);

        Lamps = new List<RouletteLamp>();

        // 360/24 = 15 degrees per lamp with a 7.5 offset, so lamp 0 sits at 7.5 degrees and lamp
        // 12 at 187.5, at radius 125.
        var anglePerLamp = 360f / CountSmallLamps;
        var angleOffset = anglePerLamp / 2;
        for (int i = 0; i < CountSmallLamps; i++)
        {
            var pos = GetCirclePosition(i, anglePerLamp, angleOffset, LampsRadius);

            var lamp = Instantiate(assetScriptable.PrefabLamp, holderLamps, false);
            lamp.Rect.anchoredPosition = pos;
            Lamps.Add(lamp);

            lamp.gameObject.name = "Lamp_" + i;
            lamp.Lighting = 0;
        }

        Lighting = new RouletteLightingController();
        Lighting.Init(this);
    }

    /// <summary>
    /// Throws when the index RouletteManager returns falls outside Rewards.
    /// </summary>
    public void PlaceCentralReward(bool animate)
    {
        var segmentId = RouletteManager.Instance.NextRewardIDToSegmentIndex();

        if (segmentId >= Rewards.Count || segmentId < 0)
        {
            throw new Exception("RouletteMenu: invalid segmentId " + segmentId + "; rewards: " + Rewards.Count);
        }
        
        var reward = Rewards[segmentId];
        
        CenterReward = reward.Clone();

        // The GetCurrentReward lambda reads CenterReward when called, so it returns whatever the
        // field holds at that moment.
        var options = new Roulette.RewardOptions
        {
            AssetScriptable = assetScriptable,
            GetCurrentReward = () => CenterReward,
            Jumping = centerRewardJumping,
            MoneyExplosionHolder = holderCenterReward,
            Panel = centerRewardPanel,
            HolderChestPlace = holderChestPlace
        };
        
        var rewardController = new RouletteRewardChestPlace();
        rewardController.ToggleCanvasFade += c => ToggleCanvasFade(c);
        centerRewardController = rewardController;
        // Subscribed before Init so a ReadyToClaim raised during Init is still caught; it sets the
        // flag and then raises NowReadyToClaim.
        centerRewardController.ReadyToClaim += () =>
        {
            ReadyToClaim = true;
            NowReadyToClaim();
        };
        centerRewardController.Init(options, animate);

        if (animate)
        {
            SoundManager.Instance.TryPlayOn<SoundsRoulette>(m =>
            {
                m.PlayRouletteWin();
            });
        }
    }
    
    /// <summary>
    /// Only valid after PlaceCentralReward; otherwise centerRewardController is null. Give runs
    /// first, then the center resets to a blank reward and the controller is cleared and dropped.
    /// </summary>
    public void GiveCentralReward()
    {
        centerRewardController.Give();
        
        CenterReward = new QuestReward();
        centerRewardController.Clear();
        centerRewardController = null;
        ReadyToClaim = false;
    }

    /// <summary>
    /// Starts the glow large (1.8) and shrinks it to 0.7 over 0.3 s while fading in over about
    /// 0.167 s (0.5/3); when the shrink ends, GlowWinHide sets alpha back to 0.
    /// </summary>
    public void GlowWinShow()
    {
        glowWin.transform.localScale = new Vector3(1.8f, 1.8f, 1f);
        glowWin.DOFade(1, GlowWinShowTime);
        glowWin.transform.DOScale(new Vector3(0.7f, 0.7f, 1f), SegmentLightAfterShowTime)
            .SetEase(Ease.Linear)
            .OnComplete(GlowWinHide);
    }

    private void GlowWinHide()
    {
        glowWin.SetAlpha(0);
    }
    
    
    public void ResetRotation()
    {
        SetRotation(DefaultRotation);
    }

    /// <summary>
    /// C# % keeps the sign, so 370 becomes 10 and -30 stays -30. Rendering happens before
    /// RotationChanged so listeners see the new transforms.
    /// </summary>
    public void SetRotation(float r)
    {
        SegmentsRotation = r % 360;
        RenderRotation();
        RotationChanged();
    }
    
    /// <summary>
    /// Sets world euler angles, so background and segments get the same absolute rotation whatever
    /// their parents; the lamps are not rotated.
    /// </summary>
    public void RenderRotation()
    {
        var eulerAngles = new Vector3(0, 0, SegmentsRotation);
        segmentsBg.transform.eulerAngles = eulerAngles;
        holderSegments.transform.eulerAngles = eulerAngles;
    }

    /// <summary>
    /// Lighting exists only after CreateLamps; disposing it stops any running lighting coroutine.
    /// </summary>
    private void OnDestroy()
    {
        if (Lighting != null)
        {
            Lighting.Dispose();
            Lighting = null;
        }
    }
}
