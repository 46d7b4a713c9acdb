/*
 * Shows and hides a balloon with a short scale-and-fade animation. ShowAgain activates the object,
 * picks a section from the Selection value and fills the top and bottom texts from localization
 * keys built from BalloonDescId. It raises BalloonTextAppeared after ShowTime. Hide plays the
 * reverse animation, raises BalloonTextDisappeared and deactivates the object. The setter methods
 * fill cost and counter labels in the rage colour.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BalloonAppear : MonoBehaviour {

	/// <summary>
	/// Each value's integer is used as the section index, so inserting a value shifts every later
	/// section.
	/// </summary>
	public enum Selection {		
		Empty,
		Barrel,
        AimZombie,
        WaterBar,
        RageBar,
        FinalWave,
        NoiseBar,
        RageButton,
        Medkit,
        MoraleIcon,
        EliteUnit
	}

    /// <summary>
    /// Initialised with empty delegates so that raising them needs no null check.
    /// </summary>
    public event System.Action BalloonTextAppeared = delegate { };
    public event System.Action BalloonTextDisappeared = delegate { };

    [SerializeField] private TextV2 descTop;
    [SerializeField] private TextV2 descBottom;
	[SerializeField] private SectionSelector selector;
	[SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextV2 textBarrelHireCost;
    [SerializeField] private TextV2 waterBarText;
    [SerializeField] private TextV2 rageBarText;
    [SerializeField] private TextV2 textMinigunRageCost;
    [SerializeField] private CanvasGroup noiseBar;
    [SerializeField] private Image imageFinalWave;

    private bool wasShowed;
    private Selection selection;
    private const float ShowTime = 0.1f;
    private const string TopSuffix = "_top";
    private const string BottomSuffix = "_bottom";

    public string BalloonDescId { get; set; }

    public CanvasGroup NoiseBar
    {
        get { return noiseBar; }
    }

    public Image ImageFinalWave
    {
        get { return imageFinalWave; }
    }

    public bool IsShowed()
	{
		return wasShowed;
	}

	public void ShowAgain(Selection selection)
	{
		// Set even when the object was inactive. IsShowed reports it from then on, and Hide does
		// not clear it.
		wasShowed = true;
		if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        // Starts the coroutine after activation, because a coroutine cannot start on an inactive
        // object.
        StartCoroutine(CoAppear(selection));
        switch (selection)
        {
	        case Selection.WaterBar:
	            // Shows half of MaxWater, for example 50 when MaxWater is 100, in the water
	            // resource's colour.
	            waterBarText.text = (WaterManager.MaxWater/2).ToString();
	            waterBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
	            break;
            case Selection.RageBar:
                break;
        }
	}

	public void Hide()
	{
		StartCoroutine(CoHide());
	}

    private void InitText(TextV2 text, string suffix)
    {
        // Each key is BalloonDescId plus a suffix; for example, an id of barrel looks up
        // barrel_top and barrel_bottom. A missing key hides that text and empties it.
        if (LocalizationManager.Instance.Contains(BalloonDescId + suffix))
        {
            text.gameObject.SetActive(true);
            text.text = LocalizationManager.Instance.Get(BalloonDescId + suffix);
        }
        else
        {
            text.gameObject.SetActive(false);
            text.text = string.Empty;
        }
    }

	private IEnumerator CoAppear(Selection selection)
	{
		// The tweens use SetUpdate(true) and the waits use unscaled time, so the balloon still
		// animates when Time.timeScale is 0.
		canvasGroup.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		canvasGroup.transform.DOScale(new Vector3(1, 1, 1), ShowTime).SetUpdate(true);

		canvasGroup.alpha = 0;
		canvasGroup.DOFade(1.0f, ShowTime).SetUpdate(true);

		selector.ActiveSectionIndex = (int)selection;
        InitText(descTop, TopSuffix);
        InitText(descBottom, BottomSuffix);
        // Waits one ShowTime (0.1 s) so the event fires only after the tweens have finished.
        var delay = Time.unscaledTime + ShowTime;
	    while (Time.unscaledTime <= delay)
        {
            yield return null;
        }

        BalloonTextAppeared();
	}

	private IEnumerator CoHide()
	{
		canvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
		canvasGroup.transform.DOScale(new Vector3(0.75f, 0.75f, 1), ShowTime).SetUpdate(true);

		canvasGroup.alpha = 1f;
		canvasGroup.DOFade(0.0f, ShowTime).SetUpdate(true);

        var delay = Time.unscaledTime + ShowTime;
        while (Time.unscaledTime <= delay)
        {
            yield return null;
	    }

        BalloonTextDisappeared();
        // Deactivation comes after the event, so listeners are notified while the balloon is still
        // active.
        gameObject.SetActive(false);
    }

    public void SetBarrelHireCost(int cost)
    {
        textBarrelHireCost.text = cost.ToString();
        textBarrelHireCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
    }

    public void SetRageBarText(int rage)
    {
        rageBarText.text = rage.ToString();
        rageBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];

    }

    public void SetMinigunRageCost(int cost)
    {
        textMinigunRageCost.text = cost.ToString();
        textMinigunRageCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
    }

}
