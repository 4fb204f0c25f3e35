/*
 * Shows the Zombiepedia as a two-page spread. Pages are laid out on one hidden page object and
 * rendered by the Zombiepedia camera, one at a time, into six render textures, and the middle two
 * are displayed. Flipping spawns a fast-flip animation and blocks input until it reports back;
 * rendering blocks input the same way. RefreshButtons recomputes every button from those two flags
 * and the manager's position. Init must run before navigating, since it creates the page object
 * that rendering uses.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Книга Зомбипедии: разворот из двух страниц, отрендеренных камерой Зомбипедии в текстуры, и листание страниц.
/// </summary>
public class ZombiepediaMenu : CommonMenu
{
    public enum PageSideType
    {
        None,
        Left,
        Right,
        Universal
    }

    public enum PagePositionType
    {
        Front,
        Invisible,
        Back
    }

    /// <summary>
    /// Curl for the flip-out animations; the ordinary flips use DefaultCurl.
    /// </summary>
    private const float FlipOutCurl = 0.8f;
    /// <summary>
    /// Upper bound on the pages a fast flip animates, however far the jump.
    /// </summary>
    private const int MaxFlippedPages = 5;

    [SerializeField]
    private ZombiepediaPage pagePrefab;

    [SerializeField]
    private RawImage leftPage;

    [SerializeField]
    private RawImage rightPage;

    [SerializeField]
    private Transform flipHolder;

    [SerializeField]
    private ZombiepediaFastPagesFlip fastPagesFlipPrefab;

    [SerializeField]
    private Button buttonNext;

    [SerializeField]
    private Button buttonPrevious;

    [SerializeField]
    private Button buttonNewUnit;

    [SerializeField]
    private Button buttonClose;

    /// <summary>
    /// Set while a flip animation runs and cleared by OnFlipFinished; it blocks new flips and
    /// disables the buttons.
    /// </summary>
    private bool flipping;

    public ZombiepediaAnimation AnimationFlipLeft { get; private set; }

    public ZombiepediaAnimation AnimationFlipRight { get; private set; }

    public ZombiepediaAnimation AnimationFlipOutLeft { get; private set; }

    public ZombiepediaAnimation AnimationFlipOutRight { get; private set; }

    /// <summary>
    /// Страницы вокруг текущего разворота: 0-1 предыдущий, 2-3 текущий, 4-5 следующий.
    /// </summary>
    public RenderTexture[] PageTextures { get; private set; }

    public ZombiepediaPage PageToRender { get; private set; }

    public bool Rendering { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        // The four page-turn animations are built once here and exposed as properties.
        AnimationFlipLeft = CreateAnimation(true, ZombiepediaAnimation.DefaultCurl);
        AnimationFlipRight = CreateAnimation(false, ZombiepediaAnimation.DefaultCurl);
        AnimationFlipOutLeft = CreateAnimation(true, FlipOutCurl);
        AnimationFlipOutRight = CreateAnimation(false, FlipOutCurl);

        // Each texture is sized to the page graphics, so it holds exactly one page.
        PageTextures = new RenderTexture[6];
        for (int i = 0; i < PageTextures.Length; i++)
        {
            PageTextures[i] = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_" + i, ZombiepediaPageGraphics.Width, ZombiepediaPageGraphics.Height);
        }

        buttonNext.onClick.AddListener(() => Flip(true));
        buttonPrevious.onClick.AddListener(() => Flip(false));
        // StartFlip ignores negative ids, so this does nothing when GetNewUnitPage returns a
        // negative value.
        buttonNewUnit.onClick.AddListener(() => StartFlip(ZombiepediaManager.Instance.GetNewUnitPage()));
        buttonClose.onClick.AddListener(RaiseMenuClosed);
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
    }

    public void Init()
    {
        // The page object is created once, under the camera's content holder, and reused for every
        // page render.
        if (PageToRender == null)
        {
            PageToRender = Instantiate(pagePrefab, MapController.Instance.ZombiepediaCamera.ContentHolder.transform, false);
        }

        // Pages of the spread being opened are marked visited before it is shown.
        ZombiepediaManager.Instance.MarkCurrentPagesAsVisited();
        FlipToPage(ZombiepediaManager.Instance.LastPage);
    }

    /// <summary>
    /// Переходит на разворот и перерисовывает текстуры страниц.
    /// </summary>
    public void FlipToPage(int pageId)
    {
        ZombiepediaManager.Instance.NavigateToPage(pageId);
        // Set before the coroutine starts, so the buttons turn off at once and StartFlip refuses
        // to run until rendering ends.
        Rendering = true;
        RefreshButtons();
        StartCoroutine(CoRenderPages());
    }

    private IEnumerator CoRenderPages()
    {
        var zombiepediaCamera = MapController.Instance.ZombiepediaCamera;
        // Waits for any render already queued before the shared page object is reused.
        while (zombiepediaCamera.WaitRender)
        {
            yield return null;
        }

        var infos = ZombiepediaManager.Instance.CreaturesAtPages();
        // The one page object is reused for each page: it is laid out, the render into that page's
        // texture is queued, and the loop waits. Without the wait, the next Init would overwrite
        // the page before the camera draws it.
        for (int i = 0; i < infos.Length; i++)
        {
            PageToRender.Init(infos[i]);
            zombiepediaCamera.CallDelayedRender(PageTextures[i]);
            while (zombiepediaCamera.WaitRender)
            {
                yield return null;
            }
        }

        // Indexes 2 and 3 hold the current spread.
        leftPage.texture = PageTextures[2];
        rightPage.texture = PageTextures[3];
        Rendering = false;
        RefreshButtons();
    }

    private void Flip(bool forward)
    {
        var manager = ZombiepediaManager.Instance;
        // At the end in that direction, the click does nothing.
        if (forward ? manager.LastPageReached() : manager.FirstPageReached())
        {
            return;
        }

        // A spread is two pages, so one flip moves the page id by 2.
        StartFlip(manager.LastPage + (forward ? 2 : -2));
    }

    private void StartFlip(int destinationPageId)
    {
        int lastPage = ZombiepediaManager.Instance.LastPage;
        // Ignored during a flip or a render, for negative ids, and for the page already shown.
        if (flipping || Rendering || destinationPageId < 0 || destinationPageId == lastPage)
        {
            return;
        }

        flipping = true;
        RefreshButtons();
        // Pages to animate are half the page distance, kept within 1 to MaxFlippedPages. For
        // example, page 4 to 30 is 13 spreads, drawn as 5, and 4 to 5 gives 0, raised to 1.
        int pageCount = Mathf.Clamp(Mathf.Abs(destinationPageId - lastPage) / 2, 1, MaxFlippedPages);
        var flip = Instantiate(fastPagesFlipPrefab, flipHolder, false);
        // Direction is +1 forward and -1 backward; OnFlipFinished is handed over as the completion
        // callback.
        flip.Init(this, OnFlipFinished, pageCount, destinationPageId > lastPage ? 1 : -1, destinationPageId);
    }

    private void OnFlipFinished()
    {
        flipping = false;
        RefreshButtons();
    }

    private void RefreshButtons()
    {
        var manager = ZombiepediaManager.Instance;
        bool canFlip = !flipping && !Rendering;
        buttonNext.interactable = canFlip && !manager.LastPageReached();
        buttonPrevious.interactable = canFlip && !manager.FirstPageReached();
        int newUnitPage = manager.GetNewUnitPage();
        // Hidden when there is no such page (a negative id) or that page is already shown.
        buttonNewUnit.gameObject.SetActive(newUnitPage >= 0 && newUnitPage != manager.LastPage);
        buttonNewUnit.interactable = canFlip;
    }

    private static ZombiepediaAnimation CreateAnimation(bool leftPage, float curl)
    {
        var animation = new ZombiepediaAnimation();
        animation.Init(ZombiepediaPageGraphics.Width, ZombiepediaPageGraphics.Height, leftPage, curl);
        return animation;
    }
}
