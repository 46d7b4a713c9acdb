using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// Manages local date time.
/// </summary>
class TimeManager : SaveGame.ISaveable
{
    /// <summary>
    /// The singleton TimeManager instance.
    /// </summary>
    private static TimeManager instance = new TimeManager();

    /// <summary>
    /// Indicates whether instance of class is ready to work.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// Marhaled local date.
    /// </summary>
    private DateTime localDate;

    /// <summary>
    /// A constructor of the TimeManager object.
    /// </summary>
    public TimeManager()
    {
    }

    /// <summary>
    /// Gets the singleton TimeManager instance.
    /// </summary>
    /// <value>The singleton.</value>
    public static TimeManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Get local date while respecting clock quirks.
    /// </summary>
    /// <remarks>
    /// Makes sure that time increases monotonously even if user changes device clock.
    /// </remarks>
    /// <exception cref="InvalidOperationException">
    /// The savegame has not been loaded yet.
    /// </exception>
    /// <value>The local date which is increases monotonously.</value>
    public DateTime LocalDate
    {
        get
        {
            if (!isLoaded)
                throw new InvalidOperationException("TimeManager is not loaded");

            UpdateLocalDate();
            return localDate;
        }
    }

    /// <summary>
    /// Calculated local date.
    /// </summary>
    /// <remarks>
    /// WARNING: This date can suddenly increase or decrease due to clock manipulations.
    /// </remarks>
    private DateTime CalculatedLocalDate
    {
        get { return UpdateLocalDate(); }
    }

    /// <summary>
    /// Save the TimeManager object.
    /// </summary>
    /// <param name="saverLocal">The local mobile device saver.</param>
    /// <param name="saverServer">The server saver.</param>
    void ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("TimeManager.LocalDate", localDate);
    }

    /// <summary>
    /// Method called prior to deserialization. It can be used to reset the state of
    /// the receiver.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    /// <summary>
    /// Load the TimeManager object.
    /// </summary>
    /// <param name="loaderLocal">The local mobile device loader.</param>
    /// <param name="loaderServer">The server loader.</param>
    void ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        if (!loaderServer.LoadItem("TimeManager.LocalDate", out localDate, DateTime.MinValue))
            localDate = UpdateLocalDate();

        isLoaded = true;
    }

    /// <summary>
    /// Update local date.
    /// </summary>
    /// <returns>Updated local date.</returns>
    private DateTime UpdateLocalDate()
    {
        // Convert NTP time to local time.
        DateTime calculatedLocalDate = ConfigAndDateLoader.Instance.NTPBasedDate + TimeUtils.TimezoneOffset;

        // Local date should never go into past.
        if (calculatedLocalDate > localDate)
            localDate = calculatedLocalDate;

        return calculatedLocalDate;
    }

    /// <summary>
    /// Get remaining time until provided local date.
    /// </summary>
    /// <param name="futureLocalDate">Future local date.</param>
    /// <returns>Remaining time.</returns>
    public TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate)
    {
        DateTime now = UpdateLocalDate();
        TimeSpan remaining = futureLocalDate - now;

        if (remaining.Ticks < 0)
            remaining = TimeSpan.Zero;

        return remaining;
    }
}
