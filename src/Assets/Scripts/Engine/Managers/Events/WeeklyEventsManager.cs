/*
 * Talks to a weekly event leaderboard server with four JSON commands sent by HTTP POST, and keeps
 * the player's event progress, the leaderboard cache and the notification flags. A session begins
 * with CommandStart, which asks the gameCenter object for an identity signature, sends "start" and
 * stores the returned token. CommandPost then reports a battle's kills and deck with that token
 * and clears it, so each post needs its own start. CommandTop and CommandMe refresh the shared
 * Top, GlobalKills, CurrentPlayerTopPosition and Me state, each gated by event state, a cooldown
 * or a change of player. Every command runs through CoExecuteCommand as a coroutine on
 * Game.Instance, which allows one request per command name at a time. ISaveable splits persistence
 * between a local and a server saver, and LoadItems builds the WeeklyEvent from config data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Leaderboards;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.Networking;

public class WeeklyEventsManager : CommonReader, ISaveable
{
    /// <summary>
    /// Created when the type is first used; Instance always returns this object, so all state below
    /// is shared through one manager.
    /// </summary>
    private static WeeklyEventsManager instance = new WeeklyEventsManager();

    #region Consts

    private const string TestServerURL = "https://weeklyevents.example/test/top";
    private const string ProductionServerURL = "https://weeklyevents.example/prod/top";

    /// <summary>
    /// Bundle identifier sent in the start command's auth block next to the signature fields.
    /// </summary>
    private const string Bid = "com.torralio.DeadAheadTactics";

    public const int TopListPositionsAmount = 200;
    public const int LeaderBoardMissionId = 190;

    #endregion


    #region Private Fields

    /// <summary>
    /// Lets the first CommandMe after construction or load go through even if the player id matches
    /// lastUserGameCenterId or the player is not authenticated; cleared as soon as that request
    /// starts.
    /// </summary>
    private bool firstCommandMeExecuting = true;

    /// <summary>
    /// Names of commands whose request is in flight; CoExecuteCommand drops a second request with
    /// the same Cmd until the first returns, and AllCommandsExecuted reports the list empty.
    /// </summary>
    private List<string> activeCommands = new List<string>();
    /// <summary>
    /// Player id used by the last CommandMe that went out; later unforced calls for the same id are
    /// skipped.
    /// </summary>
    private string lastUserGameCenterId;

    /// <summary>
    ///     Когда последний раз был выполнен топ запрос
    /// </summary>
    private DateTime lastTopRequestDateTime = DateTime.MinValue;

    /// <summary>
    /// Raised when a request is sent and when its response arrives, whatever the outcome; the empty
    /// initial handlers let them be invoked without a null check.
    /// </summary>
    public event Action RequestStarted = () => { };
    public event Action RequestFinished = () => { };

    #endregion


    #region Public Event

    /// <summary>
    /// Hold the caller's CommandStart callbacks across the asynchronous signature step and the
    /// start request; each is invoked at most once and then set to null.
    /// </summary>
    private Action CommandStartSuccessfullyCallbackBuffer = () => { };
    private Action CommandStartBadCallbackBuffer = () => { };

    #endregion


    #region Token

    /// <summary>
    /// Token from a successful start response and the player id it was issued for; CommandPost
    /// sends both, and a successful post clears them.
    /// </summary>
    private string authenticationToken;
    private string gameCenterId;

    /// <summary>
    /// Must be assigned by Init or CleanupBeforeOnLoad before any command method runs, since they
    /// all read it.
    /// </summary>
    private IGameCenter gameCenter;

    #endregion


    public WeeklyEventsManager()
        : base("weeklyEvent_")
    { }


    #region Properties

    /// <summary>
    ///     Output parameter for notification
    /// </summary>
    public bool NeedShowLeaderboardMenu { get; set; }

    private string ServerURL
    {
        // The GAME_WEEKLY_EVENTS_URL environment variable, when set, overrides both built-in
        // endpoints; otherwise Game.IsProduction picks one.
        get { return Environment.GetEnvironmentVariable("GAME_WEEKLY_EVENTS_URL") ?? (Game.IsProduction ? ProductionServerURL : TestServerURL); }
    }

    public static WeeklyEventsManager Instance
    {
        get { return instance; }
    }

    public ulong GlobalKills { get; private set; }

    /// <summary>
    ///     Текущая позиция игрока в топе
    /// </summary>
    public int CurrentPlayerTopPosition { get; private set; }

    public float EventCompletelyPercentage
    {
        // A fraction rather than a percent: 250 global kills against a KillsToComplete of 1000
        // gives 0.25.
        get { return (float) GlobalKills / WeeklyEvent.KillsToComplete; }
    }

    public TopListPlayer[] Top { get; private set; }

    public bool AllCommandsExecuted
    {
        get { return activeCommands.Count == 0; }
    }

    /// <summary>
    ///     Объект с информацией об эвенте недели.
    ///     Может отсутствовать, если нет загруженных из webconfig данных
    /// </summary>
    public WeeklyEvent WeeklyEvent { get; private set; }

    /// <summary>
    ///     Shows is feature unlocked or not
    /// </summary>
    public bool IsFeatureAvailiable
    {
        get
        {
            // Unlocked once total earned stars reach the config threshold, inclusive: 25 stars
            // against a requirement of 25 unlocks it, 24 does not.
            int stars = MissionsStorage.Instance.GetTotalEarnedStars();
            int requireStars = WebConfigParams.Instance.WeeklyEventsUnlockStars;
            return stars >= requireStars;
        }
    }

    #region Feature storing data

    private MeTemplate me;

    /// <summary>
    /// Event id whose menu the player last opened; compared with WeeklyEvent.CurrentEventId to
    /// detect a new event, and stored through the server saver.
    /// </summary>
    private int lastEventId;

    /// <summary>
    ///     Были ли убитые зомби
    /// </summary>
    private bool anyZombiesKilled;

    /// <summary>
    /// Every assignment raises MeUpdated, including the fresh object set when the cache is cleared
    /// or when /me answers 404.
    /// </summary>
    public MeTemplate Me
    {
        get { return me; }

        set
        {
            me = value;

            #region request method calls

            MeUpdated();

            #endregion
        }
    }

    /// <summary>
    /// Clears the kill flag so NeedShowRewardMenu stays false until another post reports kills.
    /// </summary>
    public void WeeklyEventRewardClaimed()
    {
        anyZombiesKilled = false;
        NotificationUpgraded();
    }

    /// <summary>
    /// Marks the current event as seen, which removes the new-event part of NeedShowNotification;
    /// reads WeeklyEvent, so config must be loaded.
    /// </summary>
    public void WeeklyEventMenuShown()
    {
        lastEventId = WeeklyEvent.CurrentEventId;
        NeedShowLeaderboardMenu = false;
        NotificationUpgraded();
    }

    /// <summary>
    ///     Sign, that externally called method should be accessible
    /// </summary>
    public bool NeedShowRewardMenu
    {
        get
        {
            // The reward is offered only after kills were reported and either the event is no
            // longer active or the player has not yet opened the menu for the current event id.
            return anyZombiesKilled &&
                   (WeeklyEvent.EventState != WeeklyEvent.EventStates.Active || lastEventId != WeeklyEvent.CurrentEventId);
        }
    }

    /// <summary>
    ///     Notification manager
    /// </summary>
    public bool NeedShowNotification
    {
        get
        {
            // && binds tighter than ||, so this notifies when the reward menu is due, or when an
            // active event has an id the player has not opened yet.
            return NeedShowRewardMenu ||
                   lastEventId != WeeklyEvent.CurrentEventId && WeeklyEvent.EventState == WeeklyEvent.EventStates.Active;
        }
    }

    #region events definition

    public event Action NotificationUpgraded = () => { };

    public event Action MeUpdated = () => { };

    #endregion

    #endregion

    #endregion

    /// <summary>
    /// Set by a successful start and cleared by a successful post; CommandPost refuses to run
    /// without it.
    /// </summary>
    private bool startRequestSended; 
    #region /start methods

    public void CommandStart(Action successfullyExecutedCallback = null, Action badCallback = null)
    {
        // Without authentication the bad callback fires at once and nothing is sent.
        if (!gameCenter.IsAuthenticated)
        {
            if (badCallback != null)
                badCallback();

            return;
        }

        // The buffers are overwritten on each call, so a second call before the first finishes
        // replaces the earlier callbacks; either may be null.
        CommandStartSuccessfullyCallbackBuffer = successfullyExecutedCallback;
        CommandStartBadCallbackBuffer = badCallback;

        // Subscribing before requesting the signature means the result cannot be missed; the
        // handler unsubscribes itself on its first call.
        gameCenter.IdentityVerificationSignatureGeneratedIos += OnVerificationSignatureGenerated;
        gameCenter.GenerateIdentityVerificationSignature();
    }

    /// <summary>
    /// Common part
    /// </summary>
    private void OnVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64,
    ulong timestamp)
    {
        // Unsubscribing first means each signature request is handled once.
        gameCenter.IdentityVerificationSignatureGeneratedIos -= OnVerificationSignatureGenerated;

        if (!success)
        {
            Debug.LogError("IdentityVerificationSignature error");

            if (CommandStartBadCallbackBuffer != null)
            {
                CommandStartBadCallbackBuffer();
                CommandStartBadCallbackBuffer = null;
            }

            return;
        }

        // The start command carries the signature fields and the current Me.Attempt as Seq; Token
        // stays null and is left out of the JSON.
        CommandTemplate cmdTmpl = new CommandTemplate
                                  {
                                      Cmd = "start",
                                      Auth = new Auth
                                             {
                                                 Id = gameCenter.LocalPlayerId,
                                                 Url = publicKeyUrl,
                                                 Sig = signatureBase64,
                                                 Slt = saltBase64,
                                                 Ts = timestamp,
                                                 Bid = Bid
                                             },
                                      Data = new Data {Seq = Me.Attempt}
                                  };

        Action<JObject> successfullyExecutedCallback = (jObj) =>
                                                        {
                                                            #region token, gameCenterId

                                                            JToken tmpObj;

                                                            // The token is stored together with the id of the
                                                            // player who requested it, so the following post
                                                            // authenticates as that player even if the local
                                                            // player changes.
                                                            if (jObj.TryGetValue("token", out tmpObj))
                                                            {
                                                                authenticationToken = tmpObj.ToObject<string>();
                                                                gameCenterId = gameCenter.LocalPlayerId;
                                                            }

                                                            #endregion

                                                            // Attempt is bumped locally after start succeeds,
                                                            // and CommandPost sends Attempt - 1, so start and
                                                            // post of one battle carry the same Seq: start with
                                                            // Seq 4 leaves Attempt 5, and post sends 4.
                                                            Me.Attempt++;
                                                            Debug.LogFormat("<color=purple>Attempts incremented after start request. Current value = {0}</color>",
                                                                            Me.Attempt);
                                                            startRequestSended = true;

                                                            #region Expand logic outside path

                                                            if (CommandStartSuccessfullyCallbackBuffer != null)
                                                            {
                                                                CommandStartSuccessfullyCallbackBuffer();
                                                                CommandStartSuccessfullyCallbackBuffer = null;
                                                            }

                                                            #endregion
                                                        };

        Action<string, string> badRequestCallback = (responseCode, message) =>
                                                    {
                                                        switch (responseCode)
                                                        {
                                                            // A 400 answer triggers a forced CommandMe, which
                                                            // bypasses the same-player check and reloads Me, and
                                                            // with it the Attempt the next start sends as Seq;
                                                            // any other code shows an alert.
                                                            case "400":
                                                                CommandMe(null, true);
                                                                break;

                                                            default:
                                                                ShowUnknownError("start", responseCode, message);
                                                                break;
                                                        }

                                                        #region Expand logic outside path

                                                        // The caller's bad callback fires for every failure
                                                        // code, including 400.
                                                        if (CommandStartBadCallbackBuffer != null)
                                                        {
                                                            CommandStartBadCallbackBuffer();
                                                            CommandStartBadCallbackBuffer = null;
                                                        }

                                                        #endregion
                                                    };

        Game.Instance.StartCoroutine(CoExecuteCommand(cmdTmpl, successfullyExecutedCallback, badRequestCallback));
    }

    #endregion


    #region /post methods

    /// <summary>
    /// </summary>
    /// <param name="zombiesKilled"></param>
    /// <param name="successfullyExecutedCallback"></param>
    /// <param name="badRequestCallback"></param>
    public void CommandPost(int zombiesKilled, Action successfullyExecutedCallback = null, Action badRequestCallback = null)
    {
        // Post is allowed only after a successful start; otherwise the bad callback fires at once.
        if (!startRequestSended)
        {
            if (badRequestCallback != null)
                badRequestCallback();

            return;
        }

        // Once any post reports kills, the flag stays true until WeeklyEventRewardClaimed, even if
        // later posts report zero.
        anyZombiesKilled = anyZombiesKilled || zombiesKilled > 0;


        #region Deck

        List<CreatureTemplate.CreatureType> choosedUnits = UnitsManager.Instance.UnitsSelectedForBattle.ToList();
        // The deck is the player level followed by a type and rank pair per selected unit; two
        // units give five ints [level, type0, rank0, type1, rank1].
        int[] deck = new int[1 + choosedUnits.Count * 2];
        deck[0] = RankStorage.Instance.PlayerLevel;

        for (int i = 0; i < choosedUnits.Count; i++)
        {
            deck[i * 2 + 1] = (int) choosedUnits[i];

            int rank;

            // The rank source depends on the kind: the upgrade record rank for persons (0 when no
            // record exists), the upgrade level for items, and -1 for any other type.
            if (UnitsManager.IsHumanPerson(choosedUnits[i]))
            {
                UnitUpgradeManager.UnitUpgradeRecord record = UnitUpgradeManager.Instance.GetRecord(choosedUnits[i]);
                rank = record == null ? 0 : record.CurrentRank;
            }
            else if (UnitsManager.IsHumanItem(choosedUnits[i]))
            {
                rank = BattleItemUpgradeManager.Instance.GetCurrentLevel(choosedUnits[i]);
            }
            else
            {
                rank = -1;
            }


            deck[i * 2 + 2] = rank;
        }

        #endregion

        // Post authenticates with the stored token instead of a signature; Seq is Attempt - 1
        // because the successful start already incremented Attempt, and Score is this battle's
        // kill count.
        CommandTemplate cmdTmpl = new CommandTemplate
                                  {
                                      Cmd = "post",
                                      Auth = new Auth
                                             {
                                                 Id = gameCenterId,
                                                 Token = authenticationToken
                                             },
                                      Data = new Data
                                             {
                                                 Nick = gameCenter.LocalPlayerAlias,
                                                 Seq = Me.Attempt - 1,
                                                  // Может остаться -1, если клиент ничего не знает об общем топе!
                                                 Score = zombiesKilled,

                                                 Deck = deck
                                             }
                                  };

        Action<JObject> successfullyExecutedCallbackWrapper = (jObj) =>
                                                        {
                                                            #region globalKills, top, position

                                                            JToken tmpObj;

                                                            // Each field is read only when present, so a
                                                            // response that lacks one keeps the previous value.
                                                            if (jObj.TryGetValue("globalKills", out tmpObj))
                                                                GlobalKills = tmpObj.ToObject<ulong>();

                                                            if (jObj.TryGetValue("top", out tmpObj))
                                                                Top = tmpObj.ToObject<TopListPlayer[]>();

                                                            if (jObj.TryGetValue("position", out tmpObj))
                                                                CurrentPlayerTopPosition = tmpObj.ToObject<int>();

                                                            if (jObj.TryGetValue("me", out tmpObj))
                                                            {
                                                                Me = tmpObj.ToObject<MeTemplate>();
                                                                Debug.LogFormat("<color=purple>Me updated from WeeklyEventsManager.CommandPostSuccessfullyCallback()</color>\n\nObject:\n{0}", JObject.FromObject(me));
                                                            }

                                                            #endregion


                                                            // A successful post spends the token, so the next
                                                            // post needs a new start; a failed post keeps it, so
                                                            // it can be retried without one.
                                                            gameCenterId = string.Empty;
                                                            authenticationToken = string.Empty;
                                                            startRequestSended = false;

                                                            #region Call outside method

                                                            if (successfullyExecutedCallback != null)
                                                                successfullyExecutedCallback();

                                                            #endregion
                                                        };

        Action<string, string> badRequestCallbackWrapper = (responseCode, message) =>
                                                    {
                                                        // Unlike start and me, post treats every failure
                                                        // code the same way.
                                                        ShowUnknownError("post", responseCode, message);

                                                        #region Call outside method

                                                        if (badRequestCallback != null)
                                                            badRequestCallback();

                                                        #endregion
                                                    };

        Game.Instance.StartCoroutine(CoExecuteCommand(cmdTmpl, successfullyExecutedCallbackWrapper, badRequestCallbackWrapper));
    }

    #endregion


    #region /top methods

    public void CommandTop(Action callback = null)
    {
        // Skipped during preparation, or within the config cooldown since the last successful top
        // request measured on the NTP date; the callback still fires so callers can continue.
        if (WeeklyEvent.EventState == WeeklyEvent.EventStates.Preparation ||
            ConfigAndDateLoader.Instance.NTPBasedDate - lastTopRequestDateTime <
            WebConfigParams.Instance.WeeklyEventsTopRequestCooldown)
        {
            if (callback != null)
                callback();

            return;
        }

        CommandTemplate cmdTmpl = new CommandTemplate
                                  {
                                      Cmd = "top",
                                      Data = new Data
                                             {
                                                 Id = gameCenter.LocalPlayerId
                                             }
                                  };

        Action<JObject> successfullyExecutedCallback = (jObj) =>
                                                        {
                                                            JToken tmpObj;

                                                            if (jObj.TryGetValue("top", out tmpObj))
                                                                Top = tmpObj.ToObject<TopListPlayer[]>();

                                                            if (jObj.TryGetValue("position", out tmpObj))
                                                                CurrentPlayerTopPosition = tmpObj.ToObject<int>();

                                                            if (jObj.TryGetValue("globalKills", out tmpObj))
                                                                GlobalKills = tmpObj.ToObject<ulong>();

                                                            #region Call outside method

                                                            // The cooldown clock advances only on success, so a
                                                            // failed request can be retried at once.
                                                            lastTopRequestDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

                                                            if (callback != null)
                                                                callback();

                                                            #endregion
                                                        };

        Action<string, string> badRequestCallback = (responseCode, message) =>
                                                    {
                                                        ShowUnknownError("top", responseCode, message);

                                                        #region Call outside method

                                                        // Failures alert and then invoke the same callback
                                                        // as success, so the caller cannot tell the two
                                                        // apart.
                                                        if (callback != null)
                                                            callback();

                                                        #endregion
                                                    };

        Game.Instance.StartCoroutine(CoExecuteCommand(cmdTmpl, successfullyExecutedCallback, badRequestCallback));
    }

    #endregion


    #region /me methods

    public void CommandMe(Action callback = null, bool force = false)
    {
        // Skipped during preparation; outside it, unforced calls after the first are also skipped
        // when the player is not authenticated or is the same player as the last /me request.
        if (WeeklyEvent.EventState == WeeklyEvent.EventStates.Preparation ||
            (!force && !firstCommandMeExecuting && (!gameCenter.IsAuthenticated || gameCenter.LocalPlayerId == lastUserGameCenterId)))
        {
            if (callback != null)
                callback();

            return;
        }

        // Recorded before sending, so a failed /me still suppresses unforced retries for this
        // player until the player changes.
        lastUserGameCenterId = gameCenter.LocalPlayerId;
        firstCommandMeExecuting = false;

        CommandTemplate cmdTmpl = new CommandTemplate
                                  {
                                      Cmd = "me",
                                      Data = new Data
                                             {
                                                 Id = gameCenter.LocalPlayerId
                                             }
                                  };

        Action<JObject> successfullyExecutedCallback = (jObj) =>
                                                        {
                                                            JToken tmpObj;

                                                            if (jObj.TryGetValue("me", out tmpObj))
                                                            {
                                                                Me = tmpObj.ToObject<MeTemplate>();
                                                                Debug.LogFormat("<color=purple>Me updated from WeeklyEventsManager.CommandMeSuccessfullyCallback()</color>\n\nObject:\n{0}", JObject.FromObject(me));
                                                            }

                                                            if (callback != null)
                                                                callback();
                                                        };

        Action<string, string> badRequestCallback = (responseCode, message) =>
                                                    {
                                                        switch (responseCode)
                                                        {
                                                            case "404":
                                                                // On 404 Me becomes a fresh template whose Attempt
                                                                // is 0, so the next start sends Seq 0.
                                                                Me = new MeTemplate();
                                                                Debug.LogFormat("<color=purple>Me updated from WeeklyEventsManager.CommandMeBadCallback()</color>\n\nObject:\n{0}", JObject.FromObject(me));
                                                                break;

                                                            default:
                                                                ShowUnknownError("me", responseCode, message);
                                                                break;
                                                        }

                                                        if (callback != null)
                                                            callback();
                                                    };

        Game.Instance.StartCoroutine(CoExecuteCommand(cmdTmpl, successfullyExecutedCallback, badRequestCallback));
    }

    #endregion


    #region Common module parts

    private IEnumerator CoExecuteCommand(CommandTemplate cmdTmpl, Action<JObject> successfullyExecutedCallback = null,
                                         Action<string, string> badRequestCallback = null)
    {
        // A request with the same Cmd already in flight makes this call end at once: neither
        // callback runs, so that caller's callbacks never fire.
        if (activeCommands.Contains(cmdTmpl.Cmd))
            yield break;

        // The logged copy drops the auth block so the signature and token stay out of the log.
        JObject loggedRequest = JObject.FromObject(cmdTmpl);
        loggedRequest.Remove("auth");
        Debug.LogFormat("<color=purple>{0}. {1}, request</color>\n\n<color=purple>Request text:\n{2}</color>", GetType(), cmdTmpl.Cmd, loggedRequest);

        #region Opperate logic in extented strategy

        activeCommands.Add(cmdTmpl.Cmd);
        RequestStarted();

        #endregion

        // Null properties are omitted, so each command's JSON holds only the fields its template
        // set.
        string jsonData = JsonConvert.SerializeObject(cmdTmpl, Formatting.None,
                                                      new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(jsonData);

        using (UnityWebRequest request = new UnityWebRequest(ServerURL, "POST"))
        {
            request.uploadHandler = new UploadHandlerRaw(rawData) {contentType = "application/json"};
            request.downloadHandler = new DownloadHandlerBuffer();

            yield return request.Send();


            #region Опериованиие с общей логикой обработки, выполняемой как после любой команды

            // Bookkeeping is undone right after the transfer and before parsing, so
            // RequestFinished fires for every outcome and a new request with the same Cmd is
            // accepted again.
            activeCommands.Remove(cmdTmpl.Cmd);
            RequestFinished();

            #endregion

            try
            {
                // A body that is not a JSON object raises JsonReaderException and goes to the
                // catch block, which passes the raw body as the message.
                JObject jObj = JObject.Parse(request.downloadHandler.text);

                JObject loggedResponse = (JObject) jObj.DeepClone();
                // The token is stripped from the logged clone only; jObj keeps it for the start
                // callback.
                loggedResponse.Remove("token");
                Debug.LogFormat("<color=purple>{0}. {1}, response</color>\n\n<color=purple>Response text:\n{2}</color>", GetType(), cmdTmpl.Cmd, loggedResponse.ToString(Formatting.Indented));

                // Only status 200 counts as success; any other code goes to the bad callback with
                // the code as a string and the message field, or an empty string if that field is
                // absent.
                if (request.responseCode == 200) // successfully executed
                {
                    if (successfullyExecutedCallback != null)
                        successfullyExecutedCallback(jObj);
                }
                else // failed with some errors
                {
                    string message = string.Empty;

                    JToken tmpObj;

                    if (jObj.TryGetValue("message", out tmpObj))
                        message = tmpObj.ToObject<string>();

                    if (badRequestCallback != null)
                        badRequestCallback(request.responseCode.ToString(), message);
                }
            }
            catch (JsonReaderException)
            {
                Debug.LogErrorFormat("Got response is not JObject. Response: {0}", request.downloadHandler.text);

                if (badRequestCallback != null)
                    badRequestCallback(request.responseCode.ToString(), request.downloadHandler.text);
            }
        }
    }

    #endregion


    #region ISaveable

    /// <summary>
    /// The leaderboard cache, the top cooldown time and the last /me player id go to the local
    /// saver; the seen event id and the kill flag go to the server saver.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        JObject leaderBoardCache = new JObject();
        leaderBoardCache.Add("top", JToken.FromObject(Top));
        leaderBoardCache.Add("globalKills", JToken.FromObject(GlobalKills));
        leaderBoardCache.Add("position", JToken.FromObject(CurrentPlayerTopPosition));
        leaderBoardCache.Add("me", JToken.FromObject(Me));

        saverLocal.SaveItem("WeeklyEventsManager.LeaderBoardCache", leaderBoardCache);
        saverLocal.SaveItem("WeeklyEventsManager.LastTopRequestDateTime", lastTopRequestDateTime);
        saverLocal.SaveItem("WeeklyEventsManager.userGameCenterId", lastUserGameCenterId);
        saverServer.SaveItem("WeeklyEventsManager.lastEventId", lastEventId);
        saverServer.SaveItem("WeeklyEventsManager.anyZombiesKilled", anyZombiesKilled);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        // Resets session state before a load: the token and its id are cleared, the first /me may
        // run again, gameCenter is fetched anew, and ClearLeaderboardCache leaves an empty Top and
        // a fresh Me.
        lastTopRequestDateTime = DateTime.MinValue;
        lastUserGameCenterId = string.Empty;
        firstCommandMeExecuting = true;
        authenticationToken = string.Empty;
        gameCenterId = string.Empty;
        activeCommands = new List<string>();
        gameCenter = LeaderboardService.Instance.Leaderboard as IGameCenter;
        ClearLeaderboardCache();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        lastEventId = loaderServer.LoadItem("WeeklyEventsManager.lastEventId", 0);
        anyZombiesKilled = loaderServer.LoadItem("WeeklyEventsManager.anyZombiesKilled", false);
        lastTopRequestDateTime = loaderLocal.LoadItem("WeeklyEventsManager.LastTopRequestDateTime", DateTime.MinValue);
        lastUserGameCenterId = loaderLocal.LoadItem("WeeklyEventsManager.userGameCenterId", string.Empty);

        // The cached leaderboard is restored only for the event the player last opened, and not
        // during preparation; otherwise the cleared values from CleanupBeforeOnLoad remain.
        // WeeklyEvent must be loaded before this runs.
        if (WeeklyEvent.EventState == WeeklyEvent.EventStates.Preparation || WeeklyEvent.CurrentEventId != lastEventId)
            return;

        JObject leaderBoardCache = loaderLocal.LoadItem("WeeklyEventsManager.LeaderBoardCache", new JObject());

        JToken tmpObj;

        if (leaderBoardCache.TryGetValue("top", out tmpObj))
            Top = tmpObj.ToObject<TopListPlayer[]>();

        if (leaderBoardCache.TryGetValue("globalKills", out tmpObj))
            GlobalKills = tmpObj.ToObject<ulong>();

        if (leaderBoardCache.TryGetValue("position", out tmpObj))
            CurrentPlayerTopPosition = tmpObj.ToObject<int>();

        if (leaderBoardCache.TryGetValue("me", out tmpObj))
        {
            Me = tmpObj.ToObject<MeTemplate>();
            Debug.LogFormat("<color=purple>Me updated from WeeklyEventsManager.OnLoad()</color>\n\nObject:\n{0}", JObject.FromObject(me));
        }
    }

    #endregion


    #region Support methods

    public override void ClearLoadedItems()
    {
        // Disposes the current event object before dropping it.
        if (WeeklyEvent != null)
            WeeklyEvent.Dispose();

        WeeklyEvent = null;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Config must hold a dictionary under "CornFarm"; a missing value or one of another type
        // throws.
        Dictionary<string, object> eventDict = GetPrefixedValue(dict, "CornFarm") as Dictionary<string, object>;

        if (eventDict == null)
            throw new Exception("Event data not found! Check tab \"GlobalEvent\" in WebConfig!");

        WeeklyEvent = new WeeklyEvent(eventDict);
        // Each new WeeklyEvent is subscribed so that its state changes refresh notifications.
        WeeklyEvent.EventStateChanged += OnEventStateChanged;

        return true;
    }

    private void OnEventStateChanged(WeeklyEvent.EventStates state)
    {
        NotificationUpgraded();

        // Entering preparation wipes the cache, so a new event starts with an empty leaderboard
        // and a fresh Me.
        if (state == WeeklyEvent.EventStates.Preparation)
            ClearLeaderboardCache();
    }

    private void ClearLeaderboardCache()
    {
        Top = new TopListPlayer[0];
        GlobalKills = 0;
        CurrentPlayerTopPosition = 0;
        Me = new MeTemplate();

        Debug.LogFormat("<color=purple>Me updated from WeeklyEventsManager.ClearLeaderBoardCache()</color>\n\nObject:\n{0}", JObject.FromObject(me));
    }

    public void Init()
    {
        // The as-cast leaves gameCenter null when the leaderboard service does not implement
        // IGameCenter.
        gameCenter = LeaderboardService.Instance.Leaderboard as IGameCenter;
    }

    private void ShowUnknownError(string cmd, string responseCode, string message)
    {
        // Shows a native alert naming the command, the status code and the message.
        NativeAlert.Instance.Show(
                                  string.Format("Unknown error! Command: \"{0}\", Response code: \"{1}\", Message: \"{2}\"", cmd,
                                                responseCode, message));
    }


    #endregion


    #region Class description

    /// <summary>
    /// One leaderboard row from a top or post response; every property is Required.Always, so
    /// deserializing a row that lacks one throws.
    /// </summary>
    public class TopListPlayer
    {
        [JsonProperty("score", Required = Required.Always)]
        public int Score { get; set; }

        [JsonProperty("nick", Required = Required.Always)]
        public string Nick { get; set; }

        [JsonProperty("best", Required = Required.Always)]
        public int Best { get; set; }

        [JsonProperty("deck", Required = Required.Always)]
        public int[] Deck { get; set; }
    }

    /// <summary>
    /// Attempt is required and is incremented locally by each successful start; Best and Total may
    /// be absent and then stay null.
    /// </summary>
    public class MeTemplate
    {
        [JsonProperty("attempt", Required = Required.Always)]
        public int Attempt { get; set; }
        [JsonProperty("best")]
        public int? Best { get; set; }
        [JsonProperty("total")]
        public int? Total { get; set; }
    }

    /// <summary>
    /// Request envelope; auth and data are left out of the JSON when null, as in top and me, which
    /// set no auth.
    /// </summary>
    public class CommandTemplate
    {
        [JsonProperty("cmd")]
        public string Cmd { get; set; }

        [JsonProperty("auth")]
        public Auth Auth { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }
    }

    /// <summary>
    /// Start fills Id, the signature fields and Bid; post fills only Id and Token.
    /// </summary>
    public class Auth
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("bid")]
        public string Bid { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("sig")]
        public string Sig { get; set; }

        [JsonProperty("slt")]
        public string Slt { get; set; }

        [JsonProperty("ts")]
        public ulong? Ts { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Top and me send Id; start sends Seq; post sends Nick, Seq, Score and Deck.
    /// </summary>
    public class Data
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("seq")]
        public int? Seq { get; set; }

        [JsonProperty("nick")]
        public string Nick { get; set; }

        [JsonProperty("score")]
        public int? Score { get; set; }

        [JsonProperty("deck")]
        public int[] Deck { get; set; }
    }

    #endregion
}
