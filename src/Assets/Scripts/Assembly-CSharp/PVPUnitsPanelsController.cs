/*
 * Paged carousel of unit panels that hold hire buttons. FillPanels spreads the buttons over pooled
 * panels and opens a new panel whenever the current one refuses a button; EmptyPanels returns all
 * panels to the pool. Three container transforms act as left, middle and right slots. An arrow
 * click rotates the slot references, shifts the content by one slot and tweens it back to the
 * centre, while OnPageChanged puts only the current page and its neighbours into the slots.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PVPUnitsPanelsController : MonoBehaviour
{
    private const float SwitchTime = 0.3f;
    private const int PanelsOffsetY = 400;

    [SerializeField]
    private Button rightButton;
    [SerializeField]
    private Button leftButton;

    [SerializeField]
    private Transform content;

    [SerializeField]
    private Transform leftContent;
    [SerializeField]
    private Transform middleContent;
    [SerializeField]
    private Transform rightContent;

    [SerializeField]
    private Transform panelsParking;
    [SerializeField]
    private PVPUnitsPanelsPool pvpUnitsPanelsPool;

    private int currentPage;

    private List<PVPUnitsPanel> activePanels = new List<PVPUnitsPanel>();

    private void Awake()
    {
        rightButton.onClick.AddListener(OnRightButtonClicked);
        leftButton.onClick.AddListener(OnLeftButtonClicked);
    }

    private void OnLeftButtonClicked()
    {
        // The references rotate: the old left becomes the middle, the old middle becomes the
        // right, and the old right becomes the left slot, which gets refilled.
        var tempContent = leftContent;
        leftContent = rightContent;
        rightContent = middleContent;
        middleContent = tempContent;

        // Starting the content at -400 keeps the new middle where the old left slot was, so the
        // tween to 0 slides the previous page into view.
        content.localPosition = new Vector3(-400f, -13f, 0f);
        leftContent.localPosition = new Vector3(-400f, 0f, 0f);
        middleContent.localPosition = Vector3.zero;
        rightContent.localPosition = new Vector3(400f, 0f, 0f);

        currentPage--;
        OnPageChanged();

        // The arrows are disabled while the slide runs and enabled again when the tween is killed,
        // which also happens when it completes, so clicks cannot overlap.
        content.DOLocalMoveX(0f, SwitchTime)
            .OnStart(delegate
            {
                FpsManager.Instance.PushHighFps(GetType() + "left");
                leftButton.interactable = false;
                rightButton.interactable = false;
            })
            .OnKill(delegate
            {
                FpsManager.Instance.PopFps(GetType() + "left");
                leftButton.interactable = true;
                rightButton.interactable = true;
            });
    }

    private void OnRightButtonClicked()
    {
        var tempContent = rightContent;
        rightContent = leftContent;
        leftContent = middleContent;
        middleContent = tempContent;

        // This mirrors the left move: the content starts at +400, so the next page slides in from
        // the right.
        content.localPosition = new Vector3(400f, -13f, 0f);
        leftContent.localPosition = new Vector3(-400f, 0f, 0f);
        middleContent.localPosition = Vector3.zero;
        rightContent.localPosition = new Vector3(400f, 0f, 0f);

        currentPage++;
        OnPageChanged();

        content.DOLocalMoveX(0f, SwitchTime)
            .OnStart(delegate
            {
                FpsManager.Instance.PushHighFps(GetType().Name + "right");
                leftButton.interactable = false;
                rightButton.interactable = false;
            })
            .OnKill(delegate
            {
                FpsManager.Instance.PopFps(GetType().Name + "right");
                leftButton.interactable = true;
                rightButton.interactable = true;
            });
    }

    private void OnPageChanged()
    {
        // The arrows hide at the ends: with 3 pages, page 0 shows only the right arrow and page 2
        // only the left one.
        leftButton.gameObject.SetActive(currentPage > 0);
        rightButton.gameObject.SetActive(currentPage < activePanels.Count - 1);

        foreach (var panel in activePanels)
        {
            panel.transform.SetParent(panelsParking, false);
        }

        activePanels[currentPage].transform.SetParent(middleContent, false);

        if (currentPage > 0)
        {
            activePanels[currentPage - 1].transform.SetParent(leftContent, false);
        }

        if (currentPage < activePanels.Count - 1)
        {
            activePanels[currentPage + 1].transform.SetParent(rightContent, false);
        }
    }

    public void FillPanels(IEnumerable<PVPHireButton> buttons)
    {
        var newPanel = pvpUnitsPanelsPool.Get();
        activePanels.Add(newPanel);

        foreach (var button in buttons)
        {
            // A refused button goes into a fresh panel, and panels are added in order, so the
            // pages follow the order of the buttons.
            while (!newPanel.TryAddButton(button))
            {
                newPanel = pvpUnitsPanelsPool.Get();
                activePanels.Add(newPanel);
            }
        }

        // Paging starts on the first page. EmptyPanels must run first, because panels from an
        // earlier fill otherwise stay in the list.
        currentPage = 0;

        OnPageChanged();
    }

    public void EmptyPanels()
    {
        foreach (var panel in activePanels)
        {
            pvpUnitsPanelsPool.ReturnObject(panel);
        }

        activePanels.Clear();
    }
}
