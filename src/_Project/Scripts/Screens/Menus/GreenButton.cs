/*
 * A Button whose content drops three units while pressed and rises on release, raising
 * ContentDownChanged on each move. ManualControl leaves the moves to callers, and DenyContentUp
 * keeps the content down. Greying hides the glow, and the glow cannot be switched on while the
 * button is grey.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The game's green button: its content moves down while pressed, it may glow to draw the eye, and it greys out.
public class GreenButton : Button
{
    private const float ContentShift = 3f;

    public event Action<GreenButton> ContentDownChanged = b => { };

    [SerializeField] private TextV2 text;
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject glow;
    [SerializeField] private CostNameplate costNameplate;

    private bool contentDown;
    private bool isGray;

    public TextV2 Text { get { return text; } }
    public CostNameplate CostNameplate { get { return costNameplate; } }
    public bool ContentDown { get { return contentDown; } }
    // The content moves only through MoveContentUp and MoveContentDown.
    public bool ManualControl { get; set; }
    public bool DenyContentUp { get; set; }

    public bool RequireGlow
    {
        get { return glow.activeSelf; }
        // Clearing IsGray later does not bring back a glow that was requested while grey.
        set { glow.SetActive(value && !isGray); }
    }

    public bool IsGray
    {
        get { return isGray; }
        set
        {
            isGray = value;
            Disabler.SetUIElementGrayscale(transform, value);
            if (value)
                glow.SetActive(false);
        }
    }

    public void MoveContentDown()
    {
        // The guard keeps the shift from stacking: a second call while down does nothing and
        // raises no event, so the content never ends up 6 units low.
        if (contentDown)
            return;

        contentDown = true;
        content.anchoredPosition -= new Vector2(0f, ContentShift);
        ContentDownChanged(this);
    }

    public void MoveContentUp()
    {
        // While DenyContentUp is set, neither a release nor a direct call lifts the content or
        // raises the event.
        if (!contentDown || DenyContentUp)
            return;

        contentDown = false;
        content.anchoredPosition += new Vector2(0f, ContentShift);
        ContentDownChanged(this);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        // Only an interactable button moves down on press, but a release lifts the content
        // regardless, so a button disabled while held still comes back up.
        if (!ManualControl && IsInteractable())
            MoveContentDown();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (!ManualControl)
            MoveContentUp();
    }
}
