/*
 * AoE effect that spawns a visual prefab under each subscribed AoeObject and hands setup on to the
 * components inside it. The options are set once, and a second AoeEffectInit call throws.
 */
using System;
using UnityEngine;

public class AoeEffectPrefab : IAoeEffectInitializer, IAoeEffectSubscriber {
    public AoeEffectPrefab(GameObject prefab) {
        this.Prefab = prefab;
    }

    private GameObject Prefab { get; set; }

    protected AoeOptions<Aoe.EffectOption> Options { get; private set; }

    public void AoeEffectInit(AoeOptions<Aoe.EffectOption> options) {
        if (this.Options != null) {
            throw new Exception("Initing aoeEffectPrefabSubscriber but Options already != null");
        }
        this.Options = options;
    }

    /// <summary>
    /// Parents the new instance with worldPositionStays false, so it keeps its local transform
    /// relative to the AoE object. Each subscriber in the hierarchy that is also an initializer
    /// gets this effect's options before it subscribes, so AoeEffectInit must be called on this
    /// effect first.
    /// </summary>
    public void AoeSubscribe(AoeObject obj) {
        GameObject aoeVisual = UnityEngine.Object.Instantiate(this.Prefab);
        aoeVisual.transform.SetParent(obj.transform, false);
        foreach (var subscriber in aoeVisual.GetComponentsInChildren<IAoeEffectSubscriber>()) {
            var initializer = subscriber as IAoeEffectInitializer;
            if (initializer != null) {
                initializer.AoeEffectInit(this.Options);
            }
            subscriber.AoeSubscribe(obj);
        }
    }
}
