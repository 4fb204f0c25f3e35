/*
 * Init subscribes to every HealthPoints in both lists, and each change calls Refresh, which sets
 * the bar widths as x scales from 0 to 1 from summed values and then decides visibility. The three
 * hiding flags, ShowHealthWhenFull and NoAnimationFlags are set from outside; the setters re-run
 * the visibility check at once. The trail tween is the only animated state and is killed at each
 * refresh and on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

// The health bar over a unit or a base: the health left (a trail follows it down), the shield, and a second bar (the bus windows).
public class FxHealthBar : MonoBehaviour
{
    public enum NoAnimationReasons
    {
        Undead
    }

    private const float BigBarScaleX = 2f;
    private const float TrailDelay = 0.3f;
    private const float TrailTime = 0.4f;
    private const float BadgeOffsetX = -14f;

    [SerializeField]
    private GameObject bars;
    [SerializeField]
    private SpriteRenderer fill;
    [SerializeField]
    private SpriteRenderer trail;
    [SerializeField]
    private SpriteRenderer shield;
    [SerializeField]
    private SpriteRenderer secondFill;
    [SerializeField]
    private Color defaultColor = new Color32(214, 41, 41, 255);
    [SerializeField]
    private Color allyColor = new Color32(84, 196, 52, 255);

    private List<HealthPoints> firstBars = new List<HealthPoints>();
    private List<HealthPoints> secondBars = new List<HealthPoints>();
    private HealthPoints.ValueType firstType;
    private HealthPoints.ValueType secondType;
    private Tweener trailTween;
    private bool showHealthWhenFull;
    private bool hiddenBySpecial;
    private bool hiddenByPreparing;

    /// <summary>
    /// While any reason is in the set, health changes snap the trail instead of animating it.
    /// </summary>
    public HashSet<NoAnimationReasons> NoAnimationFlags { get; } = new HashSet<NoAnimationReasons>();

    public bool ShowHealthWhenFull
    {
        get { return showHealthWhenFull; }
        set { showHealthWhenFull = value; UpdateVisibility(); }
    }

    public bool HiddenBySpecial
    {
        get { return hiddenBySpecial; }
        set { hiddenBySpecial = value; UpdateVisibility(); }
    }

    public bool HiddenByPreparing
    {
        get { return hiddenByPreparing; }
        set { hiddenByPreparing = value; UpdateVisibility(); }
    }

    public void Init(HealthPoints healthPoints, bool isBig, bool isAlly = false)
    {
        Init(new List<HealthPoints> { healthPoints }, new List<HealthPoints>(), HealthPoints.ValueType.HP, HealthPoints.ValueType.HP, isBig, isAlly);
    }

    public void Init(List<HealthPoints> firstBars, List<HealthPoints> secondBars, HealthPoints.ValueType firstType, HealthPoints.ValueType secondType, bool isBig, bool isAlly)
    {
        // Detaches from the previous lists first, so re-Init neither doubles handlers nor keeps
        // old HealthPoints calling in.
        Unsubscribe();
        this.firstBars = firstBars;
        this.secondBars = secondBars;
        this.firstType = firstType;
        this.secondType = secondType;
        foreach (var hp in firstBars.Concat(secondBars))
        {
            hp.Changed += OnHealthChanged;
        }

        if (isBig)
        {
            bars.transform.localScale = new Vector3(BigBarScaleX, 1f, 1f);
        }
        if (isAlly)
        {
            defaultColor = allyColor;
        }
        fill.color = defaultColor;
        // The second bar shows only when second lists are given; the one-bar Init passes an empty
        // one.
        secondFill.gameObject.SetActive(secondBars.Count > 0);

        // No animation on Init: the trail snaps to the current health.
        Refresh(false);
    }

    public void ChangeDefaultColor(Color color)
    {
        defaultColor = color;
        fill.color = color;
    }

    public void CreatePVPBadge(CreatureTemplate.CreatureType creatureType, UnitTeam team)
    {
        FxPVPBadge badge = Instantiate(GameController.Instance.BattleEffects.FxPVPBadge, transform, false);
        badge.transform.localPosition = new Vector3(BadgeOffsetX, 0f, -0.01f);
        badge.Init(creatureType, team);
    }

    private void OnHealthChanged()
    {
        Refresh(NoAnimationFlags.Count == 0);
    }

    private void Refresh(bool animate)
    {
        // Values are summed across bars before dividing, e.g. 30/100 and 50/300 give 80/400 = 0.2,
        // not the average of 0.3 and about 0.17.
        float health = Fraction(firstBars, firstType);
        SetScaleX(fill, health);
        // The shield width always uses shield totals, whatever firstType is.
        SetScaleX(shield, Fraction(ShieldTotal(firstBars), firstBars.Sum(hp => hp.ShieldMax)));
        SetScaleX(secondFill, Fraction(secondBars, secondType));

        TweenUtils.KillAndNull(ref trailTween);
        // The trail only shrinks, after a 0.3 s delay and over 0.4 s; when health rises, or
        // without animation, it jumps to the new width.
        if (animate && trail.transform.localScale.x > health)
        {
            trailTween = DOTween.To(() => trail.transform.localScale.x, x => SetScaleX(trail, x), health, TrailTime).SetDelay(TrailDelay);
        }
        else
        {
            SetScaleX(trail, health);
        }

        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        bool dead = firstBars.All(hp => hp.IsEmpty);
        // All is true on an empty list, so with no first bars the bar counts as dead and stays
        // hidden. Full needs every bar at max and the shield totals equal; a full bar hides unless
        // ShowHealthWhenFull is set.
        bool full = firstBars.Concat(secondBars).All(hp => hp.IsMax) && ShieldTotal(firstBars) == firstBars.Sum(hp => hp.ShieldMax);
        bars.SetActive(!hiddenBySpecial && !hiddenByPreparing && !dead && (showHealthWhenFull || !full));
    }

    private static int ShieldTotal(List<HealthPoints> list)
    {
        return list.Sum(hp => hp.ShieldCurrent);
    }

    private static float Fraction(List<HealthPoints> list, HealthPoints.ValueType type)
    {
        return type == HealthPoints.ValueType.HP
            ? Fraction(list.Sum(hp => hp.Current), list.Sum(hp => hp.Max))
            : Fraction(ShieldTotal(list), list.Sum(hp => hp.ShieldMax));
    }

    private static float Fraction(int current, int max)
    {
        // A zero max gives 0 instead of dividing by zero; the clamp keeps e.g. 120/100 at 1.
        return max > 0 ? Mathf.Clamp01((float)current / max) : 0f;
    }

    private static void SetScaleX(SpriteRenderer bar, float scaleX)
    {
        Vector3 scale = bar.transform.localScale;
        scale.x = scaleX;
        bar.transform.localScale = scale;
    }

    private void Unsubscribe()
    {
        foreach (var hp in firstBars.Concat(secondBars))
        {
            hp.Changed -= OnHealthChanged;
        }
    }

    private void OnDestroy()
    {
        Unsubscribe();
        TweenUtils.KillAndNull(ref trailTween);
    }
}
