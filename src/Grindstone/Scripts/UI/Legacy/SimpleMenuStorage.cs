/*
 * Instantiates the given menu prefab once at construction and parents it under the layer
 * MenuManager picks for that menu type's priority. GetMenu then returns that same instance
 * whatever priority is asked for, and UnloadMenu does nothing.
 */
using System;
using UnityEngine;

public class SimpleMenuStorage : ICommonMenuGetter
{
        private Type menuType;
        private CommonMenu menuObject;
        public SimpleMenuStorage( CommonMenu prefab )
        {
                menuType = prefab.GetType();
                menuObject = UnityEngine.Object.Instantiate(prefab);
                Transform parent = MenuManager.Instance.GetMenusParent(MenuManager.GetCommonMenuPriority(menuObject.GetType()));
                menuObject.transform.SetParent( parent, false );
        }

        public void  UnloadMenu(bool disposeLoader)
        {
        }

        public CommonMenu  GetMenu(MenuManager.MenuPriority priority)
        {
                return menuObject;
        }

        public Type  GetMenuType()
        {
                return menuType;
        }
    
}
