/*
 * Popup that previews a battle deck as up to six unit slots placed beside an arrow position. Awake
 * makes the six slots once and hides the popup whenever the weekly event changes state. Init
 * places the popup and flips it below the arrow if it would overflow the top. It then reads type
 * and level pairs from the deck array into the matching slots. Show and Hide fade a canvas group,
 * and Hide deactivates the object when its fade ends or is killed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BattleDeckMenu : CommonMenu
{
    [SerializeField]
    private BattleDeckMenuUnit unitButtonPrefab;
    [SerializeField]
    private HorizontalLayoutGroup battleDeckGroup;
    [SerializeField]
    private HorizontalLayoutGroup mainContent;
    [SerializeField]
    private Corners corners;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Button closeButton;

    private BattleDeckMenuUnit[] units;

    protected override void Awake()
    {
        base.Awake();

        closeButton.onClick.AddListener(RaiseMenuClosed);

        // The six slots are made once and reused; Init only switches them on or off.
        units = new BattleDeckMenuUnit[6];
        for (int i = 0; i < units.Length; i++)
        {
            units[i] = Instantiate(unitButtonPrefab);
            units[i].transform.SetParent(battleDeckGroup.transform, false);
        }

        // If the event changes state while the popup is open, the popup hides.
        WeeklyEventsManager.Instance.WeeklyEvent.EventStateChanged += delegate (WeeklyEvent.EventStates eventState)
        {
            if (IsShowing)
            {
                Hide();
            }
        };
    }

    public void Init(int[] battleDeckInfo, Vector3 arrowPosition)
    {
        mainContent.transform.localPosition = arrowPosition;
        corners.Init(Corners.CornerType.bottom, mainContent, false, true);
        //if it would be out of bounds - shift and flip corners
        Vector3[] bounds = new Vector3[4];
        RectTransform thisTransform = this.gameObject.transform as RectTransform;
        thisTransform.GetWorldCorners(bounds);
        Vector3[] boundsCorners = new Vector3[4];
        RectTransform cornersTransform = corners.gameObject.transform as RectTransform;
        cornersTransform.GetWorldCorners(boundsCorners);
        if (bounds[1].y < boundsCorners[1].y)
        {
            corners.Init(Corners.CornerType.top, mainContent, false, false);
            mainContent.transform.localPosition = arrowPosition + new Vector3(0, -15f, 0);
        }


        foreach (BattleDeckMenuUnit unit in units)
        {
            unit.gameObject.SetActive(false);
        }

        // Element 0 is skipped, and pair i is type at 2i+1 and level at 2i+2. Length 7 gives
        // (7-1)/2 = 3 pairs at 1–2, 3–4 and 5–6. Pairs that are neither a human person nor a human
        // item leave slot i hidden, so slots stay aligned with pair positions.
        for (int i = 0; i < (battleDeckInfo.Length - 1) / 2; i++)
        {
            if (!UnitsManager.IsHumanPerson((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1]) &&
                !UnitsManager.IsHumanItem((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1]))
            {
                continue;
            }
            units[i].gameObject.SetActive(true);
            units[i].Init((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1], battleDeckInfo[i * 2 + 2]);
        }
    }

    public override void Show()
    {
        base.Show();
        // Alpha is set to 0 first so every show fades in from fully transparent.
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, 0.1f);
    }
    public override void Hide()
    {
        base.Hide();
        // OnKill fires when the tween ends or is killed, so the object is deactivated in either
        // case.
        canvasGroup.DOFade(0, 0.1f).OnKill(()=> 
        {
            gameObject.SetActive(false);
        });
    }    

}
