using System.Collections.Generic;
using UnityEngine;

// Marks that stay on the road (blood on the ground): kept under one holder, the oldest removed when there are too many.
public class StackedEffects
{
    private const int MaxCount = 60;

    private readonly Transform holder;
    private readonly Queue<GameObject> effects = new Queue<GameObject>();

    public StackedEffects(Transform holder)
    {
        this.holder = holder;
    }

    public void Push(GameObject effect)
    {
        effect.transform.SetParent(holder, true);
        effects.Enqueue(effect);
        while (effects.Count > MaxCount)
        {
            var oldest = effects.Dequeue();
            if (oldest != null)
            {
                Object.Destroy(oldest);
            }
        }
    }
}
