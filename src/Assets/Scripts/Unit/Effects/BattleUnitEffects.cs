/*
 * An asset that holds one FearAndRageAnimation reference, exposed read-only.
 */
using UnityEngine;

public class BattleUnitEffects: ScriptableObject
{
    [SerializeField] private FearAndRageAnimation fearAndRageAnimation;

    public FearAndRageAnimation FearAndRageAnimation => fearAndRageAnimation;
}
