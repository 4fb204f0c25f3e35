/*
 * Holds the battle HUD panels and exposes them to other code. On Awake it shifts the top-left and
 * bottom panels inward by the safe-area insets and hides the bottom panels in PvP mode. The driver
 * menu is created from its prefab instance on first access and then cached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CanvasHudBattle : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup topLeftPanels;

    [SerializeField]
    private CanvasGroup bottomPanels;

    [SerializeField]
    private UnitsPanel unitsPanel;

    [SerializeField]
    private Stripes stripes;

    [SerializeField]
    private Arrow tutorialArrowHireUnit;

    [SerializeField]
    private CanvasGroup buffPanelHolder;

    [SerializeField]
    private PrefabInstance driverMenuInstance;

    private DriverMenu driverMenu;

    public CanvasGroup TopLeftPanels { get { return topLeftPanels; } }
    public CanvasGroup BottomPanels { get { return bottomPanels; } }
    public UnitsPanel UnitsPanel { get { return unitsPanel; } }
    public Stripes Stripes { get { return stripes; } }
    public Arrow TutorialArrowHireUnit { get { return tutorialArrowHireUnit; } }
    public CanvasGroup BuffPanelHolder { get { return buffPanelHolder; } }
    /// <summary>
    /// The first read creates the menu from the prefab instance. Later reads return the cached one.
    /// </summary>
    public DriverMenu DriverMenu { get { return driverMenu ?? (driverMenu = driverMenuInstance.GetInstance<DriverMenu>()); } }

    private void Awake()
    {
        var xOffset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
        // Adding the left inset moves the panel right, so an inset of 44 takes x from 20 to 64.
        topLeftPanels.transform.SetLocalX(topLeftPanels.transform.localPosition.x + xOffset);

        var yOffset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Bottom);
        // The bottom inset raises the bottom panels by the same amount.
        bottomPanels.transform.SetLocalY(bottomPanels.transform.localPosition.y + yOffset);

        // The bottom panels stay visible in every mode except PvP.
        bottomPanels.gameObject.SetActive(GameController.Settings.Mode != GameController.Mode.PvP);
    }
}
