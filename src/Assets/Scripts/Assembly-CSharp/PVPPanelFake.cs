/*
 * Standings row that shows place, name and score, with a highlighted layout for the local player.
 * Init always resets the row first, so a reused row drops any earlier highlight. MarkAsMe must
 * therefore be called after Init, because Init's reset would undo it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPPanelFake : MonoBehaviour
{
    [SerializeField]
    private TextV2 position;
    [SerializeField]
    private TextV2 userName;
    [SerializeField]
    private TextV2 score;
    [SerializeField]
    private LayoutElement layoutElement;
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private Image downerLine;
    [SerializeField]
    private MaterialGroupReplacer replacer;

    public void Init(int position, string userName, int score)
    {
        CustomReset();
        this.position.text = position.ToString();
        this.userName.text = userName;
        this.score.text = score.ToString();
        gameObject.SetActive(true);
    }

    public void MarkAsMe()
    {
        // The highlighted row is taller and wider than the 248 size that the reset sets.
        layoutElement.minHeight = 254f;
        rectTransform.sizeDelta = new Vector2(254f, 24f);
        downerLine.color = new Color32(78, 123, 21, 255);
        userName.color = new Color32(255, 159, 0, 255);
        replacer.enabled = true;
    }

    public void CustomReset()
    {
        replacer.enabled = false;
        position.text = string.Empty;
        userName.text = string.Empty;
        score.text = string.Empty;
        layoutElement.minHeight = 248f;
        rectTransform.sizeDelta = new Vector2(248f, 24f);
        downerLine.color = new Color32(93, 107, 102, 255);
        userName.color = new Color32(255, 255, 255, 255);
        // The reset hides the row, and Init shows it again afterwards.
        gameObject.SetActive(false);
    }
}
