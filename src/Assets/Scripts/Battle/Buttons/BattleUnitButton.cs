/*
 * Skins a battle button from a sprite holder by its type and forwards clicks as Clicked only while
 * it is active. Init must run first, because it adds the click listener and sets the active flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleUnitButton : MonoBehaviour
{
    public enum Type
    {
        None,
        Grenade,
        Chopper
    }

    [SerializeField]
    private SpriteHolder holder;
    [SerializeField]
    private Button button;

    bool isButtonActive;

    //
    // Events
    //
    public event System.Action Clicked = () => { };

    public void Init(Type buttonType)
    {
        Sprite sprite = holder.GetSprite(buttonType.ToString());
        // The pressed sprite is looked up under the type name plus "Tap", so Grenade uses
        // "GrenadeTap".
        Sprite sprite2 = holder.GetSprite(buttonType.ToString() + "Tap");
        button.targetGraphic.gameObject.GetComponent<Image>().sprite = sprite;
        // SpriteState is a struct, so it is copied, changed and then assigned back.
        SpriteState spriteState = button.spriteState;
        spriteState.pressedSprite = sprite2;
        button.spriteState = spriteState;
        button.onClick.AddListener(OnButtonClicked);
        isButtonActive = true;
    }

    void OnButtonClicked()
    {
        if (isButtonActive)
        {
            Clicked();
        }
    }

    /// <summary>
    /// Toggle sets the flag and shows or hides the object.
    /// </summary>
    public void Toggle(bool active)
    {
        isButtonActive = active;
        gameObject.SetActive(active);
    }

}
