using UnityEngine;

// The asset of a menu kept in its own asset bundle: the menu's prefab and, in the derived classes, what the menu uses.
public class CommonBundleScriptableMenu : ScriptableObject
{
    [SerializeField] private CommonMenu menu;

    public CommonMenu Menu { get { return menu; } }
}
