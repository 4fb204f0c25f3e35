/*
 * Holds a fixed list of effect subscribers and the template options. CreateTemplate must be called
 * once before SubscribeObject or IsHaveEffect, because both read the stored list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AoeTemplate {
    public AoeTemplate() {
    }

    private bool Created { get; set; }
    private List<IAoeEffectSubscriber> Effects { get; set; }
    public AoeOptions<Aoe.TemplateOption> Options { get; private set; }

    public void CreateTemplate(List<IAoeEffectSubscriber> effects, AoeOptions<Aoe.TemplateOption> options) {
        if (this.Created) {
            throw new System.Exception("AoeTemplate already created");
        }
        this.Created = true;

        bool trackUnits;
        // TrackingUnits must be present and be a bool, or this throws. When it is true,
        // TargetsUpdateDelay is forced to 1, and because options are write-once this throws if the
        // caller already set it.
        options.TryGetOption(Aoe.TemplateOption.TrackingUnits, out trackUnits, true, mustHave: true);
        if (trackUnits) {
            options[Aoe.TemplateOption.TargetsUpdateDelay] = 1f;
        }

        this.Effects = effects;
        this.Options = options;
    }

    public void SubscribeObject(AoeObject obj) {
        foreach (var effect in Effects) {
            effect.AoeSubscribe(obj);
        }
    }

    public bool IsHaveEffect<T>() where T : IAoeEffectSubscriber {
        return this.Effects.Any(e => e is T);
    }
}
