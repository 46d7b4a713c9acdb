/*
 * Used in campaign battles, it counts down to the final wave and then starts it. A coroutine run
 * on GameController waits until zombies start spawning and reads the spawn start time and
 * final-wave delay. It checks every second until 80 percent of that delay has passed, fades the
 * panel in, and updates a mm:ss timer each second. At zero it fades out, shakes the camera,
 * switches the music, spawns crows, tints the screen, starts the final wave and raises the
 * final-wave event. If the battle ends first, the coroutine is stopped and the panel fades out and
 * deactivates.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

public class FinalWaveUI : MonoBehaviour
{
	public const int TimePercentUntilAppear = 80;

	[SerializeField]
	private TextV2 timer;

	[SerializeField]
	private Crow crowPrefab;
	
	[SerializeField]
	private ColorContainer setsColors;

	private CanvasGroup canvasGroup;
	private GameController gameController;
	private Camera mainCamera;
	private ScreenColorOverlay overlayEffect;
	
	private float startTime;
	private int secondsFromStartToFinalWave;
	private bool isShownFinalWaveOverlay;
	private Color32 finalWaveOverlayColor = new Color32(127, 101, 73, 255);

	private Coroutine coroutineUpdateUI;
	private Tweener tweenerFade;

	/// <summary>
	/// Stays false until spawning has begun. For a 100 second delay it turns true once 80 seconds
	/// have passed since the spawner's start time.
	/// </summary>
	private bool NeedAppear
	{
		get
		{
			if (!gameController.ZombieSpawner.IsSpawning)
			{
				return false;
			}
			float elapsed = Time.fixedTime - startTime;
			return elapsed / secondsFromStartToFinalWave >= (float) TimePercentUntilAppear / 100;
		}
	}
	
	private void Awake()
	{
		// In other modes the object is switched off here, so Start never runs and canvasGroup
		// stays unset.
		if (GameController.Settings.Mode != GameController.Mode.Campaign)
		{
			gameObject.SetActive(false);
			return;
		}

		canvasGroup = GetComponent<CanvasGroup>();
	}

	private void Start()
	{
		canvasGroup.alpha = 0f;
		gameController = GameController.Instance;
		mainCamera = gameController.MainCamera;

		// Set overlay effect.
		overlayEffect = mainCamera.GetComponent<ScreenColorOverlay>();
		overlayEffect.enabled = true;
		// The starting overlay colour is looked up by mission set, as "Set" followed by the set
		// id. ShowScreenOverlay later tweens from this colour.
		overlayEffect.overlayColor = setsColors.GetColor("Set" + GameController.Settings.Mission.SetId);
		overlayEffect.intensity = 1;

		// The coroutine runs on GameController, so OnBattleEnded has to stop it through that same
		// object.
		coroutineUpdateUI = gameController.StartCoroutine(CoUpdateUI());

		gameController.BattleEnded += OnBattleEnded;
	}

	private void OnDestroy()
	{
		if (gameController != null)
		{
			gameController.BattleEnded -= OnBattleEnded;			
		}
	}

	private IEnumerator CoUpdateUI()
	{
		while (!gameController.ZombieSpawner.IsSpawning)
		{
			yield return new WaitForFixedUpdate();
		}

		startTime = gameController.ZombieSpawner.StartTime;
		secondsFromStartToFinalWave = gameController.ZombieSpawner.SecondsFromStartToFinalWave;

		// This checks once per second, so the panel can appear up to about a second after the 80
		// percent mark.
		while (!NeedAppear)
		{
			yield return new WaitForSeconds(1);
		}
		tweenerFade = canvasGroup.DOFade(1f, 0.3f)
			.OnKill(() => { tweenerFade = null; });

		while (true)
		{
			float elapsed = Time.fixedTime - startTime;
			UpdateUI(elapsed, secondsFromStartToFinalWave);
			
			if (elapsed >= secondsFromStartToFinalWave)
			{
				break;
			}
			
			yield return new WaitForSeconds(1);
		}
		
		// The final-wave flag is set only when mission stats exist.
		if (Analytics.Instance.CurrentMissionStats != null)
		{
			Analytics.Instance.CurrentMissionStats.IsFinalWave = true;
		}

		tweenerFade = canvasGroup.DOFade(0f, 0.3f)
			.OnKill(() => { tweenerFade = null; });
		
		// Hit ground effect.
		gameController.CameraController.ShakeOnGroundHit(6f);

		// Music
		SoundManager.Instance.FinalWave();
		AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.FinalWave);
		SoundManager.Instance.PlayFinalWaveStart();

		// Perform Final Wave
		SpawnCrows();
		ShowScreenOverlay();
		GameController.Instance.InitFinalWave();
		Events.Instance.RaiseFinalWaveBegin();
	}

	private void UpdateUI(float elapsed, float total)
	{
		float part = elapsed / total;
		if (part >= 1)
			part = 1;

		float leftTime = total - elapsed;
		// The remaining time is rounded to the nearest second and never goes below zero. For
		// example, 61.4 seconds left shows "01:01" and -0.3 shows "00:00".
		int sec = (int) (leftTime + 0.5f);

		if (sec < 0)
			sec = 0;

		int min = sec / 60;
		sec = sec % 60;
		timer.text = string.Format("{0:00}:{1:00}", min, sec);
	}

	private void SpawnCrows()
	{
		int cnt = 10;
		Vector3 mainTransformPosition = mainCamera.transform.position;
		mainTransformPosition.z = 0f;
		// This gives the camera's horizontal half-extent in world units. The crows are placed past
		// it, 20 to 69 units beyond the right edge of the view and from -20 to 139 units
		// vertically off the camera centre (integer Random.Range excludes the maximum).
		float cameraWidth = mainCamera.pixelWidth * mainCamera.orthographicSize / Screen.height;
		for (int i = 0; i < cnt; ++i)
		{
			Crow crow = Instantiate(crowPrefab) as Crow;
			Vector3 pos = mainTransformPosition + new Vector3(cameraWidth + 20 + Random.Range(0, 50),
				                      Random.Range(-20, 140), 0);
			crow.transform.position = pos;
		}
	}

	private void ShowScreenOverlay()
	{
		// The guard makes the one-second colour tween run only once, even if this is called again.
		if (isShownFinalWaveOverlay)
		{
			return;
		}

		isShownFinalWaveOverlay = true;

		DOTween.To(() => overlayEffect.overlayColor, i => overlayEffect.overlayColor = i,
			finalWaveOverlayColor, 1f);
	}

	private void OnBattleEnded()
	{
		if (tweenerFade != null)
		{
			// An unfinished fade is killed so it cannot fight the closing fade below.
			tweenerFade.Kill();
		}
		gameController.StopCoroutine(coroutineUpdateUI);
		canvasGroup.DOFade(0f, 0.5f)
			.OnComplete(() => gameObject.SetActive(false));
	}
}
