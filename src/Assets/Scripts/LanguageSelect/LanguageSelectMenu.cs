/*
 * Shows a scrollable list of language panels and switches the game language when a different one
 * is picked. Awake clears any existing children of the list and sets the header. Init fixes the
 * viewport height and creates the panels one frame later, the first time only. Choosing the
 * current language just closes the menu; choosing another one fades the screen, stores the
 * language and reloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup mainContent;
    [SerializeField]
    private VerticalLayoutGroup itemPanelsParent;
    [SerializeField]
    private ScrollRect scroller;
    [SerializeField]
    private TextV2 headerText;
    [SerializeField]
    private LanguageSelectPanel prefabPanel;
    [SerializeField]
    private RawImage fadeFg;

    private List<LanguageSelectPanel> panels = new List<LanguageSelectPanel>();

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        scroller.gameObject.AddComponent<ScrollRectWatchDog>();

        // Removes any children already placed under the list so that only panels made by
        // CreateItemPanel remain.
        for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
        {
            Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
        }

        headerText.text = "Choose language:";
    }

    public override void Hide()
    {
        // Hides with no animation: the object is deactivated and the hide is reported as finished
        // at once.
        base.Hide();
        gameObject.SetActive(false);
        RaiseHideFinished();
    }

    public void Init()
    {
        scroller.normalizedPosition = new Vector2(0f, 1f);

        var scrollerLayoutGroup = scroller.viewport.GetComponent<LayoutElement>();

        // The count is fixed at 7, so it is always clamped to 5.5 visible rows. Height = 5.5 × 44
        // + 4.5 × 1 = 246.5, where the half row hints that there is more to scroll.
        var numItems = 7.0f;

        if (numItems > 5.5f)
        {
            numItems = 5.5f;
        }

        var newHeight = numItems * LanguageSelectPanel.PanelDefaultHeight + (numItems - 1) * 1f;
        scrollerLayoutGroup.preferredHeight = newHeight;

        // Panels are built only when none exist, so a repeat Init only resets scroll and height.
        if (panels.Count == 0)
        {
            StartCoroutine(CoDelayedInitItems());
        }
    }

    private IEnumerator CoDelayedInitItems()
    {
        // Waits one frame, then checks the count again, so two Init calls in the same frame do not
        // build the list twice.
        yield return null;

        if (panels.Count > 0)
        {
            yield break;
        }

        var currentLang = LocalizationManager.Instance.CurrentLanguageCode;
        var languageCount = 7;
        // Creates panels for enum values 0 to 6 in order and highlights the one that matches the
        // current language.
        for (int i = 0; i < languageCount; i++)
        {
            var lang = (LocalizationManager.LanguageCode) i;
            CreateItemPanel(lang, lang == currentLang);
        }
    }

    private void CreateItemPanel(LocalizationManager.LanguageCode languageCode, bool isHighlighted)
    {
        var panelObj = Instantiate(prefabPanel, itemPanelsParent.transform, false);
        var rectTransform = (RectTransform) panelObj.transform;
        var panel = panelObj;
        panel.Init(languageCode, isHighlighted);
        panel.PanelClicked += OnPanelPressed;
        panels.Add(panel);
    }

    private void OnPanelPressed(LanguageSelectPanel panel)
    {
        // Casts the panel's language code to the Language enum to compare it with the current
        // language and to set it.
        var selectedLanguage = (LocalizationManager.Language) panel.LanguageCode;
        if (LocalizationManager.Instance.CurrentLanguage == selectedLanguage)
        {
            RaiseMenuClosed();
            return;
        }

        AnimateLanguageChange(selectedLanguage);
    }

    private void AnimateLanguageChange(LocalizationManager.Language language)
    {
        Lock();

        mainContent.DOFade(0, 0.1f);
        fadeFg.gameObject.SetActive(true);
        // The language is changed and the scene reloaded only after the overlay is fully opaque.
        fadeFg.DOFade(1, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            LocalizationManager.Instance.CurrentLanguage = language;
            SceneSwitcher.Instance.ReloadScene();
        });
    }
}
