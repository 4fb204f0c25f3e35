/*
 * A stamina menu built on LinksMenu. It gives the base four link panels and a caption key. In
 * Awake it wires up two of the panel buttons, places a fuel bar under the content's holder, and
 * subscribes to stamina-change and app-resume events. A stamina change refreshes the video panel,
 * and once stamina is full it also refreshes the caption. An app resume refreshes the Deadahead
 * panel only while the menu is showing. OnDestroy removes the stamina and resume subscriptions.
 */
using UnityEngine;

public class StaminaMenu : LinksMenu {
    /// <summary>
    /// Panel types handed to the base through PanelsToSpawn; Awake and the handlers later look up
    /// watchStaminaVideo and openDeadahead in SpawnedPanels by type.
    /// </summary>
    private static readonly LinksMenuPanel.LinksMenuPanelType[] Panels = {
        LinksMenuPanel.LinksMenuPanelType.facebookFuel,
        LinksMenuPanel.LinksMenuPanelType.MilitaryCasePack,
        LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo,
        LinksMenuPanel.LinksMenuPanelType.openDeadahead
    };
    
    private const string CaptionKey = "gui.menu.stamina.title";
    private const string CaptionKeyFullStamina = "gui.menu.stamina.titleFull";

    [SerializeField] private FuelBar fuelBarPrefab;
    [SerializeField] private Color textColor;
    [SerializeField] private Color outlineColor;
    
    /// <summary>
    /// Picks the full title only when Stamina is no longer below MaxStamina, so 3 of 5 gives
    /// CaptionKey and 5 of 5 gives CaptionKeyFullStamina.
    /// </summary>
    protected override string Caption => 
        StaminaManager.Instance.Stamina < StaminaManager.Instance.MaxStamina ? CaptionKey : CaptionKeyFullStamina;

    protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn => Panels;
    
    protected override void Awake() {
        base.Awake();
        LinksMenuPanel watchPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo];
        watchPanel.ButtonClicked += OnVideoPanelButtonClicked;
            
        LinksMenuPanel openDaPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead];
        openDaPanel.ButtonClicked += OnOpenDaClicked;
        
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        
        // The bar is set to the origin, centred on its pivot and given a height of 30 while
        // keeping its current width; SetParent with false then keeps these local values instead of
        // preserving the world position.
        FuelBar fuelBar = Instantiate(fuelBarPrefab);
        fuelBar.SetTimerTextStyle(textColor, outlineColor, false);
        fuelBar.transform.position = new Vector3(0, 0, 0);
        fuelBar.UITransform.pivot = new Vector2(0.5f, 0.5f);
        fuelBar.UITransform.sizeDelta = new Vector2(fuelBar.UITransform.rect.width, 30);
            
        // The holder is activated before the bar is parented under it; the bar is then moved to
        // the last sibling slot, so it draws above the holder's other children.
        LinksMenuContent.FuelBarHolder.gameObject.SetActive(true);
        
        fuelBar.transform.SetParent(LinksMenuContent.FuelBarHolder.transform, false);
        fuelBar.transform.SetAsLastSibling();
         
        LinksMenuContent.RectTransformChanger.RectParamsIndex = 0;

        Game.Instance.ApplicationResumed += OnApplicationResumed;
    }

    private void OnApplicationResumed() {
        if (IsShowing) {
            SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead].UpdatePanel();
        }
    }

    private void OnVideoPanelButtonClicked() {
        MenuManager.Instance.Present<QuestUnitMenu>(m => {
            m.InitVideo(BaseQuestButton.QuestType.StaminaVideo, false);
        }, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }
    
    private void OnOpenDaClicked() {
        DeeplinksManager.Instance.OpenDeadahead();
    }
    
    /// <summary>
    /// Removes the handlers added in Awake; the resume handler is removed only if Game.Instance
    /// still exists.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();

        if (Game.Instance != null) {
            Game.Instance.ApplicationResumed -= OnApplicationResumed;
        }

        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
    }

    /// <summary>
    /// Both arguments go unused. The caption text is rewritten only once stamina is full, while the
    /// video panel is refreshed on every change.
    /// </summary>
    private void OnStaminaChanged(int oldValue, int value) {
        if (StaminaManager.Instance.IsFull) {
            LinksMenuContent.Caption = LocalizationManager.Instance.Get(Caption);
        }
        
        SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo].UpdatePanel();
    }
}
