/*
 * Floating "+N" text with an icon for a resource gained in battle. ResourceType and ResourceCount
 * must be set before Start. Start picks the icon and text colour by type, rises 35 units over
 * crackLifeTime milliseconds, then fades the canvas group over hidingLifeTime milliseconds and
 * destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FxEarnedResourceText : MonoBehaviour {

    [SerializeField]
    private TextV2 text;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private SpriteHolder spriteHolder;
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private int crackLifeTime = 5000;

    [SerializeField]
    private int hidingLifeTime = 2000;


    public BattleLoot.InBattleItemType ResourceType { get; set; }
    public int ResourceCount { get; set; }

    void Start () 
    {
        // A type with no case here keeps the icon's and text's existing sprite and colour.
        switch (ResourceType)
        {
            case BattleLoot.InBattleItemType.Coins:
                icon.sprite = spriteHolder.GetSprite("award_coins");
                // Pale yellow for coins; Water and Rage reuse the battle button colours for those
                // resources.
                text.color = new Color(1.0f, 1.0f, 0.4f, 1.0f);
            break;

            case BattleLoot.InBattleItemType.Fuel:
                icon.sprite = spriteHolder.GetSprite("award_fuel");
                text.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            break;

            case BattleLoot.InBattleItemType.Water:
                icon.sprite = spriteHolder.GetSprite("award_water");
                text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
            break;

            case BattleLoot.InBattleItemType.Rage:
                icon.sprite = spriteHolder.GetSprite("award_rage");
                text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
            break;

            case BattleLoot.InBattleItemType.XmasBox:
                icon.sprite = spriteHolder.GetSprite("award_xmas");
                text.color = new Color32(255, 255, 255, 255);
            break;
        }

        // For example, ResourceCount 50 gives "+ 50".
        text.text = "+ " + ResourceCount;
        transform.DOLocalMoveY(transform.localPosition.y + 35.0f, crackLifeTime / 1000.0f).OnComplete(OnCompleteMove);
    }

    private void OnCompleteMove()
    {
        canvasGroup.DOFade(0f, hidingLifeTime / 1000.0f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
