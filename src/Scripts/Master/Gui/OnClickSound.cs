using UnityEngine;
using UnityEngine.UI;

// Plays the click sound when the button on this object is clicked.
public class OnClickSound : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.ButtonClick());
    }
}
