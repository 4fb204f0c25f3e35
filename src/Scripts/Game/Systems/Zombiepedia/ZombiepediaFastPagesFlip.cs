/*
 * Plays a one-shot fast page-flip animation for the zombiepedia book and then removes itself. Init
 * stores the parameters and starts a single coroutine. That coroutine first renders four 194x256
 * textures through the zombiepedia camera: the blank left and right pages, and the currently open
 * left and right spread. It then builds a cover plus 2×pageCount page graphics as children, asks
 * the parent menu to flip to the destination page, and animates the pages until the first one has
 * fully turned. Dispose then releases the textures, calls the onDestroy callback and destroys the
 * object, while a high frame rate is requested for the object's whole lifetime.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Анимация быстрого переворачивания страниц.
/// </summary>
public class ZombiepediaFastPagesFlip : MonoBehaviour, IDisposable
{
    //-----------
    // Vars -----
    //-----------

    [SerializeField]
    private ZombiepediaScriptable scriptable;

    /// <summary>
    /// Render targets created in InitBlankPage. The blank pair is the starting texture of every
    /// page graphic, picked by side in MakeGraphics. The origin pair holds a copy of the spread
    /// that was open before the flip.
    /// </summary>
    private RenderTexture blankPageTextureLeft;
    private RenderTexture blankPageTextureRight;
    private RenderTexture originTextureLeft;
    private RenderTexture originTextureRight;

    /// <summary>
    /// Holds 2×pageCount graphics: indices below pageCount are front pages and the rest are
    /// invisible pages. During the animation, front page i moves together with pages[i +
    /// pageCount].
    /// </summary>
    private ZombiepediaPageGraphics[] pages;
    private ZombiepediaPageGraphics pageCover;
    private ZombiepediaMenu parent;

    private IEnumerator processFlip;

    private int pageCount;
    /// <summary>
    /// Only its sign picks the direction: positive flips forward, anything else backward. Its value
    /// also multiplies the start positions and the speeds in FlipPages.
    /// </summary>
    private int direction;

    private int destinationPageId;
    private Action onDestroyAction = null;

    //-------------
    // Properties
    //-------------

    private bool IsFlipForward
    {
        get { return direction > 0; }
    }

    //------------------
    // Public methods --
    //------------------

    private void Awake()
    {
        // Paired with PopFps in OnDestroy under the same key, the type name, so the high frame
        // rate stays requested for as long as this object exists.
        FpsManager.Instance.PushHighFps(GetType().Name);
    }

    void OnDestroy()
    {
        FpsManager.Instance.PopFps(GetType().Name);
    }

    /// <summary>
    /// Начинает анимацию
    /// </summary>
    public void Init(ZombiepediaMenu parent, Action onDestroy, int pageCount, int direction, int destinationPageId)
    {
        this.parent = parent;
        this.pageCount = pageCount;
        this.direction = direction;
        this.destinationPageId = destinationPageId;

        this.onDestroyAction = onDestroy;
        // Call this once per instance: a second start while the flip is running throws in
        // ToNextNewUnit.
        ToNextNewUnit();
    }

    /// <summary>
    /// Эффект переворачивания страниц
    /// </summary>
    private void ToNextNewUnit()
    {
        if (processFlip != null)
        {
            throw new InvalidOperationException("Trying to show zombiepedia fast flip effect more than 1 time");
        }

        processFlip = ProcessFlip();
        StartCoroutine(processFlip);
    }

    IEnumerator ProcessFlip()
    {
        // The textures must exist before InitRenderers, which hands them to every page graphic it
        // creates.
        yield return InitBlankPage();
        InitRenderers();

        yield return FlipPages();
        ZombiepediaManager.Instance.MarkCurrentPagesAsVisited();
        // Dispose destroys this object and invokes the caller's callback, so it comes after the
        // animation and the visited marking.
        Dispose();
        processFlip = null;//On purpose
    }

    /// <summary>
    /// Ожидаем отрендеривания целевой страницы до запуска флипа, затем листаем страницы.
    /// </summary>
    IEnumerator FlipPages()
    {
        // The cover and the last front page, which shows the old spread, are set to the end value
        // for the flip direction before the parent switches to the destination page.
        if (IsFlipForward)
        {
            pageCover.SetRotateValue(1f, ZombiepediaMenu.PageSideType.Right, false);
            pages[pageCount - 1].SetRotateValue(1f, ZombiepediaMenu.PageSideType.Right, false);
        }
        else
        {
            pageCover.SetRotateValue(-1f, ZombiepediaMenu.PageSideType.Left, false);
            pages[pageCount - 1].SetRotateValue(-1f, ZombiepediaMenu.PageSideType.Left, false);
        }

        parent.FlipToPage(destinationPageId);
        
        // The destination spread must be fully rendered before its textures are read. They go to
        // pages[pageCount], the invisible page created last in InitRenderers.
        while (parent.Rendering)
        {
            yield return null;
        }

        if (IsFlipForward)
        {
            pages[pageCount].SetTexture(parent.PageTextures[2]);
        }
        else
        {
            pages[pageCount].SetTexture(parent.PageTextures[3]);
        }
        pages[pageCount].HardFade = 0f;

        var pageSpeed = new float[pageCount];
        var pagePosition = new float[pageCount];
        var playingSounds = new bool[pageCount];
        
        var startFlipSpeed = 1f * direction;
        for (var i = 0; i < pageCount; i++)
        {
            pageSpeed[i] = -startFlipSpeed;
            // Pages start outside the [-1, 1] range, staggered by 0.1 so lower indices start
            // farther out. With pageCount 3 and direction 1 the positions are 1.3, 1.2 and 1.1,
            // and each drifts inward at 1 unit per second.
            pagePosition[i] = direction * (1f + (pageCount - i) * 0.1f);
        }

        while (IsContinueFlip(pagePosition))
        {
            for (var i = 0; i < pageCount; i++)
            {
                var r1 = pages[i];
                var r2 = pages[i + pageCount];

                // Outside [-1, 1] the coefficient is 0, so a page moves at its base speed. Inside,
                // the coefficient rises to 1 at the centre and adds up to 15 units per second in
                // the flip direction, so pages rush through the middle. At position 0.5 going
                // forward, the step is (-1 - 0.5·15)·deltaTime = -8.5·deltaTime.
                var coefficient = 1f - Mathf.Clamp(Mathf.Abs(pagePosition[i]), 0, 1);
                pagePosition[i] += (pageSpeed[i] - direction * coefficient * 15f) * Time.deltaTime;
                // Only the displayed value is clamped, so the raw position can keep moving past
                // the end while other pages finish.
                var value = Mathf.Clamp(pagePosition[i], -1, 1);
                if (IsFlipForward)
                {
                    r1.SetRotateValue(value, ZombiepediaMenu.PageSideType.Right, true);
                    r2.SetRotateValue(value, ZombiepediaMenu.PageSideType.Right, true);
                }
                else
                {
                    r1.SetRotateValue(value, ZombiepediaMenu.PageSideType.Left, true);
                    r2.SetRotateValue(value, ZombiepediaMenu.PageSideType.Left, true);
                }

                // Each page plays the flip sound once, on the first frame its position passes 0.7
                // toward the flip direction.
                if (playingSounds[i] == false && IsInPlaySoundPosition(pagePosition[i], pagePosition))
                {
                    playingSounds[i] = true;
                    PlayZombiepediaPageFlipSound();
                }
            }
            yield return null;
        }
    }

    private bool IsInPlaySoundPosition(float pagePos, float[] pagePosition)
    {
        const float min = 0.7f;
        const float max = 0.7f;

        if (IsFlipForward)
        {
            return pagePos <= -min;
        }
        return pagePos >= max;
    }

    private bool IsContinueFlip(float[] pagePosition)
    {
        // Page 0 starts farthest out, so it arrives last. Once it reaches -1 (forward) or 1
        // (backward), every page has turned.
        if (IsFlipForward)
        {
            return pagePosition[0] > -1f;
        }
        return pagePosition[0] < 1f;
    }

    private void PlayZombiepediaPageFlipSound()
    {
        SoundManager.Instance.TryPlayOn<SoundsZombiepedia>(m => m.PlayZombiepediaPageFlip(true));
    }

    /// <summary>
    /// PageToRender is reused for all four renders. Each render is awaited through
    /// camera.WaitRender before the page is reinitialized, or a later Init would overwrite what the
    /// camera is capturing.
    /// </summary>
    IEnumerator InitBlankPage()
    {
        if(parent.PageToRender == null)
        {
            throw new InvalidOperationException("Zombiepedia fast flip effect can't get page to render - it's null");
        }

        blankPageTextureLeft = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_blank_left", 194, 256);
        blankPageTextureRight = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_blank_right", 194, 256);
        originTextureLeft = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_origL", 194, 256);
        originTextureRight = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_origR", 194, 256);

        ZombiepediaCamera camera = MapController.Instance.ZombiepediaCamera;
        ZombiepediaInitInfo info = new ZombiepediaInitInfo();
        info.ContentType = ZombiepediaPageContent.ContentType.Shaded;

        //texture of current page
        while (parent.Rendering)
            yield return null;

        info.PageSide = ZombiepediaMenu.PageSideType.Left;
        parent.PageToRender.Init(info);
        camera.CallDelayedRender(blankPageTextureLeft);
        while (camera.WaitRender)
            yield return null;

        info.PageSide = ZombiepediaMenu.PageSideType.Right;
        parent.PageToRender.Init(info);
        camera.CallDelayedRender(blankPageTextureRight);
        while (camera.WaitRender)
            yield return null;

        // Copies the parent's current spread, PageTextures[2] and [3], into the origin textures
        // before FlipPages makes the parent switch to the destination page.
        parent.PageToRender.Init(parent.PageTextures[2], ZombiepediaMenu.PageSideType.Left);
        camera.CallDelayedRender(originTextureLeft);
        while (camera.WaitRender)
            yield return null;

        parent.PageToRender.Init(parent.PageTextures[3], ZombiepediaMenu.PageSideType.Right);
        camera.CallDelayedRender(originTextureRight);
        while (camera.WaitRender)
            yield return null;

        //deleting temp texture
        parent.PageToRender.DeleteTexture();
    }

    private void InitRenderers()
    {
        //cover
        if (IsFlipForward)
        {
            pageCover = MakeGraphics("RendererL_cover", ZombiepediaMenu.PageSideType.Left, ZombiepediaMenu.PagePositionType.Back);
            pageCover.SetTexture(originTextureLeft);
        }
        else
        {
            pageCover = MakeGraphics("RendererR_cover", ZombiepediaMenu.PageSideType.Right, ZombiepediaMenu.PagePositionType.Back);
            pageCover.SetTexture(originTextureRight);
        }
        pageCover.HardFade = 0;
        
        //pages
        var count1 = pageCount;
        // count2 is the last index. With pageCount 3, front pages fill 0..2 and invisible pages
        // fill 5, 4 and 3 in creation order, in an array of 6.
        var count2 = count1 * 2 - 1;
        pages = new ZombiepediaPageGraphics[count2 + 1];
        ZombiepediaMenu.PageSideType side1 = ZombiepediaMenu.PageSideType.None, side2 = ZombiepediaMenu.PageSideType.None;
        if (IsFlipForward)
        {
            // Forward flips put front pages on the right and invisible pages on the left; backward
            // flips mirror this.
            side1 = ZombiepediaMenu.PageSideType.Right;
            side2 = ZombiepediaMenu.PageSideType.Left;
        }
        else
        {
            side1 = ZombiepediaMenu.PageSideType.Left;
            side2 = ZombiepediaMenu.PageSideType.Right;
        }

        for (int i = 0; i < count1; i++)
        {
            pages[i] = MakeGraphics("RendererFront_" + i, side1, ZombiepediaMenu.PagePositionType.Front);
            pages[count2 - i] = MakeGraphics("RendererInvisible_" + i, side2, ZombiepediaMenu.PagePositionType.Invisible);
        }

        if (IsFlipForward)
        {
            // The last front page is the one showing the old page that turns away, so it gets the
            // origin texture of the turning side.
            pages[pageCount - 1].SetTexture(originTextureRight);
            pages[pageCount - 1].HardFade = 0;
        }
        else
        {
            pages[pageCount - 1].SetTexture(originTextureLeft);
            pages[pageCount - 1].HardFade = 0;
        }
    }

    private ZombiepediaPageGraphics MakeGraphics(string name, ZombiepediaMenu.PageSideType side, ZombiepediaMenu.PagePositionType position)
    {
        var source = side == ZombiepediaMenu.PageSideType.Left ? blankPageTextureLeft : blankPageTextureRight;

        // Each graphic is a copy of the shared empty prefab under this transform. It gets a
        // CanvasRenderer added before the ZombiepediaPageGraphics component.
        var rt = Instantiate(CommonUIPrefabs.Instance.Empty, this.transform, false);
        rt.name = name;
        rt.gameObject.AddComponent<CanvasRenderer>();
        var pg = rt.gameObject.AddComponent<ZombiepediaPageGraphics>();
        rt.gameObject.SetActive(true);

        pg.Init(parent, side, position);
        // 0.02 is the default fade. The cover, the last front page and pages[pageCount] are set to
        // 0 elsewhere.
        pg.HardFade = 0.02f;
        pg.SetTexture(source);

        return pg;
    }

    /// <summary>
    /// Освобождаем текстуры, вызываем onDestroy и уничтожаем объект.
    /// </summary>
    public void Dispose()
    {
        // These null checks let Dispose run even if the renderers were never built.
        if (pageCover != null)
        {
            pageCover.SetTexture(null);
        }

        if (pages != null)
        {
            for (var i = 0; i < pages.Length; i++)
            {
                pages[i].SetTexture(null);
            }
        }

        blankPageTextureLeft.DiscardContents();
        blankPageTextureLeft = null;

        blankPageTextureRight.DiscardContents();
        blankPageTextureRight = null;

        originTextureLeft.DiscardContents();
        originTextureLeft = null;

        originTextureRight.DiscardContents();
        originTextureRight = null;

        onDestroyAction();
        Destroy(gameObject);

        // Asks the game to unload unused assets a frame later, after the textures above have been
        // dropped.
        Game.Instance.UnloadUnusedAssetsInNextFrame();
    }
}
