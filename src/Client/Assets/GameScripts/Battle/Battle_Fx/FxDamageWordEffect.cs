/*
 * Pools sprite renderers that show a random word sprite near this transform. Each word rises and
 * fades using FxDamageText's hide tween, and when the tween completes the renderer is deactivated
 * and pushed back onto a stack for reuse. Init must run before Spawn, because it stores the prefab
 * and copies the holder's sprites into a list.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class FxDamageWordEffect : MonoBehaviour
{
    private List<Sprite> spriteIds;
    private Stack<SpriteRenderer> sprites = new Stack<SpriteRenderer>();
    private GameObject prefab;

    public void Init(SpriteHolder holder, GameObject prefab)
    {
        this.prefab = prefab;
        // A prefab without a SpriteRenderer gets one added, so GetFreeSpriteRenderer can always
        // clone a renderer from it.
        if (prefab.GetComponent<SpriteRenderer>() == null)
        {
            Debug.LogWarning("Trying to init fx damage word effect, but prefab haven`t sprite renderer");
            prefab.AddComponent<SpriteRenderer>();
        }
        spriteIds = new List<Sprite>();
        for (int i = 0; i < holder.Count; i++)
        {
            spriteIds.Add(holder[i]);
        }
    }

    private SpriteRenderer GetFreeSpriteRenderer()
    {
        SpriteRenderer newRenderer;
        // A pooled renderer is reactivated. New ones are only created when the stack is empty, so
        // the pool grows to the peak number of words shown at the same time.
        if (sprites.Count > 0)
        {
            newRenderer = sprites.Pop();
            newRenderer.gameObject.SetActive(true);
        }
        else
        {
            newRenderer = Instantiate(prefab.GetComponent<SpriteRenderer>());
        }
        return newRenderer;
    }

    private void ReturnSprite(SpriteRenderer s)
    {
        s.gameObject.SetActive(false);
        sprites.Push(s);
    }

    public void Spawn()
    {
        SpriteRenderer newDamage = GetFreeSpriteRenderer();
        // With an empty sprite list this picks from Random.Range(0, 0), which returns 0, and then
        // indexes an empty list.
        newDamage.sprite = spriteIds[Random.Range(0, spriteIds.Count)];
        // Passing false keeps the local coordinates relative to this transform, not the old world
        // position.
        newDamage.transform.SetParent(transform, false);
        Vector3 randomPos = Vector3.zero;
        // Integer overloads exclude the maximum, so x is in -10..9 and y is in 0..19, for example
        // (-3, 12).
        randomPos.x += Random.Range(-10, 10);
        randomPos.y += Random.Range(0, 20);
        newDamage.transform.localPosition = randomPos;
        // A reused renderer ends its previous tween at alpha 0, so it is reset to opaque white
        // before the new fade.
        newDamage.color = Color.white;
        FxDamageText.GetHideTween(newDamage.transform, () => newDamage.color, c => newDamage.color = c).OnComplete(() => ReturnSprite(newDamage));
    }
}
