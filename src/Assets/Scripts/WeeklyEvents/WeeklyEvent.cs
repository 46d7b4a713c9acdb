/*
 * Computes the repeating Active, Inactive and Preparation cycle of a weekly event from a start
 * time and three phase durations, and exposes reward and cost settings read from a config
 * dictionary. The constructor subscribes to the shared date loader. Once the date has loaded,
 * SetEventState places the current time in the cycle and records when the phase next changes. Each
 * NTP tick then reports the remaining time and recomputes the state once that moment passes. The
 * notification properties add phase durations to that moment to reach later phase boundaries.
 * Dispose removes the loader subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeeklyEvent : IDisposable
    {
        #region Public
        public enum EventStates
        {
            Active,
            Inactive,
            Preparation
        }

        /// <summary>
        /// The empty default handlers let the class raise these events without a null check.
        /// </summary>
        public event Action<EventStates> EventStateChanged = a => { };
        public event Action<TimeSpan> TimerUpdated = a => { };

        /// <summary>
        /// Reading a missing key from the dictionary throws. The phase boundaries are stored as
        /// offsets from cycle start: with Active 3 days, Inactive 2 and Preparation 1, finishAfter
        /// is 3 days, preparationAfter is 5, and startAfter and the full cycle are 6.
        /// </summary>
        public WeeklyEvent(Dictionary<string, object> dict)
        {
            KillsToComplete = Convert.ToUInt64(dict["KillsToComplete"]);
            rewardString = dict["Reward"].ToString();
            Reward = QuestReward.Parse(rewardString);
            BadgesStartCost = Convert.ToInt32(dict["StartCost"]);
            FreeAttempts = Convert.ToInt32(dict["FreeAttempts"]);
            // Expects day.month.year hour:minutes:seconds, for example 5.3.2020 9:00:00 style
            // text, and throws on any other layout.
            StartingTimePoint = DateTime.ParseExact(dict["StartingTimePoint"].ToString(), "d.M.yyyy H:mm:ss",
                null);
            ActiveStateDuration = TimeUtils.ParseInvariant(dict["ActiveStateDuration"].ToString());
            InactiveStateDuration = TimeUtils.ParseInvariant(dict["InactiveStateDuration"].ToString());
            PreparationStateDuration = TimeUtils.ParseInvariant(dict["PreparationStateDuration"].ToString());
            finishAfter = ActiveStateDuration;
            preparationAfter = finishAfter + InactiveStateDuration;
            startAfter = preparationAfter + PreparationStateDuration;
            fullCycleDuration = startAfter;
            // These subscriptions on the singleton keep this object referenced until Dispose runs.
            ConfigAndDateLoader.Instance.Loaded += OnDateLoaded;
            ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
        }
        #endregion

        #region WeeklyEvent info
        /// <summary>
        /// The number of whole cycles since StartingTimePoint. It changes only when SetEventState
        /// runs after the start point and stays 0 before that.
        /// </summary>
        public int CurrentEventId { get { return currentCycle; } }

        public ulong KillsToComplete { get; private set; }
        public QuestReward Reward { get; private set; }
        public int BadgesStartCost { get; private set; }
        public int FreeAttempts { get; private set; }
        #endregion

        #region Timings
        private DateTime StartingTimePoint { get; set; }
        private TimeSpan ActiveStateDuration { get; set; }
        private TimeSpan InactiveStateDuration { get; set; }
        private TimeSpan PreparationStateDuration { get; set; }
        #endregion

        #region Logic
		        TimeSpan finishAfter;
		        TimeSpan preparationAfter;
		        TimeSpan startAfter;
		        TimeSpan fullCycleDuration;
		        EventStates eventState;
		        DateTime nextEventStateChangedDateTime;
		        int currentCycle;
		        string rewardString;

		        /// <summary>
		        /// Raises EventStateChanged on every assignment, even when the value does not
		        /// change, so listeners hear from each SetEventState run.
		        /// </summary>
		        public EventStates EventState
		        {
		            get { return eventState; }
		            set
		            {
		                eventState = value;
		                EventStateChanged(eventState);
		            }
		        }

		        /// <summary>
		        /// Targets the moment that lies WeeklyEventsNoOneTriesNotificationTime before the
		        /// end of an active phase. During Active, the current phase end is used unless that
		        /// moment has already passed or the player has an attempt; in that case a full
		        /// cycle is added to reach the next active end. The phase is read from the
		        /// manager's event, not from this instance.
		        /// </summary>
		        public TimeSpan TimeToNoOneEventTryNotification
		        {
		            get
		            {
		                var timeOffset = nextEventStateChangedDateTime - ConfigAndDateLoader.Instance.NTPBasedDate -
		                                 WebConfigParams.Instance.WeeklyEventsNoOneTriesNotificationTime;
		                switch (WeeklyEventsManager.Instance.WeeklyEvent.EventState)
		                {
		                    case WeeklyEvent.EventStates.Active:
		                        if (timeOffset.TotalSeconds < 0 ||
		                            WeeklyEventsManager.Instance.Me.Attempt > 0)
		                        {
		                            timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.InactiveStateDuration +
		                                          WeeklyEventsManager.Instance.WeeklyEvent.PreparationStateDuration +
		                                          WeeklyEventsManager.Instance.WeeklyEvent.ActiveStateDuration;
		                        }
		                        break;
		                    case WeeklyEvent.EventStates.Inactive:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.PreparationStateDuration +
		                                      WeeklyEventsManager.Instance.WeeklyEvent.ActiveStateDuration;
		                        break;
		                    case WeeklyEvent.EventStates.Preparation:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.ActiveStateDuration;
		                        break;
		                }
		                return timeOffset;
		            }
		        }

		        /// <summary>
		        /// Time until the next active phase begins. From Active, the remaining Inactive and
		        /// Preparation are added to the phase end; from Inactive, only Preparation is
		        /// added; during Preparation, the next change is itself the start.
		        /// </summary>
		        public TimeSpan TimeToEventStartedNotidication
		        {
		            get
		            {
		                var timeOffset = nextEventStateChangedDateTime - ConfigAndDateLoader.Instance.NTPBasedDate;
		                switch (WeeklyEventsManager.Instance.WeeklyEvent.EventState)
		                {
		                    case WeeklyEvent.EventStates.Active:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.InactiveStateDuration +
		                                      WeeklyEventsManager.Instance.WeeklyEvent.PreparationStateDuration;
		                        break;
		                    case WeeklyEvent.EventStates.Inactive:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.PreparationStateDuration;
		                        break;
		                    case WeeklyEvent.EventStates.Preparation:
		                        break;
		                }
		                return timeOffset;
		            }
		        }

		        /// <summary>
		        /// Time until an active phase ends. During Active this is the next change; from
		        /// Inactive or Preparation, the durations up to and including the following Active
		        /// are added.
		        /// </summary>
		        public TimeSpan TimeToEventFinishedNotification
		        {
		            get
		            {
		                var timeOffset = nextEventStateChangedDateTime - ConfigAndDateLoader.Instance.NTPBasedDate;
		                switch (WeeklyEventsManager.Instance.WeeklyEvent.EventState)
		                {
		                    case WeeklyEvent.EventStates.Active:
		                        break;
		                    case WeeklyEvent.EventStates.Inactive:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.PreparationStateDuration +
		                                      WeeklyEventsManager.Instance.WeeklyEvent.ActiveStateDuration;
		                        break;
		                    case WeeklyEvent.EventStates.Preparation:
		                        timeOffset += WeeklyEventsManager.Instance.WeeklyEvent.ActiveStateDuration;
		                        break;
		                }
		                return timeOffset;
		            }
		        }

		        void OnDateLoaded()
		        {
		            SetEventState();
		            Debug.LogFormat(
		                "<color=purple>{0}. Event state changed from WeeklyEvent.OnDateLoaded(). Current state: {1}. Next state change dateTime: {2}</color>",
		                GetType(), EventState, nextEventStateChangedDateTime);
		        }

		        /// <summary>
		        /// Reports the remaining time on every tick, and the value can be negative.
		        /// SetEventState runs only when the recorded change moment has been reached, so the
		        /// state is not recomputed on each tick.
		        /// </summary>
		        void OnNTPDateChanged(DateTime currentDateTime)
		        {
		            var timeOffset = nextEventStateChangedDateTime - currentDateTime;
		            TimerUpdated(timeOffset);
		            if (timeOffset.TotalSeconds <= 0)
		            {
		                SetEventState();
		                Debug.LogFormat(
		                    "<color=purple>{0}. Event state changed from WeeklyEvent.OnNTPDateChanged(). Current state: {1}. Next state change dateTime: {2}</color>",
		                    GetType(), EventState, nextEventStateChangedDateTime);
		            }
		        }

		        /// <summary>
		        /// Before StartingTimePoint, the state is Preparation until the start time. After
		        /// it, the elapsed time is split into whole cycles and a remainder. For example,
		        /// with the 3/2/1-day cycle and 13.5 days elapsed, currentCycle is 2 and the
		        /// remainder is 1.5 days, so the state is Active and the next change is in 1.5
		        /// days.
		        /// </summary>
		        void SetEventState()
		        {
		            var timeOffset = ConfigAndDateLoader.Instance.NTPBasedDate - StartingTimePoint;
		            if (timeOffset.TotalSeconds < 0)
		            {
		                EventState = EventStates.Preparation;
		                nextEventStateChangedDateTime =
		                    ConfigAndDateLoader.Instance.NTPBasedDate.Add(timeOffset.Negate());
		                return;
		            }
		            // The reward is rebuilt from the stored config string on each recompute after
		            // the start point, so changes made to Reward in between are replaced.
		            Reward = QuestReward.Parse(rewardString);
		            currentCycle = Mathf.FloorToInt((float)(timeOffset.TotalSeconds / fullCycleDuration.TotalSeconds));
		            var timeOffsetInCycle = TimeSpan.FromSeconds(timeOffset.TotalSeconds -
		                                                         fullCycleDuration.TotalSeconds * currentCycle);
		            if (timeOffsetInCycle < finishAfter)
		            {
		                EventState = EventStates.Active;
		                nextEventStateChangedDateTime =
		                    ConfigAndDateLoader.Instance.NTPBasedDate.Add(finishAfter - timeOffsetInCycle);
		            }
		            else if (timeOffsetInCycle < preparationAfter)
		            {
		                EventState = EventStates.Inactive;
		                nextEventStateChangedDateTime =
		                    ConfigAndDateLoader.Instance.NTPBasedDate.Add(preparationAfter - timeOffsetInCycle);
		            }
		            else
		            {
		                EventState = EventStates.Preparation;
		                nextEventStateChangedDateTime =
		                    ConfigAndDateLoader.Instance.NTPBasedDate.Add(startAfter - timeOffsetInCycle);
		            }
		        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Must be called when the event is replaced, or the loader keeps calling into this object.
        /// </summary>
        public void Dispose()
        {
            ConfigAndDateLoader.Instance.Loaded -= OnDateLoaded;
            ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
        }
        #endregion

    }
