/*
 * Drives a book made of six page sheets: grabbing the left or right page moves a normalized
 * rotation value between -1 and 1, and each sheet shows a render texture captured from one shared
 * page object. The pointer-down handlers grab a side, and Update samples mouse motion and calls
 * CalculatePagePosition, which combines the player's drag with the automatic motion from
 * CalculateNormNonUserOffset and AutoFlip, then pushes the value to all six renderers. When the
 * pointer is released with the page at the opposite end, the manager changes page and RenderPages
 * swaps the existing textures between slots, re-rendering only the sheets that changed, one at a
 * time through the shared camera. Bookmarks jump through a fast-flip object, and dragging is
 * ignored while that object exists or a render runs. InitMenu builds everything once, before any
 * render, and DisposeResources frees it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZombiepediaMenu : WindowMenu
{
    /// <summary>
    /// Side of the spread a sheet or a grab belongs to. As grabbedPage, None means no page is held;
    /// passed to StartRender, None means every sheet is re-rendered.
    /// </summary>
    public enum PageSideType
    {
        None = 0,
        Left,
        Right
    }

    /// <summary>
    /// Assigned per renderer in InitMenu: slots 0 and 1 are Back, 2 and 3 are Front, 4 and 5 are
    /// Invisible.
    /// </summary>
    public enum PagePositionType
    {
        None = 0,
        Front,
        Back,
        Invisible
    }

    /// <summary>
    /// Sizes the textures, the renderers and the reordered page list; the index tables in
    /// ResortPages and ResortTexturesForPageFlip assume exactly six entries.
    /// </summary>
    private const int PagesCount = 6;

    // Максимальное смещение страницы, после которого страница будет перевернута без действий игрока
    private const float AutoFlipPos = 0.75f;

    // Амортизация средней скорости смещения
    private const int SamplesCount = 10;

    // Минимальный вес, который получит крайний появившийся сэмпл при усреднении
    private const float SamplesMinWeight = 0.1f;

    // Максимальный вес, который получит крайний появившийся сэмпл при усреднении
    private const float SamplesMaxWeight = 1.0f;

    // Величина прогрессии и расчет веса которую прибавляем к SamplesMinWeight для всех остальных элементов очереди
    private const float SamplesWeightStep = 0.1f;

    #region Inspector

    [SerializeField]
    private RectTransform pageHolder;

    [SerializeField]
    private PointerEvents pointerEventsLeft;

    [SerializeField]
    private PointerEvents pointerEventsRight;

    [SerializeField]
    private ZombiepediaScriptable scriptable;

    [SerializeField]
    private RectTransform scraperPosition;

    [SerializeField]
    private Button bookmarkNewPage;

    [SerializeField]
    private RedNotification notificationPrefab;

    [SerializeField]
    private ZombiepediaFastPagesFlip fastFlipPrefab;

    [SerializeField]
    private PressableButton bookmarkFirstPage;

    [SerializeField]
    private TextV2 bookmarkFirstPageLabel;

    [SerializeField]
    private RectTransform firstPageShadow;

    #endregion

    /// <summary>
    /// One entry per frame: the absolute horizontal mouse movement in HUD pixels and that frame's
    /// duration in seconds. Update keeps at most SamplesCount entries, and OnPointerUp clears them.
    /// </summary>
    private Queue<KeyValuePair<float, float>> samples = new Queue<KeyValuePair<float, float>>();

    private bool menuInited;
    /// <summary>
    /// Set by ResetValuesForNewFlip and cleared by OnPointerUp; only while it is true can the drag
    /// move the page or swap the auto-flip direction.
    /// </summary>
    private bool nowPointerDown;
    /// <summary>
    /// False: auto-flip carries the grabbed page toward the opposite side. True: the page reached
    /// the opposite end while still held, so auto-flip pulls it back toward the side it was grabbed
    /// from.
    /// </summary>
    private bool inverseAutoFlip;
    /// <summary>
    /// Lets AutoFlip play the flip sound once per run; it is cleared whenever the player regains
    /// control or the auto-flip direction swaps.
    /// </summary>
    private bool wasPageRotationSound;

    /// <summary>
    /// Signed horizontal movement during the last frame, positive to the right.
    /// </summary>
    private float mouseDeltaPx;

    // Сколько сейчас повернуто (в нормированных величинах от -1 до 1)
    // -1, если нулевая страница повернута на левую сторону
    // 0, если страницы распологаются так, как будто у книги только одна страница
    // 1, если нулевая страница повернута на правую сторону
    private float pageNormRotatingValue;

    /// <summary>
    /// Speed AutoFlip uses. It is refreshed only while the player controls the page, and is then
    /// kept between 800 and 10000.
    /// </summary>
    private float lastAvarageSpeedPxPerSec;

    private ZombiepediaAnimation animationFlipLeft;
    private ZombiepediaAnimation animationFlipRight;
    private ZombiepediaAnimation animationFlipOutLeft;
    private ZombiepediaAnimation animationFlipOutRight;
    /// <summary>
    /// Indexed by renderer slot; ResortTexturesForPageFlip moves existing images between slots by
    /// swapping array entries.
    /// </summary>
    private RenderTexture[] pagesTextures;
    private ZombiepediaPageGraphics[] renderers;

    /// <summary>
    /// Reordered by ResortPages, so each index matches a renderer slot.
    /// </summary>
    private ZombiepediaInitInfo[] creaturesPages;

    // Всегда один физический объект с которым идет работа
    // для отрисовки множества страниц
    private ZombiepediaPage pageToRender;

    private ZombiepediaScrapersHolder scrapersHolder;

    /// <summary>
    /// Non-null while a bookmark jump is animating; the callback given in FastFlip sets it back to
    /// null.
    /// </summary>
    private ZombiepediaFastPagesFlip fastFlip;

    private Vector3 mousePosition;

    private RedNotification notificationNewUnits;

    /// <summary>
    /// Non-null while RenderPages runs; Rendering reads it to block new renders and page movement.
    /// </summary>
    private IEnumerator renderProcess;

    private PageSideType grabbedPage;

    public ZombiepediaAnimation AnimationFlipLeft
    {
        get { return animationFlipLeft; }
        private set { animationFlipLeft = value; }
    }

    public ZombiepediaAnimation AnimationFlipRight
    {
        get { return animationFlipRight; }
        private set { animationFlipRight = value; }
    }

    public ZombiepediaAnimation AnimationFlipOutLeft
    {
        get { return animationFlipOutLeft; }
        private set { animationFlipOutLeft = value; }
    }

    public ZombiepediaAnimation AnimationFlipOutRight
    {
        get { return animationFlipOutRight; }
        private set { animationFlipOutRight = value; }
    }

    public ZombiepediaPage PageToRender
    {
        get { return pageToRender; }
    }

    public UnityEngine.RenderTexture[] PageTextures
    {
        get { return pagesTextures; }
    }

    public bool Rendering
    {
        get { return renderProcess != null; }
    }

    /// <summary>
    /// A value of exactly 0 counts as neither side.
    /// </summary>
    private bool PageOnLeftSide
    {
        get { return pageNormRotatingValue < 0f; }
    }

    private bool PageOnRightSide
    {
        get { return pageNormRotatingValue > 0f; }
    }

    /// <summary>
    /// Index 2 is the Left/Front renderer in the layout built by InitMenu.
    /// </summary>
    private ZombiepediaPageGraphics FrontLeftPage
    {
        get { return renderers[2]; }
    }

    private ZombiepediaPageGraphics FrontRightPage
    {
        get { return renderers[3]; }
    }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        pointerEventsLeft.PointerUp.AddListener(OnPointerUp);
        pointerEventsRight.PointerUp.AddListener(OnPointerUp);
        pointerEventsLeft.PointerDown.AddListener(OnPointerDownLeft);
        pointerEventsRight.PointerDown.AddListener(OnPointerDownRight);
        bookmarkNewPage.onClick.AddListener(OnBookmarkNewPageClick);
        bookmarkFirstPage.onClick.AddListener(OnBookmarkFirstPageClick);
        bookmarkFirstPage.Pressed += OnBookmarkFirstPagePressed;
        bookmarkFirstPage.Released += OnBookmarkFirstPageReleased;
        bookmarkFirstPage.PointerExited += OnBookmarkFristPagePointerExited;
    }

    /// <summary>
    /// InitMenu must come first because StartRender needs the page object, textures and renderers.
    /// The current pages are marked visited before the bookmark is checked, so the badge counts
    /// only pages not on screen.
    /// </summary>
    private void OnEnable()
    {
        InitMenu();
        ZombiepediaManager.Instance.NavigateToNewUnit();
        ZombiepediaManager.Instance.MarkCurrentPagesAsVisited();
        ZombiepediaManager.Instance.NotVisitedUnitsChanged += CheckNewUnitsBookmark;
        CheckNewUnitsBookmark();
        StartRender(PageSideType.None);
    }

    private void OnDisable()
    {
        // Balances a PushFps from a grab that may still be active when the menu closes.
        PopFps();
        ZombiepediaManager.Instance.NotVisitedUnitsChanged -= CheckNewUnitsBookmark;
    }

    protected override void OnDestroy()
    {
        PopFps();
        DisposeResources();
        base.OnDestroy();
    }

    /// <summary>
    /// Swaps entries 1 and 5 and keeps the rest: for logical pages A..F the result is A,F,C,D,E,B.
    /// The source array needs at least six entries.
    /// </summary>
    private ZombiepediaInitInfo[] ResortPages(ZombiepediaInitInfo[] logicOrder)
    {
        ZombiepediaInitInfo[] result = new ZombiepediaInitInfo[PagesCount];
        int[] resortIndexes = new int[] {0, 5, 2, 3, 4, 1};

        for (int i = 0; i < result.Length; i++)
        {
            result[i] = logicOrder[resortIndexes[i]];
        }

        return result;
    }

    // Возвращает порядок в котором нужно перерендерить страницы
    // Этого требует эмуляция движка
    private int[] ResortTexturesForPageFlip(PageSideType turnedPage)
    {
        switch (turnedPage)
        {
            // Turning back: starting from T0..T5, the four swaps give T4,T3,T0,T5,T2,T1, so four
            // slots reuse images already drawn and only slots 0 and 5 need new renders.
            case PageSideType.Left:
                ExchangeRenderTextureByIndex(2, 4);
                ExchangeRenderTextureByIndex(3, 1);
                ExchangeRenderTextureByIndex(5, 3);
                ExchangeRenderTextureByIndex(0, 2);
                return new int[] {0, 5};

            // Turning forward: T0..T5 becomes T2,T5,T4,T1,T0,T3, and only slots 1 and 4 are
            // re-rendered.
            case PageSideType.Right:
                ExchangeRenderTextureByIndex(2, 0);
                ExchangeRenderTextureByIndex(3, 5);
                ExchangeRenderTextureByIndex(4, 2);
                ExchangeRenderTextureByIndex(1, 3);
                return new int[] {1, 4};

            case PageSideType.None:
            default:
                // A jump or first open re-renders everything, front pair first so the visible
                // pages appear soonest.
                return new int[] {2, 3, 0, 1, 4, 5};
        }
    }

    private void ExchangeRenderTextureByIndex(int i1, int i2)
    {
        RenderTexture buffer = pagesTextures[i1];
        pagesTextures[i1] = pagesTextures[i2];
        pagesTextures[i2] = buffer;
    }

    private void StartRender(PageSideType turnedPage)
    {
        // A request made while a render is running is dropped, not queued.
        if (renderProcess != null)
        {
            return;
        }

        renderProcess = RenderPages(turnedPage);
        StartCoroutine(renderProcess);
    }

    // ZombiepediaBookEvents.renderer()
    private IEnumerator RenderPages(PageSideType turnedPage)
    {
        var camera = MapController.Instance.ZombiepediaCamera;
        // The page list is fetched again on every render because the manager's current page may
        // have changed.
        creaturesPages = ZombiepediaManager.Instance.CreaturesAtPages();
        creaturesPages = ResortPages(creaturesPages);

        // StartCoroutine runs this coroutine up to its first yield immediately, so the grab is
        // already released when StartRender returns.
        grabbedPage = PageSideType.None;

        int[] notSorted = ResortTexturesForPageFlip(turnedPage);

        // Slots that keep a swapped texture receive it straight away; in the None case every slot
        // is re-rendered and this loop is skipped.
        if (turnedPage != PageSideType.None)
        {
            for (int i = 0; i < PagesCount; i++)
            {
                if (notSorted.Contains(i))
                {
                    continue;
                }


                var render = renderers[i];
                var tex = pagesTextures[i];
                render.SetTexture(tex);
                render.SetRotateValue(pageNormRotatingValue, grabbedPage, false);
            }
        }

        // Sheets are rendered one at a time because a single pageToRender object and a single
        // camera serve all six.
        for (int i = 0; i < notSorted.Length; i++)
        {
            int index = notSorted[i];
            var render = renderers[index];
            var tex = pagesTextures[index];
            var info = creaturesPages[index];

            // The page content learns which side it will be shown on from the renderer's side.
            info.PageSide = render.PageSide;
            pageToRender.Init(info);

            // Waits for any earlier capture to finish before re-initialising the shared page; the
            // second wait makes sure the texture is filled before a renderer shows it.
            while (camera.WaitRender)
            {
                yield return null;
            }

            camera.CallDelayedRender(tex);

            while (camera.WaitRender)
            {
                yield return null;
            }

            render.SetTexture(tex);
            render.SetRotateValue(pageNormRotatingValue, grabbedPage, false);
        }

        // Clearing this ends Rendering and lets Update move pages again.
        renderProcess = null;
    }

    private void InitMenu()
    {
        // OnEnable calls this every time the menu opens; the objects are built only once per menu
        // lifetime.
        if (menuInited)
        {
            return;
        }

        menuInited = true;

        // 1. Init page
        pageToRender = Instantiate(scriptable.Page);
        pageToRender.transform.SetParent(MapController.Instance.ZombiepediaCamera.ContentHolder.transform, false);

        // 2. Init RenderTextures
        pagesTextures = new RenderTexture[PagesCount];
        renderers = new ZombiepediaPageGraphics[PagesCount];
        for (int i = 0; i < PagesCount; i++)
        {
            // Width 194 matches FromPxToNorm and MakeAnimation, so a drag of one page width equals
            // one normalized unit.
            pagesTextures[i] = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_" + i, 194, 256);
            RectTransform empty = Instantiate(CommonUIPrefabs.Instance.Empty, pageHolder, false);
            empty.name = "Renderer_" + i;
            empty.gameObject.AddComponent<CanvasRenderer>();

            renderers[i] = empty.gameObject.AddComponent<ZombiepediaPageGraphics>();
            empty.gameObject.SetActive(true);
        }

        // 3. Init animations prefabs
        AnimationFlipLeft = MakeAnimation(true, false);
        AnimationFlipRight = MakeAnimation(false, false);
        AnimationFlipOutLeft = MakeAnimation(true, true);
        AnimationFlipOutRight = MakeAnimation(false, true);

        // 4. Init pages. Zombiw logic UI is opposite
        renderers[0].Init(this, PageSideType.Left, PagePositionType.Back);
        renderers[1].Init(this, PageSideType.Right, PagePositionType.Back);
        renderers[2].Init(this, PageSideType.Left, PagePositionType.Front);
        renderers[3].Init(this, PageSideType.Right, PagePositionType.Front);
        renderers[4].Init(this, PageSideType.Left, PagePositionType.Invisible);
        renderers[5].Init(this, PageSideType.Right, PagePositionType.Invisible);

        // 5. Init scraper
        scrapersHolder = Instantiate(scriptable.ScrapersHolder);
        scrapersHolder.transform.SetParent(scraperPosition, false);
        // The scrapers holder is instantiated from the scriptable's prefab, placed under
        // scraperPosition, then spawned.
        scrapersHolder.Spawn();

        bookmarkFirstPageLabel.text = LocalizationManager.Instance.Get("zombiepedia.gui.bookmarkFirstPage");
    }

    /// <summary>
    /// outAnimation picks the flip-out prefab over the flip prefab; the instance is parented to the
    /// menu and set up at the page texture size.
    /// </summary>
    private ZombiepediaAnimation MakeAnimation(bool flip, bool outAnimation)
    {
        ZombiepediaAnimation prefab = outAnimation ? scriptable.AnimationFlipOut : scriptable.AnimationFlip;
        ZombiepediaAnimation anim = Instantiate(prefab);
        anim.transform.SetParent(this.transform, false);
        anim.Init(194, 256, flip);

        return anim;
    }

    // ZombiepediaBookEvents.backOut()
    private void DisposeResources()
    {
        // Do not clean manager or it's data (CreaturesContainer)
        if (!menuInited)
        {
            // Nothing was built if InitMenu never ran.
            return;
        }

        // Destroy page
        Destroy(pageToRender.gameObject);
        pageToRender = null;

        // Destroy textures
        if (MapController.Instance != null)
        {
            // Camera cleanup is skipped when no MapController instance exists.
            MapController.Instance.ZombiepediaCamera.Clean();
        }

        for (int i = 0; i < PagesCount; ++i)
        {
            // Renderers drop their texture before its contents are discarded and the slot is
            // cleared.
            renderers[i].SetTexture(null);
            pagesTextures[i].DiscardContents();
            pagesTextures[i] = null;
        }

        UnitParamPanel.DisposeRepaintedSprites();
    }

    /// <summary>
    /// Weighted ratio of total distance to total time, so it returns pixels per second. For
    /// example, samples (10 px, 0.02 s) then (20 px, 0.02 s) with weights 0.1 and 0.2 give 5 /
    /// 0.006, which is about 833 px/s. An empty queue returns 0.
    /// </summary>
    private float GetAverageMouseSpeedPxPerSec()
    {
        if (samples.Count < 1)
        {
            return 0f;
        }

        float sum = 0f;
        float weights = 0f;

        for (int i = 0; i < samples.Count; i++)
        {
            var el = samples.ElementAt(i);
            float px = el.Key;
            float time = el.Value;
            // The oldest queued entry gets 0.1 and each newer one 0.1 more, up to 1.0 for the
            // tenth, so recent motion dominates.
            float weight = SamplesMinWeight + SamplesWeightStep * i;

            float weightedPx = px * weight;
            float weightedTime = time * weight;

            sum += weightedPx;
            weights += weightedTime;
        }

        return sum / weights;
    }

    private float FromPxToNorm(float pixels)
    {
        // One page width of 194 pixels is one unit, so sweeping a page across the whole -1 to 1
        // range takes 388 pixels.
        return pixels / 194f;
    }

    private void Update()
    {
        // Horizontal movement since the last frame, divided by the HUD zoom factor.
        mouseDeltaPx = (Input.mousePosition.x - mousePosition.x) / ScreenUtils.GetZoomForHUD();
        mousePosition = Input.mousePosition;

        // The oldest sample is dropped before adding a new one, so the queue holds at most
        // SamplesCount entries.
        if (samples.Count >= SamplesCount)
        {
            samples.Dequeue();
        }

        samples.Enqueue(new KeyValuePair<float, float>(Mathf.Abs(mouseDeltaPx), Time.deltaTime));

        // ZombiepediaBookEvents#bookPageListener
        if (grabbedPage == PageSideType.None)
        {
            // Sampling happens before these early returns, so the speed history is already current
            // when a page is grabbed.
            return;
        }

        if (fastFlip != null)
        {
            return;
        }


        if (Rendering)
        {
            return;
        }

        CalculatePagePosition();
        // Reaching either end is only tested after the new position has been clamped to -1..1.
        bool rotatedFarToLeft = pageNormRotatingValue <= -1.0f;
        bool rotatedFarToRight = pageNormRotatingValue >= 1.0f;

        // Достигли критического значения в ту или иную сторону. Решаем пользователю отдать контроль или поправить сами
        if (grabbedPage != PageSideType.None && (rotatedFarToLeft || rotatedFarToRight))
        {
            // While the pointer is held, reaching an end only switches which way auto-flip pulls;
            // the page never changes while held.
            if (nowPointerDown)
            {
                // Переключаемся между автопоправками страницы в разные концы книги
                if (inverseAutoFlip)
                {
                    if (grabbedPage == PageSideType.Left && rotatedFarToLeft)
                    {
                        inverseAutoFlip = false;
                        wasPageRotationSound = false;
                    }

                    if (grabbedPage == PageSideType.Right && rotatedFarToRight)
                    {
                        inverseAutoFlip = false;
                        wasPageRotationSound = false;
                    }
                }
                else
                {
                    if (grabbedPage == PageSideType.Left && rotatedFarToRight)
                    {
                        inverseAutoFlip = true;
                        wasPageRotationSound = false;
                    }

                    if (grabbedPage == PageSideType.Right && rotatedFarToLeft)
                    {
                        inverseAutoFlip = true;
                        wasPageRotationSound = false;
                    }
                }
            }
            else
            {
                // Released at an end: this balances the PushFps from the grab, then turns the page
                // if it reached the side opposite to where it was grabbed.
                PopFps();

                if (grabbedPage == PageSideType.Right && rotatedFarToLeft)
                {
                    ProcessChangePage(true);
                    return;
                }

                if (grabbedPage == PageSideType.Left && rotatedFarToRight)
                {
                    ProcessChangePage(false);
                    return;
                }

                // The page settled back where it was grabbed, so the grab ends without a page
                // change; the renderers below still get this final position with no grabbed side.
                grabbedPage = PageSideType.None;
            }
        }

        // Every renderer gets the same rotation value each frame while a page is grabbed.
        foreach (var render in renderers)
        {
            render.SetRotateValue(pageNormRotatingValue, grabbedPage, true);
        }
    }

    // ZombiepediaBookEvents.calculatePagePosition()
    private void CalculatePagePosition()
    {
        if (Rendering)
        {
            return;
        }

        // Высчитываем смещение на одну секунду
        float nonUserNormOffsetPerSec;
        bool playerLostControl;
        // Auto motion is given per second and scaled by the frame time below; player drag is added
        // per frame without scaling.
        CalculateNormNonUserOffset(out nonUserNormOffsetPerSec, out playerLostControl);

        // ... и отдельно высчитываем смещение на текущий кадр
        pageNormRotatingValue += nonUserNormOffsetPerSec * Time.deltaTime;

        // The drag applies only while the pointer is down and auto-flip has not taken over.
        if (grabbedPage != PageSideType.None && nowPointerDown && !playerLostControl)
        {
            // Игрок будет иметь контроль страницы
            wasPageRotationSound = false;

            // Есть проблема с 20 кадрами в секунду: если сильно водить мышью влево/вправо, 
            // могут получиться величины вида 500 и 600 пикселей за кадр, что даст разницу в 100 пикселей
            // усиленную в 25 раз для 20 фпс
            float clamped = Mathf.Clamp(mouseDeltaPx, -300f, 300);

            pageNormRotatingValue += FromPxToNorm(clamped);


            // For example, an average of 300 px/s doubles to 600 and is raised to 800. The minimum
            // of 800 also means the first call after a press sets a usable auto-flip speed.
            lastAvarageSpeedPxPerSec = Mathf.Clamp(GetAverageMouseSpeedPxPerSec() * 2, 800f, 10000f);

            // On the first page the page can lift only to -0.95, so it never passes -0.75 to start
            // auto-flip, and after release it settles back to -1.
            if (grabbedPage == PageSideType.Left && ZombiepediaManager.Instance.FirstPageReached())
            {
                // Hack to play outside animation
                FrontLeftPage.OutsidePageAnimationMode = true;
                pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, -1.0f, -0.95f);
            }
            else if (grabbedPage == PageSideType.Right && ZombiepediaManager.Instance.LastPageReached())
            {
                // Hack to play outside animation
                FrontRightPage.OutsidePageAnimationMode = true;
                // Mirrors the first-page case: on the last page the right page stays between 0.95
                // and 1.
                pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, 0.95f, 1.0f);
            }
            else
            {
                pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, -1.0f, 1.0f);
            }
        }
        else
        {
            // Without player control the value is only kept in range.
            pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, -1.0f, 1.0f);
        }
    }

    private float GetAutoFlipSlowDownMultiplier()
    {
        float multiplier = 1 - Mathf.Abs(pageNormRotatingValue);

        if (multiplier < 1f)
        {
            multiplier = 1f;
        }

        return multiplier;
    }

    // Выставляет playerLostControl в true: пользователь потерял контроль над страницей
    private void AutoFlip(PageSideType rotateToSide, out float nonUserNormOffsetPerSec, out bool playerLostControl)
    {
        if (!wasPageRotationSound)
        {
            // Plays the flip sound once per auto-flip run; wasPageRotationSound stops it repeating
            // every frame.
            wasPageRotationSound = true;
            PlayZombiepediaPageFlipSound();
        }

        // While this is set, CalculatePagePosition ignores the drag even if the pointer is still
        // down.
        playerLostControl = true;

        switch (rotateToSide)
        {
            case PageSideType.Left:
                // At the minimum speed of 800 px/s this is about 4.12 units per second, so
                // crossing the whole range of 2 takes roughly half a second.
                nonUserNormOffsetPerSec = -FromPxToNorm(lastAvarageSpeedPxPerSec);

                // Если это прошло налево, то страницу нужно поправить к правому краю
                // На авто-режиме нормированное смещение будет -1 ... -0.25
                // Функция y = 1 - |X| будет иметь значения (при X від -1 до 0) от 0 до 1
                // Ограничиваюсь до 10х замедления.
                // 1 - x  |  -1 - 100%    0 - 0%
                // 2 - x  |  -1 -  50%    0 -98.3%
                // 3 - x  |  -1 -  33%     -0.25 - 50%         +-2  |  +1
                // 5 - x  |  -1 -  13%     -0.50 - 60%         +-4  |  +3
                // 8 - x  |  -1 -  5%      -0.75 - 73%         +-7  |  +6
                // 10 - x |                -0.90 - 80%         +-9  | +8.5
                if (PageOnLeftSide)
                {
                    nonUserNormOffsetPerSec *= GetAutoFlipSlowDownMultiplier();
                }

                break;

            case PageSideType.Right:
                // Аналогично в другую сторону
                nonUserNormOffsetPerSec = FromPxToNorm(lastAvarageSpeedPxPerSec);

                if (PageOnRightSide)
                {
                    nonUserNormOffsetPerSec *= GetAutoFlipSlowDownMultiplier();
                }

                break;

            default:
                // The callers pass only Left or Right.
                throw new Exception("Invalid type for auto flip: " + rotateToSide);
        }
    }

    // ZombiepediaBookEvents.calculateNormNonUserOffset()
    private void CalculateNormNonUserOffset(out float nonUserNormOffsetPerSec, out bool playerLostControl)
    {
        // For a left grab starting at -1, dragging 60 px gives -1 + 60/194, about -0.69; that is
        // past -0.75, so auto-flip takes the page to the right. After the direction swaps, falling
        // below 0.75 pulls it back left.
        if (grabbedPage == PageSideType.Left)
        {
            if (!inverseAutoFlip && pageNormRotatingValue > -AutoFlipPos)
            {
                AutoFlip(PageSideType.Right, out nonUserNormOffsetPerSec, out playerLostControl);
                return;
            }

            if (inverseAutoFlip && pageNormRotatingValue < AutoFlipPos)
            {
                AutoFlip(PageSideType.Left, out nonUserNormOffsetPerSec, out playerLostControl);
                return;
            }
        }
        else if (grabbedPage == PageSideType.Right)
        {
            // Mirror of the left grab: a right page starts at 1, and auto-flip takes it left once
            // it drops below 0.75.
            if (!inverseAutoFlip && pageNormRotatingValue < AutoFlipPos)
            {
                AutoFlip(PageSideType.Left, out nonUserNormOffsetPerSec, out playerLostControl);
                return;
            }

            if (inverseAutoFlip && pageNormRotatingValue > -AutoFlipPos)
            {
                AutoFlip(PageSideType.Right, out nonUserNormOffsetPerSec, out playerLostControl);
                return;
            }
        }

        // Ниже идет остальной код, влияющий на pageNormRotatingValue за которым игрок может понаблюдать в процессе игры
        playerLostControl = false;

        // Held inside the zone near its own edge, the page moves only with the drag.
        if (nowPointerDown)
        {
            nonUserNormOffsetPerSec = 0f;
            return;
        }

        //  AUTO ROTATION  //
        float multiplier = 1 - Mathf.Abs(pageNormRotatingValue);
        // Released near the edge, the page settles back on its own: 0.5 units per second at an
        // edge, up to 3.5 at the centre. For example, at -0.8 the speed is 3 * 0.2 + 0.5 = 1.1
        // units per second toward -1.
        float value = 3 * multiplier + 0.5f;

        // A value of exactly 0 drifts to the right.
        if (PageOnLeftSide)
        {
            nonUserNormOffsetPerSec = -value;
        }
        else
        {
            nonUserNormOffsetPerSec = value;
        }
    }

    /// <summary>
    /// Zombiepedia navigate to page
    /// </summary>
    public void FlipToPage(int destinationPageId)
    {
        // Clear "Outside page" state
        for (int i = 0; i < renderers.Length; i++)
        {
            // Clears the outside-page mode that CalculatePagePosition sets at the first or last
            // page.
            renderers[i].OutsidePageAnimationMode = false;
        }

        ZombiepediaManager.Instance.NavigateToPage(destinationPageId);
        // Re-renders all six sheets, because the jump can change every visible page.
        StartRender(PageSideType.None);
    }

    // ZombiepediaBookEvents.changePage()
    private void ProcessChangePage(bool forward)
    {
        // Clear "Outside page" state
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].OutsidePageAnimationMode = false;
        }

        // forward is true when the right page was carried to the left. grabbedPage still holds the
        // side here, and StartRender uses it to choose which textures to swap and re-render.
        ZombiepediaManager.Instance.ChangePage(forward);
        StartRender(grabbedPage);
    }

    private void PlayZombiepediaPageFlipSound()
    {
        SoundManager.Instance.PlayZombiepediaPageFlip(false);
    }

    private void OnPointerUp(PointerEventData args)
    {
        // The grab itself stays active until Update sees the page settle at an end.
        nowPointerDown = false;
        samples.Clear();
    }

    private void ResetValuesForNewFlip()
    {
        // Requests a high frame rate for the drag; it is released in Update when the page settles,
        // or by OnDisable or OnDestroy.
        PushFps();
        nowPointerDown = true;
        mouseDeltaPx = 0f;
        // Resets the reference point, so the next Update measures movement from where the press
        // happened.
        mousePosition = Input.mousePosition;
        inverseAutoFlip = false;
        lastAvarageSpeedPxPerSec = 0f;
        wasPageRotationSound = false;
    }

    private void OnPointerDownLeft(PointerEventData args)
    {
        // A new grab is refused during a fast flip, or while a previous grab is still settling.
        if (fastFlip != null)
        {
            return;
        }

        if (grabbedPage != PageSideType.None)
        {
            return;
        }

        ResetValuesForNewFlip();

        // Это страшный код. Но в цитадели так и есть.
        pageNormRotatingValue = -1;
        grabbedPage = PageSideType.Left;
        // Runs once right away, so the drag speed and any first-page clamp take effect before the
        // next frame.
        CalculatePagePosition();

        if (ZombiepediaManager.Instance.FirstPageReached())
        {
            SoundManager.Instance.PlayZombiepediaOutsidePage();
        }
    }

    private void OnPointerDownRight(PointerEventData args)
    {
        if (fastFlip != null)
        {
            return;
        }

        if (grabbedPage != PageSideType.None)
        {
            return;
        }

        ResetValuesForNewFlip();
        // Mirrors OnPointerDownLeft: the right page starts flat on the right side.
        pageNormRotatingValue = 1;
        grabbedPage = PageSideType.Right;
        CalculatePagePosition();

        if (ZombiepediaManager.Instance.LastPageReached())
        {
            SoundManager.Instance.PlayZombiepediaOutsidePage();
        }
    }

    private void CheckNewUnitsBookmark()
    {
        // Runs when the menu opens and again whenever the manager raises NotVisitedUnitsChanged.
        bool haveNotVisitedUnits = ZombiepediaManager.Instance.HaveNotVisitedUnits;

        if (haveNotVisitedUnits)
        {
            // The first time unvisited units exist, the bookmark is shown and a badge is created
            // for it; later calls only show or hide that badge and update its count.
            if (notificationNewUnits == null)
            {
                bookmarkNewPage.gameObject.SetActive(true);
                notificationNewUnits = Instantiate(notificationPrefab);
                notificationNewUnits.Attach(bookmarkNewPage.gameObject, 5f, 5f);
            }

            notificationNewUnits.gameObject.SetActive(true);
            notificationNewUnits.Text = ZombiepediaManager.Instance.NotVisitedUnits.Count.ToString();
        }
        else
        {
            if (notificationNewUnits != null)
            {
                notificationNewUnits.gameObject.SetActive(false);
            }
            else
            {
                // The bookmark button itself is hidden only when no badge has ever been created;
                // once a badge exists, the button stays visible.
                bookmarkNewPage.gameObject.SetActive(false);
            }
        }
    }

    private void OnBookmarkNewPageClick()
    {
        // A negative page from the manager is rejected inside FastFlip.
        FastFlip(ZombiepediaManager.Instance.GetNewUnitPage());
    }

    private void OnBookmarkFirstPageClick()
    {
        FastFlip(0);
    }

    private void OnBookmarkFirstPagePressed()
    {
        // The shadow stays visible only while the first-page bookmark is held; releasing it or
        // moving the pointer off hides it.
        firstPageShadow.gameObject.SetActive(true);
    }

    private void OnBookmarkFirstPageReleased()
    {
        firstPageShadow.gameObject.SetActive(false);
    }

    private void OnBookmarkFristPagePointerExited()
    {
        firstPageShadow.gameObject.SetActive(false);
    }

    private void FastFlip(int newPage)
    {
        // A jump is refused while another jump runs or a page is grabbed.
        if (fastFlip != null || this.grabbedPage != ZombiepediaMenu.PageSideType.None)
        {
            return;
        }

        int oldPage = ZombiepediaManager.Instance.LastPage;
        if (newPage < 0 || newPage == oldPage)
        {
            return;
        }

        // Integer division truncates toward zero. For example, from page 2 to 15 gives 13 / 2 = 6,
        // clamped to 5; from 10 to 0 gives -5.
        int pages = ((newPage - oldPage) / 2);
        pages = Mathf.Clamp(pages, -5, 5);

        this.fastFlip = Instantiate(fastFlipPrefab);
        this.fastFlip.transform.SetParent(pageHolder, false);
        // The count and direction are passed separately. Mathf.Sign returns 1 for zero, so a
        // one-page difference gives count 0 with direction 1.
        this.fastFlip.Init(this, () => { this.fastFlip = null; }, Mathf.Abs(pages), (int) Mathf.Sign(pages), newPage);
    }

    private void PushFps()
    {
        // Requests are keyed by this type's name, so PopFps releases the same entry.
        FpsManager.Instance.PushHighFps(GetType().Name);
    }

    private void PopFps()
    {
        FpsManager.Instance.PopFps(GetType().Name);
    }
}
