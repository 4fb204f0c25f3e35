/*
 * Places a timed area effect in the world and tells its subscribers which live units it covers.
 * Init reads HalfSize from the template options and subscribes to the template. It then raises
 * InitComplete, runs a first scan with firstTime set, and starts CoLive. CoLive rescans every
 * TargetsUpdateDelay seconds of fixed time until LifeTime ends, then destroys the object, and
 * OnDestroy raises Destroying and then Unsubscribe. Each scan rebuilds targetsInArea from scratch,
 * while appearedTargets only grows, so TargetAppeared fires at most once per unit over the
 * object's life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// An area effect on the road: an ellipse of HalfSize around its position that finds the units inside and raises its events to the template's effects.
public class AoeObject : MonoBehaviour, IBounds {
    public event Action<AoeObject> InitComplete = a => { };
    public event Action<AoeObject> Destroying = a => { };
    public event Action<AoeObject> Unsubscribe = a => { };
    public event Action<AoeObject, ICommonBehaviour, bool> TargetAppeared = (a, b, c) => { };
    public event Action<AoeObject, bool> TargetsUpdated = (a, b) => { };
    public event Action<AoeObject, Aoe.Event> EventRaised = (a, b) => { };

    private readonly List<ICommonBehaviour> targetsInArea = new List<ICommonBehaviour>();
    /// <summary>
    /// Never cleared, so a unit that leaves the area and comes back does not raise TargetAppeared a
    /// second time.
    /// </summary>
    private readonly HashSet<ICommonBehaviour> appearedTargets = new HashSet<ICommonBehaviour>();

    public AoeTemplate Template { get; private set; }

    public Vector2 HalfSize { get; private set; }

    public IEnumerable<ICommonBehaviour> TargetsInArea {
        get { return this.targetsInArea; }
    }

    /// <summary>
    /// The bounding rectangle in the x–z plane, which lets one area test another; Front is the
    /// smaller z and Back the larger.
    /// </summary>
    public float Left { get { return transform.position.x - HalfSize.x; } }
    public float Right { get { return transform.position.x + HalfSize.x; } }
    public float Front { get { return transform.position.z - HalfSize.y; } }
    public float Back { get { return transform.position.z + HalfSize.y; } }

    public void Init(AoeTemplate template) {
        this.Template = template;
        Vector2 halfSize;
        template.Options.TryGetOption(Aoe.TemplateOption.HalfSize, out halfSize, Vector2.zero);
        this.HalfSize = halfSize;

        // Runs before InitComplete and the first scan, so any handlers the template attaches here
        // already receive those events.
        template.SubscribeObject(this);
        InitComplete(this);
        UpdateTargets(true);
        StartCoroutine(CoLive());
    }

    public void RaiseEvent(Aoe.Event eventType) {
        EventRaised(this, eventType);
    }

    /// <summary>
    /// Clamping the center into obj's rectangle gives the rectangle's nearest point; scaled by
    /// HalfSize, it must lie within the unit circle. Example: HalfSize (2,1) at the origin and a
    /// box with x 1..3, z 0.5..1 give x 0.5 and z 0.5, so 0.25+0.25 ≤ 1 and the box is inside. A
    /// box holding the center gives 0 and is always inside; a zero or negative half size is never.
    /// </summary>
    public bool IsObjectInZone(IBounds obj) {
        if (HalfSize.x <= 0f || HalfSize.y <= 0f) {
            return false;
        }
        Vector3 center = transform.position;
        float x = (Mathf.Clamp(center.x, obj.Left, obj.Right) - center.x) / HalfSize.x;
        float z = (Mathf.Clamp(center.z, obj.Front, obj.Back) - center.z) / HalfSize.y;
        return x * x + z * z <= 1f;
    }

    private IEnumerator CoLive() {
        TimeSpan lifeTime;
        Template.Options.TryGetOption(Aoe.TemplateOption.LifeTime, out lifeTime, TimeSpan.Zero);
        float updateDelay;
        Template.Options.TryGetOption(Aoe.TemplateOption.TargetsUpdateDelay, out updateDelay, 0f, mustHave: false);

        // A zero LifeTime means no timed end: the loop runs until the object is destroyed some
        // other way.
        float endTime = lifeTime == TimeSpan.Zero ? float.MaxValue : Time.fixedTime + (float)lifeTime.TotalSeconds;
        float nextUpdateTime = Time.fixedTime + updateDelay;
        while (Time.fixedTime < endTime) {
            // A zero or missing delay means only the scan in Init ever runs. Adding to
            // nextUpdateTime keeps a fixed cadence: with a delay of 0.5 starting at 10, scans come
            // at 10.5, 11, 11.5.
            if (updateDelay > 0f && Time.fixedTime >= nextUpdateTime) {
                nextUpdateTime += updateDelay;
                UpdateTargets(false);
            }
            yield return WaitFor.FixedUpdate;
        }
        Destroy(gameObject);
    }

    private void UpdateTargets(bool firstTime) {
        this.targetsInArea.Clear();
        // Dead units are left out, and a unit that left the ellipse drops out because the list is
        // rebuilt on every scan.
        this.targetsInArea.AddRange(GameController.Instance.UnitRegister.Units.Where(u => !u.IsDead && IsObjectInZone(u)));
        // Iterates a copy, so a rescan started from a TargetAppeared handler cannot break the
        // enumeration.
        foreach (var unit in this.targetsInArea.ToList()) {
            if (this.appearedTargets.Add(unit)) {
                TargetAppeared(this, unit, firstTime);
            }
        }
        TargetsUpdated(this, firstTime);
    }

    private void OnDestroy() {
        Destroying(this);
        Unsubscribe(this);
    }
}
