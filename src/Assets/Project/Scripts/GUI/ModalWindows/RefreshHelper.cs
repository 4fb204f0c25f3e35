/*
 * Lets a card register its UI pieces under enum keys, then show and fill them by key. ClearAll
 * puts every piece back as it was when pushed and hides it. Push records the starting alpha of a
 * CanvasGroup and the preferred size of a LayoutElement. Callers keep any running tween in the
 * element's Data so that ClearAll can stop it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Keeps a card's UI elements by key: shows and fills them, and puts them back as they were pushed.
public class RefreshHelper
{
    public class Data
    {
        public Component Target { get; set; }

        public Tween Tween { get; set; }

        public float OriginalAlpha { get; set; }

        public Vector2 OriginalPreferedSize { get; set; }
    }

    private readonly Dictionary<Enum, Data> elements = new Dictionary<Enum, Data>();

    public void Push(Enum key, Component target)
    {
        var data = new Data { Target = target };

        var group = target as CanvasGroup;
        if (group != null)
        {
            data.OriginalAlpha = group.alpha;
        }

        var layout = target as LayoutElement;
        if (layout != null)
        {
            data.OriginalPreferedSize = new Vector2(layout.preferredWidth, layout.preferredHeight);
        }

        // Pushing a key again replaces its data and the recorded originals.
        elements[key] = data;
    }

    public Data GetData(Enum key)
    {
        return elements[key];
    }

    public T GetElement<T>(Enum key) where T : Component
    {
        // Throws for a key that was never pushed, and the cast throws if the element isn't a T.
        return (T)elements[key].Target;
    }

    public T GetInstance<T>(Enum key) where T : Component
    {
        // The element must be a PrefabInstance, and it is shown before its instance is taken.
        Activate(key);
        return GetElement<PrefabInstance>(key).GetInstance<T>();
    }

    public void Activate(Enum key)
    {
        elements[key].Target.gameObject.SetActive(true);
    }

    public void Text(Enum key, string text)
    {
        Activate(key);
        GetElement<TextV2>(key).text = text;
    }

    public void CanvasGroupAlpha(Enum key, float alpha)
    {
        // Does not activate the element, unlike Text and GetInstance.
        GetElement<CanvasGroup>(key).alpha = alpha;
    }

    public void ClearAll()
    {
        foreach (var data in elements.Values)
        {
            var tween = data.Tween;
            TweenUtils.KillAndNull(ref tween);
            // KillAndNull clears only the local copy, so the stored tween is cleared here.
            data.Tween = null;

            var group = data.Target as CanvasGroup;
            if (group != null)
            {
                group.alpha = data.OriginalAlpha;
            }

            var layout = data.Target as LayoutElement;
            if (layout != null)
            {
                layout.preferredWidth = data.OriginalPreferedSize.x;
                layout.preferredHeight = data.OriginalPreferedSize.y;
            }

            data.Target.gameObject.SetActive(false);
        }
    }
}
