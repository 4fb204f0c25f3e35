/*
 * Gets each menu type through one getter, made on first use, that loads it from a bundle or from
 * Resources. Present pushes the menu onto its priority's stack, hiding the menus below as the
 * options say, and can record the hidden ones to show again when it closes. OnMenuClosed, hooked
 * on every menu once, pops it, restores that list and focuses the new top, and OnMenuHideFinished
 * unloads bundle menus nothing refers to. SaveMenusState and RestoreMenusState carry the normal
 * stack across scenes through a static list, and the Bar methods move or toggle the currency bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Blockers;
using UnityEngine;

// The menus of a scene: makes each menu once from its prefab, keeps the presented menus in a stack per priority,
// hides and restores them as the present options say, and keeps the currency bars above or under them.
public class MenuManager : MonoBehaviour
{
    private const string MenusPath = "Menus/";
    private const string MenuBundlesPath = "bundles/menus";

    /// <summary>
    /// None keeps the stack. HideTopMenu hides the top menu. HideAllMenus hides them all and
    /// forgets their restore lists. The last option hides the others but records them, so they are
    /// shown again when the presented menu closes.
    /// </summary>
    public enum PresentMenuOptions
    {
        None,
        HideTopMenu,
        HideAllMenus,
        HideAllMenusAndRestoreOnPresentedMenuClosed
    }

    /// <summary>
    /// Each priority has its own stack and its own parent transform; Escape goes to the High
    /// stack's top menu first.
    /// </summary>
    public enum MenuPriority
    {
        Normal,
        High
    }

    /// <summary>
    /// Flags can be combined. Example: CoinsBar | PremBar is 3, and GetBars yields both bars.
    /// </summary>
    [Flags]
    public enum Bar
    {
        None = 0,
        CoinsBar = 1,
        PremBar = 2,
        FuelBar = 4,
        StarBar = 8,
        TicketBar = 16,
        All = CoinsBar | PremBar | FuelBar | StarBar | TicketBar
    }

    private class SavedMenu
    {
        public Type MenuType;
        public Action<CommonMenu> Initializer;
        public Action<CommonMenu> ActionAfterPresent;
    }

    /// <summary>
    /// Only these types go on the High stack; every other type is Normal.
    /// </summary>
    private static readonly Type[] HighPriorityMenus = { typeof(InAppUIBlocker), typeof(QuitConfirmMenu), typeof(RankGainedMenu) };

    // Menus made from a bundle with their scriptable (the others are prefabs in Resources/Menus).
    private static readonly Dictionary<Type, Func<ICommonMenuGetter>> BundleMenus = new Dictionary<Type, Func<ICommonMenuGetter>>
    {
        { typeof(RouletteMenu), () => new ScriptableBundleMenu<RouletteScriptable>("roulette", MenuBundlesPath, typeof(RouletteMenu)) },
        { typeof(TimeBoxesMenu), () => new ScriptableBundleMenu<TimeBoxesScriptable>("timeboxes", MenuBundlesPath, typeof(TimeBoxesMenu)) },
        { typeof(BusUpgradeMenu), () => new ScriptableBundleMenu<BusUpgradeScriptable>("busupgrade", MenuBundlesPath, typeof(BusUpgradeMenu)) },
        { typeof(PVPAvailableMenu), () => new ScriptableBundleMenu<PVPAvailableScriptable>("pvpavailable", MenuBundlesPath, typeof(PVPAvailableMenu)) }
    };

    // The menus presented before the scene was left, presented again when the map comes back.
    private static List<SavedMenu> savedMenus = new List<SavedMenu>();

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points to this manager.
    /// </summary>
    public static MenuManager Instance { get; private set; }

    [SerializeField] private Transform menusParent;
    [SerializeField] private Transform menusParentHigh;
    [SerializeField] private Transform barsFront;
    [SerializeField] private Transform barsBack;
    [SerializeField] private CurrencyBar coinsBar;
    [SerializeField] private CurrencyBar premBar;
    [SerializeField] private CurrencyBar ticketBar;
    [SerializeField] private FuelBar fuelBar;
    [SerializeField] private StarBar starBar;
    [SerializeField] private WaterBar waterBar;
    [SerializeField] private RageBar rageBar;
    [SerializeField] private EventZombiesCounter zombiesCounter;
    [SerializeField] private BottomButtonsPanel bottomButtonsPanel;
    [SerializeField] private SetChangeButton setChangeButton;
    [SerializeField] private FlyingMoney flyingMoney;
    // The map's bars open the shop and the stamina menu when tapped; the battle's don't.
    [SerializeField] private bool clickableBars;

    /// <summary>
    /// One getter per menu type, created on the first GetMenu call for that type.
    /// </summary>
    private readonly Dictionary<Type, ICommonMenuGetter> getters = new Dictionary<Type, ICommonMenuGetter>();
    /// <summary>
    /// Menus whose MenuClosed and HideFinished handlers are already hooked, so a menu is hooked
    /// only once.
    /// </summary>
    private readonly HashSet<CommonMenu> knownMenus = new HashSet<CommonMenu>();
    /// <summary>
    /// In each list the last element is the top menu.
    /// </summary>
    private readonly Dictionary<MenuPriority, List<CommonMenu>> stacks = new Dictionary<MenuPriority, List<CommonMenu>>
    {
        { MenuPriority.Normal, new List<CommonMenu>() },
        { MenuPriority.High, new List<CommonMenu>() }
    };
    // The menus hidden by a presented menu, shown again when it closes.
    private readonly Dictionary<CommonMenu, List<CommonMenu>> menusToRestore = new Dictionary<CommonMenu, List<CommonMenu>>();

    public CurrencyBar CoinsBar { get { return coinsBar; } }
    public CurrencyBar PremBar { get { return premBar; } }
    public FuelBar FuelBar { get { return fuelBar; } }
    public WaterBar WaterBar { get { return waterBar; } }
    public RageBar RageBar { get { return rageBar; } }
    public EventZombiesCounter ZombiesCounter { get { return zombiesCounter; } }
    public BottomButtonsPanel BottomButtonsPanel { get { return bottomButtonsPanel; } }
    public SetChangeButton SetChangeButton { get { return setChangeButton; } }
    public FlyingMoney FlyingMoney { get { return flyingMoney; } }

    public CommonMenu CurrentMenu
    {
        get { return GetCurrentMenu(MenuPriority.Normal); }
    }

    private void Awake()
    {
        Instance = this;

        coinsBar.Init(InGameCurrencies.Coins, clickableBars);
        premBar.Init(InGameCurrencies.Prem, clickableBars);
        // The ticket bar is never clickable, whatever clickableBars says.
        ticketBar.Init(InGameCurrencies.Tickets, false);
        fuelBar.Init(clickableBars);
    }

    private void OnDestroy()
    {
        foreach (var getter in getters.Values)
            getter.UnloadMenu(true);

        if (Instance == this)
            Instance = null;
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;

        // Menus opened with Show are in no stack, so the back key never reaches them.
        var menu = GetCurrentMenu(MenuPriority.High) ?? CurrentMenu;
        if (menu != null)
            menu.OnBackKeyPressed();
    }

    public static MenuPriority GetCommonMenuPriority(Type menuType)
    {
        return HighPriorityMenus.Contains(menuType) ? MenuPriority.High : MenuPriority.Normal;
    }

    public Transform GetMenusParent(MenuPriority priority)
    {
        return priority == MenuPriority.High ? menusParentHigh : menusParent;
    }

    public CommonMenu GetCurrentMenu(MenuPriority priority)
    {
        return stacks[priority].LastOrDefault();
    }

    public T GetMenu<T>() where T : CommonMenu
    {
        return (T)GetMenu(typeof(T));
    }

    private CommonMenu GetMenu(Type menuType)
    {
        ICommonMenuGetter getter;
        if (!getters.TryGetValue(menuType, out getter))
        {
            Func<ICommonMenuGetter> bundleMenu;
            // Menus outside BundleMenus load from Resources by type name. Example: ZombiepediaMenu
            // loads from "Menus/ZombiepediaMenu".
            getter = BundleMenus.TryGetValue(menuType, out bundleMenu)
                ? bundleMenu()
                : new SimpleMenuStorage((CommonMenu)Resources.Load(MenusPath + menuType.Name, menuType));
            getters.Add(menuType, getter);
        }

        var menu = getter.GetMenu(GetCommonMenuPriority(menuType));
        // The getter can return a new instance after a bundle unload, so knownMenus, not the
        // getter, decides whether handlers are hooked.
        if (knownMenus.Add(menu))
        {
            // A new menu starts inactive; ShowMenu activates it.
            menu.gameObject.SetActive(false);
            menu.MenuClosed += OnMenuClosed;
            menu.HideFinished += OnMenuHideFinished;
        }
        return menu;
    }

    public T Present<T>(Action<T> init = null, PresentMenuOptions options = PresentMenuOptions.None) where T : CommonMenu
    {
        var menu = GetMenu<T>();
        var stack = stacks[GetCommonMenuPriority(typeof(T))];
        List<CommonMenu> hiddenMenus = null;
        // The menu is being shown now, so no other menu's close may show it again.
        foreach (var restoring in menusToRestore.Values.Where(l => l != null))
            restoring.Remove(menu);

        switch (options)
        {
            case PresentMenuOptions.HideTopMenu:
                if (stack.Count > 0)
                    HideAndRemove(stack.Last());
                break;
            case PresentMenuOptions.HideAllMenus:
                // HideAndRemove removes the top from the stack, so this loop ends once the stack
                // is empty.
                while (stack.Count > 0)
                    HideAndRemove(stack.Last());
                break;
            case PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed:
                // HideMenu takes each one out of the stack, and they come back only through this
                // menu's restore list.
                hiddenMenus = stack.Where(m => m != menu).ToList();
                foreach (var m in hiddenMenus)
                    HideMenu(m);
                break;
        }

        // Removing first means a menu already in the stack moves to the top instead of appearing
        // twice.
        stack.Remove(menu);
        stack.Add(menu);
        // For the other options this stores null, which drops any old restore list for this menu.
        menusToRestore[menu] = hiddenMenus;
        ShowMenu(menu, init);
        return menu;
    }

    // Shows a menu over the others without putting it in the stack; the caller hides it with Hide<T>.
    public void Show<T>(Action<T> init) where T : CommonMenu
    {
        // Not in a stack, so OnMenuClosed ignores it, and only Hide<T> takes it down.
        ShowMenu(GetMenu<T>(), init);
    }

    public void Hide<T>() where T : CommonMenu
    {
        var menu = GetMenu<T>();
        if (menu.IsShowing)
            HideAndRemove(menu);
    }

    private void ShowMenu<T>(T menu, Action<T> init) where T : CommonMenu
    {
        // The menu is activated before init runs, and SetAsLastSibling draws it over its siblings.
        menu.gameObject.SetActive(true);
        menu.transform.SetAsLastSibling();
        if (init != null)
            init(menu);
        menu.Show();
    }

    // Hides the menu and takes it out of its stack; it keeps the menus it restores when closed.
    private void HideMenu(CommonMenu menu)
    {
        // The menu leaves the stack even when it is already hidden.
        stacks[GetCommonMenuPriority(menu.GetType())].Remove(menu);
        if (menu.IsShowing)
            menu.Hide();
    }

    private void HideAndRemove(CommonMenu menu)
    {
        HideMenu(menu);
        menusToRestore.Remove(menu);
    }

    private void OnMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        var stack = stacks[GetCommonMenuPriority(menu.GetType())];
        // Closes of menus outside the stack, such as ones opened with Show or already closed, are
        // ignored, so a repeated RaiseMenuClosed does nothing.
        if (!stack.Contains(menu))
            return;

        List<CommonMenu> hiddenMenus;
        // Read before HideAndRemove deletes the entry.
        menusToRestore.TryGetValue(menu, out hiddenMenus);
        HideAndRemove(menu);

        if (hiddenMenus != null && options != CommonMenu.CloseOptions.BlockRestoringMenus)
        {
            // Skips destroyed menus (Unity's == treats them as null) and any that are already back
            // in the stack.
            foreach (var hidden in hiddenMenus.Where(m => m != null && !stack.Contains(m)))
            {
                stack.Add(hidden);
                hidden.gameObject.SetActive(true);
                hidden.transform.SetAsLastSibling();
                hidden.Show();
            }
        }

        var top = stack.LastOrDefault();
        if (top != null)
            top.Focus();
    }

    // A bundle menu hidden and no longer presented gives its bundle back.
    private void OnMenuHideFinished(CommonMenu menu)
    {
        var type = menu.GetType();
        // Kept while shown or while some restore list could show it again; a non-bundle menu is
        // always kept.
        if (!BundleMenus.ContainsKey(type) || menu.IsShowing || menusToRestore.Values.Any(l => l != null && l.Contains(menu)))
            return;

        // Forgotten so that the next GetMenu hooks the new instance's events.
        knownMenus.Remove(menu);
        getters[type].UnloadMenu(false);
    }

    // Keeps the menus that say how (SaveState) to present them again when the map loads next (after a battle).
    public void SaveMenusState()
    {
        var menus = new List<SavedMenu>();
        // Example: stack [A, B] where B's restore list is [C] is walked as B, C, A; inserting each
        // at 0 gives [A, C, B], so B is shown last and ends on top. A menu that sets
        // stopSavingState is the last one looked at.
        foreach (var menu in GetMenusFromTop(stacks[MenuPriority.Normal]))
        {
            if (!menu.CanSaveState())
                continue;

            Action<CommonMenu> initializer;
            Action<CommonMenu> actionAfterPresent;
            bool stopSavingState;
            menu.SaveState(out initializer, out actionAfterPresent, out stopSavingState);
            if (initializer != null)
                menus.Insert(0, new SavedMenu { MenuType = menu.GetType(), Initializer = initializer, ActionAfterPresent = actionAfterPresent });
            if (stopSavingState)
                break;
        }
        // Replaces any earlier save.
        savedMenus = menus;
    }

    public void RestoreMenusState()
    {
        var menus = savedMenus;
        // Emptied before the loop, so the saved menus are restored only once.
        savedMenus = new List<SavedMenu>();
        foreach (var saved in menus)
        {
            var menu = GetMenu(saved.MenuType);
            // Pushed straight onto the Normal stack with no present options and no restore lists.
            stacks[MenuPriority.Normal].Add(menu);
            ShowMenu(menu, saved.Initializer);
            if (saved.ActionAfterPresent != null)
                saved.ActionAfterPresent(menu);
        }
    }

    // The presented menus from the top down, each followed by the menus it hid to restore them when closed.
    private IEnumerable<CommonMenu> GetMenusFromTop(List<CommonMenu> menus)
    {
        for (int i = menus.Count - 1; i >= 0; i--)
        {
            yield return menus[i];

            List<CommonMenu> hiddenMenus;
            if (menusToRestore.TryGetValue(menus[i], out hiddenMenus) && hiddenMenus != null)
            {
                // Recursion follows restore lists inside restore lists.
                foreach (var hidden in GetMenusFromTop(hiddenMenus))
                    yield return hidden;
            }
        }
    }

    private IEnumerable<Component> GetBars(Bar bars)
    {
        if ((bars & Bar.CoinsBar) != 0) yield return coinsBar;
        if ((bars & Bar.PremBar) != 0) yield return premBar;
        if ((bars & Bar.FuelBar) != 0) yield return fuelBar;
        if ((bars & Bar.StarBar) != 0) yield return starBar;
        if ((bars & Bar.TicketBar) != 0) yield return ticketBar;
    }

    public void MoveBarToFront(Bar bars)
    {
        foreach (var bar in GetBars(bars))
            bar.transform.SetParent(barsFront, true);
    }

    public void MoveBarToBack(Bar bars)
    {
        foreach (var bar in GetBars(bars))
            bar.transform.SetParent(barsBack, true);
    }

    public void MoveAllBarsToFront()
    {
        MoveBarToFront(Bar.All);
    }

    public void MoveAllBarsToBack()
    {
        MoveBarToBack(Bar.All);
    }

    public void ShowBar(Bar bars)
    {
        // Only bars with a Bar flag are affected; the water bar and rage bar are never touched
        // here.
        foreach (var bar in GetBars(bars))
            bar.gameObject.SetActive(true);
    }

    public void DisableBar(Bar bars)
    {
        foreach (var bar in GetBars(bars))
            bar.gameObject.SetActive(false);
    }
}
