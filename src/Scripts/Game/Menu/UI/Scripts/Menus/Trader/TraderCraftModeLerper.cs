/*
 * Keeps a serialized 0–1 value whose setter pushes it into the sibling TraderContent's layout
 * method, finding and caching that component on first use.
 */
using UnityEngine;

public class TraderCraftModeLerper : MonoBehaviour
{
    [SerializeField, Range(0, 1)] private float craftModeLerpValue;

    private TraderContent traderContent;

    public float LerpValue
    {
        get => craftModeLerpValue;
        set
        {
            craftModeLerpValue = value;
            SetValue(value);
        }
    }

    private void SetValue(float value)
    {
        (traderContent ?? (traderContent = GetComponent<TraderContent>())).SetCraftModeLerpValue(value);
    }
}
