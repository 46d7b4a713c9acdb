/*
 * Plays the opening of an assistant pack. On Show, the background fades in while the closed case
 * rises, drops and scales toward the opened case's position; when that tween sequence completes,
 * the closed image is swapped for the animator playing "CaseOpen". The animator's event handler
 * then saves user data, spawns a money explosion and fades the case. If an unopened "shop_box1"
 * pack remains, it consumes one and animates the chest place. The fullscreen close button is
 * ignored until the chest place reports all chests opened; after that, rewards are sent and the
 * canvas fades out once, guarded by isClosingMenu.
 */
using DG.Tweening;
using SaveGame;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AssistantPackOpenMenu : CommonMenu
{
	/// <summary>
	/// Shared by the background fades, the first rise of the closed case and the closing canvas
	/// fade.
	/// </summary>
	private const float FadeDuration = 0.25f;

	[SerializeField] private Image background;
	[SerializeField] private Image backgroundGradient;
	[SerializeField] private Image imageClosedCase;
	[SerializeField] private Animator animatorOpenedCase;
	[SerializeField] private ChestPlace chestPlace;
	[SerializeField] private FlyingMoneyExplosion prefabExplosion;

	private Vector3 imageCaseInitialPos;
	private bool allChestsOpened;
	private bool isClosingMenu;
	private AnimationEventHandler animatorOpenedCaseHandler;

	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);

		// Cached once so each Animate run can put the closed case back at its start after the
		// previous run moved and scaled it.
		imageCaseInitialPos = imageClosedCase.transform.localPosition;
		animatorOpenedCaseHandler = animatorOpenedCase.GetComponent<AnimationEventHandler>();
	}

	public override void Show()
	{
		base.Show();
		// Alpha goes back to 1 because the previous DoCloseMenu faded the canvas group to 0.
		GetComponent<CanvasGroup>().alpha = 1;

		// Reset on every Show so a reopened menu waits for its chests again and can close again.
		allChestsOpened = false;
		isClosingMenu = false;
		Animate();
	}

	public override void Hide()
	{
		base.Hide();

		gameObject.SetActive(false);
		RaiseHideFinished();
	}

	private void OnEnable()
	{
		chestPlace.AllChestsOpened += OnAllChestsOpened;
		animatorOpenedCaseHandler.AnimationEvent += OnOpenCaseAnimationFinished;
	}

	private void OnDisable()
	{
		if (chestPlace != null)
		{
			chestPlace.AllChestsOpened -= OnAllChestsOpened;
		}

		animatorOpenedCaseHandler.AnimationEvent -= OnOpenCaseAnimationFinished;
	}

	private void Animate()
	{
		Color32 color = new Color32(255, 255, 255, 0);
		background.color = color;
		backgroundGradient.color = color;

		imageClosedCase.gameObject.SetActive(true);
		imageClosedCase.transform.localPosition = imageCaseInitialPos;
		imageClosedCase.transform.localScale = Vector3.one;

		animatorOpenedCase.gameObject.SetActive(false);
		animatorOpenedCase.GetComponent<Image>().color = Color.white;

		FpsManager.Instance.PushHighFps(GetType().Name + "_Animate");

		// The case rises 120 units for 0.25 s, then falls for 0.2 s to 80 units above the opened
		// case, ending at 0.45 s together with the scale to 2 and the X move. The fall sound fires
		// at 0.4 s, just before landing. The high-FPS request pushed above is popped when the
		// sequence is killed.
		DOTween.Sequence()
			.Append(imageClosedCase.transform.DOLocalMoveY(imageCaseInitialPos.y + 120, FadeDuration).SetEase(Ease.OutQuad))
			.Append(imageClosedCase.transform.DOLocalMoveY(animatorOpenedCase.transform.localPosition.y + 80, 0.2f).SetEase(Ease.InQuad))
			.InsertCallback(0.4f, () => SoundManager.Instance.PlayChestFall())
			.Insert(0f, imageClosedCase.transform.DOScale(2, 0.45f))
			.Insert(0f, imageClosedCase.transform.DOLocalMoveX(animatorOpenedCase.transform.localPosition.x, 0.45f))
			.Insert(0f, background.DOFade(1, FadeDuration))
			.Insert(0f, backgroundGradient.DOFade(1, FadeDuration))
			.OnComplete(OnSequenceCompleted)
			.OnKill(() => FpsManager.Instance.PopFps(GetType().Name + "_Animate"));
	}

	private void OnSequenceCompleted()
	{
		imageClosedCase.gameObject.SetActive(false);
		animatorOpenedCase.gameObject.SetActive(true);
		animatorOpenedCase.Play("CaseOpen", 0, 0);
	}

	private void OnOpenCaseAnimationFinished()
	{
		// The save runs before CoAnimateChestPlace decrements the unopened pack count 0.1 s later.
		SaveGameService.Instance.SaveUserData("AssistantPackOpenMenu.CoPlayAnimations", SaveGameService.SaveMode.LocalAndServer, false);
		PlayExplosion();
		StartCoroutine(CoAnimateChestPlace());
		StartCoroutine(CoFadeCase());
	}

	private void PlayExplosion()
	{
		var instance = Instantiate(prefabExplosion);
		instance.gameObject.SetActive(true);
		instance.transform.SetParent(transform, false);
		instance.transform.localPosition = new Vector3(0, -110, 0);
	}

	private IEnumerator CoAnimateChestPlace()
	{
		yield return new WaitForSeconds(0.1f);

		// With no unopened pack left, nothing is decremented and the chest place is not shown.
		if (Shop.Instance.GetUnopenedAssistantPacksCount("shop_box1") > 0)
		{
			Shop.Instance.AddUnopenedPack("shop_box1", -1);
			chestPlace.gameObject.SetActive(true);
			chestPlace.Animate();
		}
	}

	private IEnumerator CoFadeCase()
	{
		yield return new WaitForSeconds(0.3f);

		animatorOpenedCase.GetComponent<Image>().DOFade(0.4f, 0.3f);
	}

	private void OnAllChestsOpened()
	{
		allChestsOpened = true;
	}

	private void OnFullscreenCloseButtonClicked()
	{
		if (allChestsOpened)
		{
			DoCloseMenu();
		}
	}

	private void DoCloseMenu()
	{
		// Repeated close clicks during the fade are ignored, so rewards are sent at most once per
		// Show.
		if (isClosingMenu) return;
		isClosingMenu = true;

		chestPlace.SendAllRewards();

		GetComponent<CanvasGroup>().DOFade(0, FadeDuration)
			.SetDelay(0.1f)
			.OnComplete(RaiseMenuClosed);
	}
}
