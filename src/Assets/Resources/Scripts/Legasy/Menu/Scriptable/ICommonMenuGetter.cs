using System;

// Where MenuManager gets a menu of one type from: a prefab instantiated once, or a menu kept in an asset bundle.
public interface ICommonMenuGetter
{
    CommonMenu GetMenu(MenuManager.MenuPriority priority);
    void UnloadMenu(bool disposeLoader);
    Type GetMenuType();
}
