using UnityEngine;

// "Collect ... to unlock" with the progress in big digits under it.
public class CollectBigTextToUnlock : MonoBehaviour
{
    [SerializeField] private TextV2 textCaption;
    [SerializeField] private TextV2 textBig;

    public void Init(string captionKey, string bigText)
    {
        textCaption.text = LocalizationManager.Instance.Get(captionKey);
        textBig.text = bigText;
    }
}
