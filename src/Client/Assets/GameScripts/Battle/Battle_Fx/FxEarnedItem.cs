/*
 * Floating pickup icon for an earned item. ItemName and ItemCount must be set before Start. Start
 * resolves the icon by trying four sprite holders in turn, moves the object up 36 units over
 * crackLifeTime, then fades the canvas group over hidingLifeTime and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FxEarnedItem : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private SpriteHolder itemsHolder;
    [SerializeField]
    private SpriteHolder carPartsHolder;
    [SerializeField]
    private SpriteHolder paintHolder;
    [SerializeField]
    private SpriteHolder awardHolder;
    [SerializeField]
    private TextV2 amountText;

    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Milliseconds, converted to seconds when the tweens are built: 5000 gives a 5s rise.
    /// </summary>
    [SerializeField]
    private int crackLifeTime = 5000;

    /// <summary>
    /// Milliseconds: 2000 gives a 2s fade before destruction.
    /// </summary>
    [SerializeField]
    private int hidingLifeTime = 2000;

    public string ItemName { get; set; }
    public int ItemCount { get; set; }

    public int CrackLifeTime
    {
        get { return crackLifeTime; }
        set { crackLifeTime = value; }
    }

    public int HidingLifeTime
    {
        get { return hidingLifeTime; }
        set { hidingLifeTime = value; }
    }

    void Start()
    {
        SetIcon();
        transform.DOLocalMoveY(transform.localPosition.y + 36f, crackLifeTime / 1000.0f).OnComplete(OnCompleteMove);
    }

    /// <summary>
    /// Checks the item, car-part and paint holders by the plain name, then the award holder by
    /// "award_" plus the name. The first match wins. Only the award case shows the amount, for
    /// example ItemCount 3 gives "+ 3". If nothing matches, an error is logged and the motion still
    /// runs with the icon's existing sprite.
    /// </summary>
    private void SetIcon()
    {
        icon.SetNativeSize();

        Sprite tempSprite;
        if (itemsHolder.TryGetSprite(ItemName, out tempSprite))
        {
            icon.sprite = tempSprite;
            return;
        }

        if (carPartsHolder.TryGetSprite(ItemName, out tempSprite))
        {
            icon.sprite = tempSprite;
            return;
        }

        if (paintHolder.TryGetSprite(ItemName, out tempSprite))
        {
            icon.sprite = tempSprite;
            return;
        }

        if (awardHolder.TryGetSprite(string.Format("award_{0}", ItemName), out tempSprite))
        {
            amountText.gameObject.SetActive(true);
            amountText.text = string.Format("+ {0}", ItemCount.ToString());
            icon.sprite = tempSprite;
            return;
        }

        Debug.LogError("Sprite not found for earned item: " + ItemName, this);
    }

    private void OnCompleteMove()
    {
        canvasGroup.DOFade(0f, hidingLifeTime / 1000.0f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
