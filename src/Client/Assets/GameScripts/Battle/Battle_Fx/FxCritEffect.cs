/*
 * Damage-word effect that fills its pool from crit-word sprites in Awake. It also exposes a
 * serialized offset that callers can read for placement.
 */
using UnityEngine;

public class FxCritEffect : FxDamageWordEffect
{
    [SerializeField]
    private SpriteHolder critWords;
    [SerializeField]
    private SpriteRenderer damagePrefab;
    [SerializeField]
    private Vector3 offset;

    public Vector3 Offset
    {
        get
        {
            return offset;
        }
    }

    public void Awake()
    {
        Init(critWords, damagePrefab.gameObject);
    }
}
