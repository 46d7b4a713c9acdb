/*
 * Creates and drives the KTPlay component: it builds a persistent GameObject that holds KTPlay and
 * a starter, and CompleteInitialization then records the SDK state and registers its callbacks.
 * The KTPlay login follows Game Center authentication through a queue of login and logout
 * operations, which runs one at a time and waits while KTPlay reports itself disabled. A show
 * request may first open the Game Center login UI and may wait for KTPlay to become enabled. While
 * the view is open, map cameras and music are off; they come back after a one-second realtime
 * delay, which also grants rewards collected meanwhile. A scene load forces the view to quit and
 * clears pending work, ReActivate undoes that, and rewards and two flags persist through the
 * server saver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Leaderboards;
using UnityEngine;

public class KTPlayManager : SaveGame.ISaveable
{

	/// <summary>
	/// Created eagerly; the private constructor below makes this the only instance.
	/// </summary>
	static KTPlayManager instance = new KTPlayManager();

	private KTPlay ktpComponent;

	/// <summary>
	/// Set when TryShow finds Game Center authenticated; apart from OnLoad, nothing here resets it,
	/// and it is saved to the server.
	/// </summary>
	private bool wasSuccessLoginBeforeShow = false;

	/// <summary>
	/// Handle of the CoDelayedDisappear coroutine on Game.Instance; non-null means cameras and
	/// music are still waiting to be restored.
	/// </summary>
	private Coroutine delayedDisappear = null;

	/// <summary>
	/// Each entry is one reward batch built by RewardsDelegate as "typeId value;" pairs and later
	/// parsed by QuestReward.Parse in GiveReward.
	/// </summary>
	private List<string> rewards = new List<string>();

	private KTPlayManager()
	{
	}

	public static KTPlayManager Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// These two flags record work put off while KTPlay is disabled; OnAvailabilityChanged replays
	/// it once KTPlay becomes enabled.
	/// </summary>
	private bool TryShowAfterBecomeEnabled { get; set; }
	private bool ProcessLogInOutAfterBecomeAvailable { get; set; }
	/// <summary>
	/// Seeded from the SDK in CompleteInitialization, then changed only by callbacks; handlers
	/// compare against them to drop repeated notifications.
	/// </summary>
	private bool NowKTPlayEnabled { get; set; }
	private bool NowKTPlayShowing { get; set; }
	/// <summary>
	/// Set only when StartForceQuit dismisses an open view; it blocks new shows and the camera and
	/// music handling until ReActivate clears it.
	/// </summary>
	private bool ForceQuit { get; set; }
	/// <summary>
	/// Starts false, so notifications stay off until ReActivate sets it.
	/// </summary>
	private bool RequirePopups { get; set; }

	/// <summary>
	/// Stays false until an OnDidAppear skips the direct profile update; after that,
	/// OnLoginStatusChange pushes the Game Center alias on every login.
	/// </summary>
	private bool CanUpdateProfileOnLogin { get; set; }

	public bool ObjectInstantiated { get { return ktpComponent != null; } }
	public bool NowKTPLayIsLoggedIn { get; private set; }

	public bool WasSuccessLoginBeforeShow
	{
		get
		{
			return wasSuccessLoginBeforeShow;
		}
	}

	public event Action ActivityNotificationChanged = delegate { };

	public bool NeedActivityNotification { get; private set; }

	/// <summary>
	/// Equal counts unlock: with 10 stars earned and an unlock value of 10, the result is true.
	/// </summary>
	public bool IsFeatureAvailable
	{
		get
		{
			int nowStars = MissionsStorage.Instance.GetTotalEarnedStars();
			int ktplayUnlockStars = WebConfigParams.Instance.KTPlayUnlockStars;
			return nowStars >= ktplayUnlockStars;
		}
	}

	/// <summary>
	/// True only when the leaderboard service is Game Center; on any other backend, instantiation
	/// and show requests do nothing.
	/// </summary>
	public bool SupportedEnviroment
	{
		get
		{
			bool r = false;
            r = true;

			if (r && !LeaderboardService.Instance.IsGameCenter)
			{
				return false;
			}

			return r;
		}
	}

	public static void Log(string msg, bool warn = false)
	{
		if (warn)
		{
			Debug.LogWarning(string.Format("KTPlay WARNING: {0}", msg));
		}
		else
		{
			Debug.Log(string.Format("KTPlay: {0}", msg));
		}
	}

	public void TryInstantiateKTplayObject( bool showLoginOnInitialization)
	{
		if (!SupportedEnviroment)
		{
			return;
		}

		if ( ObjectInstantiated)
		{
			Log("Instantiating. Already have ktplay object");
			return;
		}

		if (Game.Instance == null)
		{
			Log("Instantiating. Game instance == null", true);
			return;
		}

		// Notifications start disabled; only UpdatePopupsEnabled turns them on, and only when
		// popups are required and Game Center is authenticated.
		KTPlay.SetNotificationEnabled(false);

		var obj = new GameObject("KTPlay");
		// Keeping the object inactive while components are added means their Unity startup
		// callbacks run only at SetActive(true), after the starter has received its argument.
		obj.gameObject.SetActive(false);
		// The object survives scene switches; a scene load instead triggers StartForceQuit through
		// OnBeforeSceneLoad.
		UnityEngine.Object.DontDestroyOnLoad(obj);

		// first part: ktplay methods
		ktpComponent = obj.AddComponent<KTPlay>();

		// second part: requesting object
		KTPlayStarter starter = obj.AddComponent<KTPlayStarter>();
		starter.Init( showLoginOnInitialization);

		obj.gameObject.SetActive(true);
	}

	public void CompleteInitialization()
	{

		Log("CompleteInitialization()");
		NowKTPlayEnabled = KTPlay.IsEnabled();
		NowKTPlayShowing = KTPlay.IsShowing();
		NowKTPLayIsLoggedIn = KTAccountManager.isLoggedIn();

		SceneSwitcher.Instance.BeforeSceneLoad += OnBeforeSceneLoad;
		KTAccountManager.SetLoginStatusChangeDelegate(OnLoginStatusChange);
		KTPlay.SetViewDidAppearDelegate(OnDidAppear);
		KTPlay.SetViewDidDisappearDelegate(OnDidDisAppear);
		KTPlay.SetAvailabilityChangedDelegate(OnAvailabilityChanged);
		KTPlay.SetDidDispatchRewardsDelegate(RewardsDelegate);
		KTPlay.SetActivityStatusChangedDelegate(OnActivityStatusChaged);

		// Running the handler once by hand matches the KTPlay login to the current Game Center
		// state before later changes arrive through the event.
		GC_OnAuthenticationChanged();
		LeaderboardService.Instance.AuthenticationChanged += GC_OnAuthenticationChanged;
	}

	public void RequestShow()
	{
		if (!SupportedEnviroment)
		{
			Log("RequestShow. SupportedEnviroment = false. Return.");
			return;
		}

		if (NowKTPlayShowing)
		{
			Log("RequestShow. NowKTPlayShowing = true. Return.");
			return;
		}

		// Without the object, the show is handed to instantiation with showLoginOnInitialization
		// set to true.
		if (ObjectInstantiated)
		{
			Log("RequestShow. ObjectInstantiated.");

			ShowLoginUIAfterInitialization();
		}
		else
		{
			Log("RequestShow. Instatiating object.");

			TryInstantiateKTplayObject( true);
		}
	}

	public void ShowLoginUIAfterInitialization()
	{
		Log("ShowLoginUIAfterInitialization()");
		// The Game Center login UI is offered only if the player is not authenticated and a login
		// view exists; TryShowOrWaitForBecomeAvailable is passed as the continuation.
		if (!LeaderboardService.Instance.IsAuthenticated && LeaderboardService.Instance.GameCenterHasLoginView)
		{
			Log("ShowLoginUIAfterInitialization. Requesting authenticate with GameCenter UI.");
			LeaderboardService.Instance.AuthenticateWithUI(TryShowOrWaitForBecomeAvailable);
		}
		else
		{
			TryShowOrWaitForBecomeAvailable();
		}
	}

	private void TryShowOrWaitForBecomeAvailable()
	{
		if (!NowKTPlayEnabled)
		{
			Log("TryShowOrWaitForBecomeAvailable(). Now ktplay is not enabled, waiting.");
			// OnAvailabilityChanged calls TryShow when KTPlay becomes enabled.
			TryShowAfterBecomeEnabled = true;
			return;
		}

		if (ForceQuit)
		{
			Log("TryShowOrWaitForBecomeAvailable(). ForceQuit = true. Return.", true);
			return;
		}

		TryShow();
	}

	private void OnAvailabilityChanged(bool isEnabled)
	{
		// A disagreement with the SDK is only logged; the value passed in is the one used.
		if (isEnabled != KTPlay.IsEnabled())
		{
			Log("OnAvailabilityChanged. Detected isEnabled (" + isEnabled + ") != KTPlay.IsEnabled()", true);
		}

		// Repeating the current value returns early, so deferred work is not replayed twice.
		if (isEnabled == NowKTPlayEnabled)
		{
			Log("OnAvailabilityChanged. Detected isEnabled (" + isEnabled + ") == NowKTPlayEnabled", true);
			return;
		}

		NowKTPlayEnabled = isEnabled;
		Log("OnAvailabilityChanged. NowKTPlayEnabled become: " + NowKTPlayEnabled);

		if (isEnabled)
		{
			// Queued logins and logouts run before the deferred show.
			if (ProcessLogInOutAfterBecomeAvailable)
			{
				Log("OnAvailabilityChanged. Now enabled and waiting for process LogInOut operations");
				NextLogInOutOperation();
			}
			if (TryShowAfterBecomeEnabled)
			{
				Log("OnAvailabilityChanged. Now enabled and waiting for try to show");
				TryShow();
			}
		}
	}

	private void TryShow()
	{
		// The wait flag is cleared first, so a later enable does not trigger a second show.
		TryShowAfterBecomeEnabled = false;
		if (NowKTPlayShowing)
		{
			Log("TryShow. NowKTPlayShowing = true. Return.");
			return;
		}
		if (LeaderboardService.Instance.IsAuthenticated)
		{
			Log("TryShow. KTPlayConditions.GC_Authenticated = true.");
			wasSuccessLoginBeforeShow = true;
		}
		else
		{
			// Not authenticated while a Game Center login view exists cancels the show; without a
			// login view, KTPlay is shown anyway.
			if (LeaderboardService.Instance.GameCenterHasLoginView)
			{
				Log("TryShow. Canceled: Not authenticated in GC but Login view exists.");
				return;
			}
			else
			{
				Log("TryShow. Has not Login view while TryShow, showing ktp...");
			}
		}

		Log("TryShow. Call KTPlay.Show()");
		KTPlay.Show();
	}

	private void OnLoginStatusChange(bool isLoggedIn, KTUser user)
	{
		// Unchanged status is ignored, which also keeps the queue from advancing on duplicate
		// callbacks.
		if (NowKTPLayIsLoggedIn == isLoggedIn)
		{
			Log("OnLoginStatusChange. NowKTPLayIsLoggedIn already = " + NowKTPLayIsLoggedIn + ". Return.", true);
			return;
		}

		NowKTPLayIsLoggedIn = isLoggedIn;
		Log("OnLoginStatusChange. NowKTPLayIsLoggedIn = " + NowKTPLayIsLoggedIn);

		if (isLoggedIn && LeaderboardService.Instance.IsAuthenticated && CanUpdateProfileOnLogin)
		{
			string name = LeaderboardService.Instance.GameCenterPlayerAlias;
			Log("OnLoginStatusChange. KTAccountManager.UpdateProfile: " + name);
			KTAccountManager.UpdateProfile(name, null, 0, OnProfileUpdated);
		}

		// A real status change completes the operation at the head of the queue. CallLogin and
		// CallLogout leave it there while the SDK works, so the queue advances here.
		if (logInOutOperations.Count > 0)
		{
			logInOutOperations.Dequeue();
		}

		if (logInOutOperations.Count > 0)
		{
			NextLogInOutOperation();
		}
	}

	private enum LogInOutOperation
	{
		None,
		Login,
		Logout
	}
	/// <summary>
	/// The head is the operation in progress or the next one to run; only an empty queue starts
	/// processing directly, otherwise callbacks move it along.
	/// </summary>
	private Queue<LogInOutOperation> logInOutOperations = new Queue<LogInOutOperation>();

	private void Login()
	{
		var before = logInOutOperations.Count < 1;
		Log("Login(). Enqueue LogInOutOperation.Login");
		logInOutOperations.Enqueue(LogInOutOperation.Login);

		// If the queue already held items, processing is in progress and will reach this entry.
		if (before)
		{
			NextLogInOutOperation();
		}
	}

	private void Logout(bool relogin)
	{
		var before = logInOutOperations.Count < 1;

		Log("Logout(). Enqueue LogInOutOperation.Logout");
		logInOutOperations.Enqueue(LogInOutOperation.Logout);

		// Logging out and then in again switches the KTPlay account to the current Game Center
		// player.
		if (relogin)
		{
			Log("Logout(). Enqueue LogInOutOperation.Login (need relogin)");
			logInOutOperations.Enqueue(LogInOutOperation.Login);
		}

		if (before)
		{
			NextLogInOutOperation();
		}
	}

	private void NextLogInOutOperation()
	{
		Log("NextLogInOut. Queue count: " + logInOutOperations.Count);
		if (!NowKTPlayEnabled)
		{
			// wait for become available
			Log("NextLogInOut. ProcessLogInOutAfterBecomeAvailable");
			ProcessLogInOutAfterBecomeAvailable = true;
			return;
		}
		ProcessLogInOutAfterBecomeAvailable = false;
		// Each call returns true when it started an SDK request; the loop then stops with that
		// operation still at the head. False means nothing was needed, so it is dropped and the
		// next is tried. Example: queue [Logout, Login] while logged in starts the logout and
		// returns; the status change dequeues it and runs the Login.
		while (logInOutOperations.Count > 0)
		{
			var next = logInOutOperations.Peek();

			var operationProcessed = false;
			switch (next)
			{
				case LogInOutOperation.Login:
					operationProcessed = CallLogin();
					break;
				case LogInOutOperation.Logout:
					operationProcessed = CallLogout();
					break;
				default:
					// None is never enqueued, so reaching this means the queue holds an unexpected
					// value.
					throw new Exception("Invalid operation for KTPlay NextLogInOutOperation(): " + next);
			}

			if (operationProcessed)
			{
				return;
			}

			logInOutOperations.Dequeue();
		}
	}

	private bool CallLogin()
	{
		if (NowKTPLayIsLoggedIn)
		{
			Log("CallLogin(). NowKTPLayIsLoggedIn = true; Return.");
			return false;
		}

		// Without Game Center authentication there is no player id, so the Login is skipped and
		// dequeued.
		if (!LeaderboardService.Instance.IsAuthenticated)
		{
			Log("CallLogin(). LeaderboardService.Instance.IsAuthenticated = false; Return.");
			return false;
		}

		Log("CallLogin(). KTAccountManager.LoginWithGameUser: " + LeaderboardService.Instance.GameCenterPlayerId);
		// The Game Center player id serves as the KTPlay game user id.
		KTAccountManager.LoginWithGameUser(LeaderboardService.Instance.GameCenterPlayerId, OnLoginByGameCenter);

		return true;
	}

	private bool CallLogout()
	{
		if (!NowKTPLayIsLoggedIn)
		{
			Log("CallLogout(). KTPlayConditions. NowKTPLayIsLoggedIn = false; Return.");
			return false;
		}

		Log("CallLogout(). KTAccountManager.Logout()");
		KTAccountManager.Logout();

		return true;
	}

	private void OnLoginByGameCenter(KTUser user, KTError error)
	{
		// On success the queue is advanced by OnLoginStatusChange, not here.
		if (error == null)
		{
			Log("OnLoginByGameCenter(). Succeess");
		}
		else
		{
			Log("OnLoginByGameCenter(). Error: " + error.code + " " + error.description, true);

			// On failure no status change follows, so the failed Login is removed here and the
			// rest of the queue continues.
			if (logInOutOperations.Count > 0)
			{
				logInOutOperations.Dequeue();
			}

			if (logInOutOperations.Count > 0)
			{
				NextLogInOutOperation();
			}
		}
	}

	private void OnDidAppear()
	{
		if (NowKTPlayShowing)
		{
			Log("OnDidAppear(): already showing. Return.");
			return;
		}

		Log("OnDidAppear()");
		NowKTPlayShowing = true;

		if (ForceQuit)
		{
			Log("OnDidAppear(). ForceQuit = true. Return.", true);
			return;
		}

		// The view was reopened within the disappear delay: cancelling the restore leaves cameras
		// and music off, as they already are.
		if (delayedDisappear != null)
		{
			Log("OnDidAppear(). Now need to stop CoDelayedDisappear.");

			Game.Instance.StopCoroutine(delayedDisappear);
			delayedDisappear = null;
			return;
		}

		Log("OnDidAppear(). Haven't CoDelayedDisappear, toggle cameras false");
		ToggleCameras(false);
		AudioPlayer.Instance.PauseMusic();
		// A direct profile update happens only while CanUpdateProfileOnLogin is still false;
		// otherwise the flag is set and later logins do the update.
		if (NowKTPLayIsLoggedIn && LeaderboardService.Instance.IsAuthenticated && !CanUpdateProfileOnLogin)
		{
			string name = LeaderboardService.Instance.GameCenterPlayerAlias; 
			Log("OnLoginStatusChange. KTAccountManager.UpdateProfile: " + name);
			KTAccountManager.UpdateProfile(name, null, 0, OnProfileUpdated);
		}
		else
		{
			CanUpdateProfileOnLogin = true;
		}
	}

    private void OnDidDisAppear()
	{
		if (!NowKTPlayShowing)
		{
			Log("OnDidDisAppear(): already not showing. Return.");
			return;
		}

		Log("OnDidDisAppear()");
		NowKTPlayShowing = false;

		if (ForceQuit)
		{
			Log("OnDidDisAppear(): ForceQuit = true. Return.");
			return;
		}

		// Restoring after a one-second realtime wait, unaffected by timeScale, lets a quick reopen
		// cancel it in OnDidAppear.
		DelayedDisappear(1f);
	}

	private void UpdatePopupsEnabled()
	{
		if (!ObjectInstantiated)
		{
			return;
		}

		bool require = RequirePopups;
		bool authenticated = LeaderboardService.Instance.IsAuthenticated;
		// Both are needed: for example, popups required but not authenticated gives false.
		bool popupsEnabled = require && authenticated;

		Log("UpdateNotificationEnabled(). Require: " + require + "; authenticated: " + authenticated + "; Result: " + popupsEnabled);

		KTPlay.SetNotificationEnabled(popupsEnabled);
	}

	private void ToggleCameras(bool isOn)
	{
		if (MapController.Instance == null)
		{
			return;
		}
		// The black camera covers the screen while the main and GUI cameras are off, and is turned
		// off again when they return.
		MapController.Instance.BlackCamera.gameObject.SetActive(!isOn);
		MapController.Instance.BlackCamera.enabled = !isOn;
		MapController.Instance.MainCamera.enabled = isOn;
		MapController.Instance.GuiCamera.enabled = isOn;
	}

	private void OnProfileUpdated(bool isSuccess, KTUser user, KTError error)
	{
		if (isSuccess)
		{
			Log("OnProfileUpdated(). Success. User: " + user.nickname + " " + user.userId + " " + user.snsUserId);
		}
		else
		{
			if (error == null)
			{
				Log("OnProfileUpdated(). Error is NULL", true);
			}
			else
			{
				var message = "OnPrfofileUpdated(). Error code: " + error.code + "; Error description: " + error.description;
				Log(message, true);
			}
		}
	}

	private void GC_OnAuthenticationChanged()
	{
		if (!ObjectInstantiated)
		{
			return;
		}

		bool authenticated = LeaderboardService.Instance.IsAuthenticated;
		Log("GC_OnAuthenticationChanged(). Authenticated: " + authenticated + " NowKTPLayIsLoggedIn: " + NowKTPLayIsLoggedIn);
		UpdatePopupsEnabled();

		// Already logged in means the account may belong to a previous player, so it logs out and
		// logs in again; not logged in only needs a login.
		if (authenticated)
		{
			if (NowKTPLayIsLoggedIn)
			{
				Log("GC_OnAuthenticationChanged(). Need relogin");
				Logout(relogin: true);
			}
			else
			{
				Log("GC_OnAuthenticationChanged(). Need login");

				Login();
			}
		}
		else
		{
			// Losing authentication closes an open view before logging out.
			if (NowKTPlayShowing)
			{
				Log("GC_OnAuthenticationChanged(). authenticated = false. While Showing. KTPlay.Dismiss().");
				KTPlay.Dismiss();
			}

			Log("GC_OnAuthenticationChanged(). Need logout");
			Logout(relogin: false);
		}
	}

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		// Only the server saver is used; these keys must match those in OnLoad.
		saverServer.SaveItem("KTPlayManager.rewards", JArray.FromObject(rewards));
		saverServer.SaveItem("KTPlayManager.wasSuccessLoginBeforeShow", wasSuccessLoginBeforeShow);
		saverServer.SaveItem("KTPlayManager.NeedActivityNotification", NeedActivityNotification);
	}

    public void CleanupBeforeOnLoad()
	{
		rewards.Clear();
	}

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		// The list is replaced only when the key exists; otherwise it stays as CleanupBeforeOnLoad
		// left it, empty. Missing flags default to false.
		JArray rewardsArray = loaderServer.LoadItem("KTPlayManager.rewards", (JArray)null);
		if (rewardsArray != null)
		{
			rewards = rewardsArray.ToObject<List<string>>();
		}
		wasSuccessLoginBeforeShow = loaderServer.LoadItem("KTPlayManager.wasSuccessLoginBeforeShow", false);
		NeedActivityNotification = loaderServer.LoadItem("KTPlayManager.NeedActivityNotification", false);
	}

	private void RewardsDelegate(KTPlayReward ktplayReward)
	{
		string msg = string.Format("RewardsDelegate(). gameUserId: {0}; ktUserId: {1}; messageId: {2}; ",
		                           ktplayReward.gameUserId,
		                           ktplayReward.ktUserId,
		                           ktplayReward.messageId
		                          );

		var builder = new StringBuilder();
		// Two items with typeId A value 5 and typeId B value 2 give the string "A 5;B 2;".
		for (int i = 0; i < ktplayReward.items.Count; i++)
		{
			KTPlayRewardsItem item = (KTPlayRewardsItem)ktplayReward.items[i];
			builder.Append(item.typeId);
			builder.Append(" ");
			builder.Append(item.value);
			builder.Append(";");
		}

		string rewardString = builder.ToString();

		Log(msg + "Reward string: " + rewardString);

		// Rewards are only stored here; GiveReward grants them once the view has closed.
		rewards.Add(rewardString);
	}

	private void DelayedDisappear(float delaySeconds)
	{
		delayedDisappear = Game.Instance.StartCoroutine(CoDelayedDisappear(delaySeconds));
	}

	private IEnumerator CoDelayedDisappear(float delaySeconds)
	{
		yield return new WaitForSecondsRealtime(delaySeconds);
		Log("CoDelayedDisappear(). Wait complete.");
		ToggleCameras(true);
		AudioPlayer.Instance.ResumeMusic();
		GiveReward();
		// Clearing the handle tells OnDidAppear and StartForceQuit that no restore is pending.
		delayedDisappear = null;
	}

	private void OnActivityStatusChaged(bool hasActivityStatus)
	{
		Log("OnActivityStatusChaged(). Activity: " + hasActivityStatus);
		// The event fires only on a real change; the value persists through OnSave.
		if (NeedActivityNotification == hasActivityStatus)
		{
			Log("OnActivityStatusChaged(). NeedActivityChangedNotification already = " + NeedActivityNotification + ". Return.", true);
			return;
		}

		NeedActivityNotification = hasActivityStatus;

		ActivityNotificationChanged();
	}

	void GiveReward()
	{
		Log("GiveReward(); Rewards count: " + rewards.Count);
		if (rewards.Count < 1)
		{
			return;
		}

		var res = new QuestReward();
		foreach (var r in rewards)
		{
			// Every stored batch is added into one QuestReward, so one grant and one animation
			// cover them all.
			res += QuestReward.Parse(r);
		}

		Vector3 pos = MenuManager.Instance.BottomButtonsPanel.KTPlayButton.transform.position;
		res.Give(animate: true);
		Game.Instance.FlyingRewardAnimator.AnimateReward(res,
			(RewardType rewardType, FlyingRewardAnimator.Positions positions) =>
			{
				// The fly-in animation starts from the position of the KTPlay button.
				positions.StartPosition = new FlyingMoney.AnimPosition(pos, null);
			},
			null, FlyingMoney.Options.None, null, false);

		// Clearing after granting keeps batches from being granted twice.
		rewards.Clear();
	}

	private void OnBeforeSceneLoad()
	{
		StartForceQuit();
	}

	private void StartForceQuit()
	{
		Log("StartForceQuit()");
		// Queued operations are dropped and any pending camera and music restore is stopped before
		// the scene changes.
		logInOutOperations.Clear();
		
		if (delayedDisappear != null)
		{
			Log("StartForceQuit().Now need to stop CoDelayedDisappear.");

			Game.Instance.StopCoroutine(delayedDisappear);
			delayedDisappear = null;
		}

		TryShowAfterBecomeEnabled = false;
		ProcessLogInOutAfterBecomeAvailable = false;

		RequirePopups = false;
		UpdatePopupsEnabled();

		if (NowKTPlayShowing)
		{
			// ForceQuit is set only if the view is open, so the disappear that follows the
			// dismissal skips the delayed restore.
			ForceQuit = true;
			Log("StartForceQuit(). While Showing. KTPlay.Dismiss().");
			KTPlay.Dismiss();
		}
	}

	/// <summary>
	/// Does nothing until the object exists. It grants rewards collected during the forced quit,
	/// clears ForceQuit and turns popups back on, subject to Game Center authentication.
	/// </summary>
	public void ReActivate()
	{
		if (!ObjectInstantiated)
		{
			return;
		}

		Log("ReActivate()");
		GiveReward();

		ForceQuit = false;
		RequirePopups = true;
		UpdatePopupsEnabled();
	}
}
