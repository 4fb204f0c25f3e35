using UnityEngine;

// The red circle with a number on the corner of a button.
public class RedNotification : MonoBehaviour
{
    [SerializeField] private TextV2 text;

    public string Text
    {
        get { return text.text; }
        set { text.text = value; }
    }

    public void Attach(GameObject target, float x, float y)
    {
        transform.SetParent(target.transform, false);
        ((RectTransform)transform).anchoredPosition = new Vector2(x, y);
    }
}
