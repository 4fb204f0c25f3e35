using UnityEngine;
using UnityEngine.UI;

// The plain UI prefabs that code instantiates: an image and an empty element.
public class CommonUIPrefabs : ScriptableObject
{
    private static CommonUIPrefabs instance;

    public static CommonUIPrefabs Instance
    {
        get { return instance ?? (instance = Resources.Load<CommonUIPrefabs>("CommonUIPrefabs")); }
    }

    [SerializeField] private Image image;
    [SerializeField] private UIEmpty empty;

    public Image Image { get { return image; } }
    public UIEmpty Empty { get { return empty; } }
}
