/*
 * Window that shows the string passed to Init and closes from its fullscreen close button.
 */
using UnityEngine;

public class PrintTextMenu : WindowMenu {

    [SerializeField] private TextV2 text;

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(() => RaiseMenuClosed());
    }

    public void Init(string textToPrint)
    {
        text.text = textToPrint;
    }

}
