/*
 * Shows a reward icon, looking up its sprite by the reward enum's name and picking a layout preset
 * for its kind.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardIcon : MonoBehaviour
{   
    /// <summary>
    /// Values are cast to the layout index: Items is 0, Case is 1 and Fuel is 2.
    /// </summary>
    private enum Type
    {
        Items,
        Case,
        Fuel
    }

    [SerializeField]
    private Image image;
    [SerializeField]
    private RectTransformChanger transformChanger;
    [SerializeField]
    private SpriteHolder spriteHolder;

    public void Set(Cell.VisualCellReward rewardType)
    {
        image.sprite = spriteHolder.GetSprite(rewardType.ToString());

        // Any other reward leaves the previous layout index unchanged.
        switch (rewardType)
        {
            case Cell.VisualCellReward.OneItem:
            case Cell.VisualCellReward.TwoItems:
            case Cell.VisualCellReward.ThreeItems:
                transformChanger.RectParamsIndex = (int) Type.Items;
                break;
            case Cell.VisualCellReward.Case:
                transformChanger.RectParamsIndex = (int) Type.Case;
                break;
            case Cell.VisualCellReward.Fuel:
                transformChanger.RectParamsIndex = (int) Type.Fuel;
                break;
        }
    }
}
