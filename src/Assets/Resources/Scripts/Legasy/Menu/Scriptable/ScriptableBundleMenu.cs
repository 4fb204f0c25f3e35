/*
 * Lazily loads a menu prefab from an asset bundle and keeps one instance of it until it is
 * unloaded. GetMenu creates the bundle loader from BundlePath on first use, then loads the
 * scriptable asset named BundleName and instantiates its Menu under the MenuManager parent for the
 * given priority. Later calls return the cached instance, so the priority only matters on the call
 * that creates it. UnloadMenu destroys the instance and either disposes the loader or only unloads
 * its bundles, so the next GetMenu reloads.
 */
using UnityEngine;

public class ScriptableBundleMenu<T>: ICommonMenuGetter where T : CommonBundleScriptableMenu
{
    AssetBundleLoader<string, T> loader;
    CommonMenu menuObject;
    T scriptable;

    public ScriptableBundleMenu(string name, string path, System.Type menuType)
    {
        BundleName = name;
        BundlePath = path;
        MenuType = menuType;

    }
    #region ICommonMenuGetter implementation

    public string BundleName { get; private set; }

    public string BundlePath { get; private set; }

    public System.Type MenuType { get; private set; }

    /// <summary>
    /// If the loader already exists but the menu was unloaded, the same loader is reused to load
    /// the bundle again.
    /// </summary>
    public CommonMenu GetMenu(MenuManager.MenuPriority priority)
    {
        if (loader == null)
        {
            loader = new AssetBundleLoader<string, T>(BundlePath);
        }
        if (menuObject == null)
        {
            scriptable = loader.LoadBundle(BundleName);
            menuObject = Object.Instantiate(scriptable.Menu);
            menuObject.transform.SetParent(MenuManager.Instance.GetMenusParent(priority), false);
        }
        return menuObject;
    }

    public void UnloadMenu(bool disposeLoader)
    {
        // Set when either the instance or the loader was released; only then is the engine asked
        // to drop unused assets, one frame later.
        bool owerallFree = false;
        if (menuObject != null)
        {
            owerallFree = true;
            Object.Destroy(menuObject.gameObject);
            menuObject = null;
            scriptable = null;
        }
        if (loader != null)
        {
            owerallFree = true;
            // Disposing drops the loader, so the next GetMenu builds a new one. UnloadAll keeps
            // the loader object for reuse.
            if (disposeLoader)
            {
                loader.Dispose();
                loader = null;
            }
            else
            {
                loader.UnloadAll();
            }
        }
        if (owerallFree)
        {
            Game.Instance.UnloadUnusedAssetsInNextFrame();
        }

    }

    public System.Type GetMenuType()
    {
        return MenuType;
    }
    #endregion

}
