/*
 * Singleton that loads the web config and an NTP date side by side, then keeps two clocks running
 * from that date once per frame. BeginLoading starts CoLoading on Game. CoLoading fires the config
 * request, steps through NTP's request coroutine and sets both dates if it succeeds, then calls
 * the caller's callback. After that it waits for the config callback and settles AllLoadStatus
 * before calling Finish. On the first success, Finish hooks NTP date changes, game updates and
 * application pause, loads save data and raises Loaded. From then on OnGameUpdated always advances
 * the non-pausable date, and advances the pausable one only while it is unpaused and no load is
 * running.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Threading;
using System.Collections.Generic;

public class ConfigAndDateLoader
{
    /// <summary>
    /// Created when the class is first touched, so the constructor records whichever thread does
    /// that as the main thread.
    /// </summary>
    private static ConfigAndDateLoader instance = new ConfigAndDateLoader();
    /// <summary>
    /// Every event starts with an empty delegate, so it can be raised without a null check.
    /// </summary>
    public event Action Loaded = delegate { };
    public event Action<DateTime> NTPDateChanged = delegate { };
    public event Action NTPDatePaused = delegate { };
    public event Action NTPDateResumed = delegate { };
    public event Action GameUpdated = delegate { };
    public enum LoadOperation
    {
        None,
        InProgress,
        Success,
        Failed
    }


    /// <summary>
    /// Lets Finish hook events and load user data only once, even when BeginLoading succeeds
    /// several times.
    /// </summary>
    private bool didRaiseLoadedEvent;
    private int mainThreadId;

    /// <summary>
    /// Starting at MaxValue makes the first DeltaTime negative, which RaiseDateChanged clamps to
    /// zero.
    /// </summary>
    private DateTime prevRaisedDate = DateTime.MaxValue;
    private DateTime ntpBasedDate = DateTime.MaxValue;
    private DateTime ntpBasedDateNotPausable = DateTime.MaxValue;
    /// <summary>
    /// Starts paused; the first successful Finish on an unpaused game flips it and raises
    /// NTPDateResumed.
    /// </summary>
    private bool isDatePaused = true;



    private ConfigAndDateLoader()
    {
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        DeltaTime = TimeSpan.Zero;
    }

    public static ConfigAndDateLoader Instance { get { return instance; } }

    public bool IsConfigLoaded { get; private set; }

    public bool IsDateLoadedOnce { get; private set; }

    private LoadOperation ConfigLoadStatus { get; set; }

    public LoadOperation DateLoadStatus { get; private set; }

    public LoadOperation AllLoadStatus { get; private set; }

    /// <summary>
    /// Date that gets near to NTP-web-time. Not an ideal clock
    /// </summary>
    public DateTime NTPBasedDate
    {
        get
        {
            if (!IsDateLoadedOnce)
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDate, date is not loaded");
            return ntpBasedDate;
        }
        private set
        {
            ntpBasedDate = value;
            // Any assignment marks the date as available to both getters.
            IsDateLoadedOnce = true;
        }
    }

    /// <summary>
    /// Date that may be in the past or further from NTP-web-time. It uses Time.unscaledDeltaTime
    /// and keeps going while the date is paused. Main Thread only.
    /// </summary>
    public DateTime NTPBasedDateNotPausable
    {
        get
        {
            if (Thread.CurrentThread.ManagedThreadId != mainThreadId)
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDateNotPausable, not main thread");
            if (!IsDateLoadedOnce)
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDateNotPausable, date is not loaded");

            return ntpBasedDateNotPausable;
        }
        private set
        {
            ntpBasedDateNotPausable = value;
        }
    }

    /// <summary>
    /// The gap between two raised dates, never negative; listeners of NTPDateChanged read the value
    /// for the current raise.
    /// </summary>
    public TimeSpan DeltaTime { get; internal set; }

    public bool IsDatePaused
    {
        get { return isDatePaused; }
        set
        {
            // Same-value assignments return early, so the pause and resume events fire only on a
            // real change.
            if (isDatePaused == value)
                return;
            isDatePaused = value;

            if (value)
                NTPDatePaused();
            else
                NTPDateResumed();
        }
    }



    public void Init()
    {
    }

    public void BeginLoading(Action onNTPDateRequestFinished, Action onNTPRetry)
    {
        // Only a running load is rejected; None, Success or Failed all allow a new attempt.
        if (AllLoadStatus == LoadOperation.InProgress)
            return;
        Debug.Log("ConfigAndDateLoader.BeginLoading");
        Game.Instance.StartCoroutine(CoLoading(onNTPDateRequestFinished, onNTPRetry));
    }

    private IEnumerator CoLoading(Action onNTPDateRequestFinished, Action onNTPRetry)
    {
        DateLoadStatus = LoadOperation.InProgress;
        AllLoadStatus = LoadOperation.InProgress;

        if (!IsConfigLoaded)
        {
            ConfigLoadStatus = LoadOperation.InProgress;
            // The callback may arrive later; CoLoading polls ConfigLoadStatus for it. When config
            // is already loaded, the status is still Success from that earlier run, so the wait
            // passes at once.
            WebConfigLoader.Instance.ApplyConfig(OnWebConfigApplyingFinished);
        }

        // The NTP coroutine is stepped by hand so that each yielded value reaches Unity, and the
        // retry callback is passed through.
        IEnumerator e = NTP.Instance.CoRequestDate(onNTPRetry);
        while (e.MoveNext())
            yield return e.Current;
        DateLoadStatus = NTP.Instance.IsSuccess ? LoadOperation.Success : LoadOperation.Failed;

        if (DateLoadStatus == LoadOperation.Success)
        {
            var now = NTP.Instance.Date;
            NTPBasedDate = now;
            NTPBasedDateNotPausable = now;
        }

        // Called whether the date succeeded or failed, and before waiting on the config.
        if (onNTPDateRequestFinished != null)
            onNTPDateRequestFinished();

        while (ConfigLoadStatus == LoadOperation.InProgress)
            yield return null;
        if (ConfigLoadStatus == LoadOperation.Success)
            IsConfigLoaded = true;

        // Success needs this run's date plus config loaded now or by an earlier run.
        AllLoadStatus = (DateLoadStatus == LoadOperation.Success && IsConfigLoaded) ? LoadOperation.Success : LoadOperation.Failed;

        // Finish does nothing on failure; the caller can retry with BeginLoading.
        Finish(AllLoadStatus == LoadOperation.Success);

    }

    private void OnWebConfigApplyingFinished(bool isSuccess)
    {
        // A callback arriving when no request is pending is ignored, so it cannot overwrite a
        // settled result.
        if (ConfigLoadStatus == LoadOperation.InProgress)
            ConfigLoadStatus = isSuccess ? LoadOperation.Success : LoadOperation.Failed;
    }

    private void Finish(bool isSuccess)
    {
        if (isSuccess)
        {
            if (!didRaiseLoadedEvent)
            {
                didRaiseLoadedEvent = true;
                NTP.DateChanged += OnNTPDateChanged;
                Game.Instance.Updated += OnGameUpdated;
                Game.Instance.ApplicationPaused += OnApplicationPaused;

                Migration.Instance.ReadData();
                SaveGame.SaveGameService.Instance.LoadUserData();

                if (!Game.IsProduction)
                {
                    SaveGame.SaveGameService.Instance.LoadUserData();
                }

                Debug.Log("ConfigAndDateLoader, user data loaded");

                // Raised only after save data has been read, so listeners see loaded user data.
                Loaded();
            }
            // While the game is paused the date stays paused until the next NTP update or game
            // update after resuming.
            if (!Game.Instance.IsPaused)
            {
                IsDatePaused = false;
                RaiseDateChanged();
            }
        }
    }

    public float GetProgress()
    {
        return WebConfigLoader.Instance.GetProgress();
    }

    private void OnApplicationPaused()
    {
        IsDatePaused = true;
    }

    private void OnNTPDateChanged(DateTime date)
    {
        // During loading CoLoading sets the dates itself, so pushed NTP dates are dropped.
        if (AllLoadStatus == LoadOperation.InProgress)
            return;
        NTPBasedDate = date;
        NTPBasedDateNotPausable = date;
        if (Game.Instance.IsPaused)
            return;
        IsDatePaused = false;//it should be called first to raise pause event (important for OnResume() logic)
        RaiseDateChanged();
    }

    private void OnGameUpdated()
    {
        // Unscaled time keeps both clocks independent of Time.timeScale.
        var dt = TimeSpan.FromSeconds(Time.unscaledDeltaTime);
        ntpBasedDateNotPausable += dt;
        if (AllLoadStatus != LoadOperation.InProgress)
            if (!IsDatePaused)
            {
                ntpBasedDate += dt;
                RaiseDateChanged();
            }
        GameUpdated();
    }

    private void RaiseDateChanged()
    {
        var date = NTPBasedDate;
        // Example: last raised 12:00:00.0, now 12:00:00.5, so DeltaTime is 0.5 s; if an NTP update
        // moves the date back, the delta clamps to zero.
        DeltaTime = date - prevRaisedDate;
        if (DeltaTime.Ticks < 0)
            DeltaTime = TimeSpan.Zero;
        NTPDateChanged(date);
        // Stored after listeners run, so during the event prevRaisedDate still holds the previous
        // date.
        prevRaisedDate = date;
    }
}
