/*
 * Formats durations as short localized text, converts between DateTime and Unix seconds, and
 * parses time spans independently of culture. GetDurationText steps through days, hours, minutes
 * and seconds in that order on one shared StringBuilder, each step appending a whole count plus a
 * unit suffix and passing the remainder on. The suffixes are cached and refetched only when the
 * current language changes.
 */
using System;
using System.Threading;
using System.Text;
using System.Globalization;

public static class TimeUtils {
    /// <summary>
    /// Shared by every formatting call and cleared at the start of each.
    /// </summary>
    static StringBuilder builder = new StringBuilder();
    static string shortDay;
    static string shortHour;
    static string shortMinute;
    static string shortSecond;

    /// <summary>
    /// Starts at None so the first formatting call loads the suffixes once any real language is
    /// set.
    /// </summary>
    static LocalizationManager.Language lastLanguage = LocalizationManager.Language.None;

    public static TimeSpan TimezoneOffset {
        // Positive east of UTC, e.g. 2 hours where local time is UTC+2.
        get { return DateTime.Now - DateTime.UtcNow; }
    }

    static void UpdateTranslations() {
        // The four lookups run once per language switch, not on every call.
        if (LocalizationManager.Instance.CurrentLanguage != lastLanguage) {
            lastLanguage = LocalizationManager.Instance.CurrentLanguage;
            shortDay = LocalizationManager.Instance.Get("date.day");
            shortHour = LocalizationManager.Instance.Get("date.hour");
            shortMinute = LocalizationManager.Instance.Get("date.minute");
            shortSecond = LocalizationManager.Instance.Get("date.second");
        }
    }

    public static string GetDurationText(TimeSpan duration, int componentsCount = 2) {
        // componentsCount is how many units are shown, counted from the first written unit: 1 day
        // 5 h 30 min with 2 gives the day and hour parts.
        if (componentsCount > 2) {
            throw new InvalidOperationException("componentsCount > 2 is not implemented");
        }

        UpdateTranslations();

        builder.Length = 0;
        bool foundFirstComponent = false;
        if (componentsCount > 0) {
            TimeSpan reducedDuration;
            if (AppendDays(duration, foundFirstComponent, out reducedDuration) || foundFirstComponent) {
                foundFirstComponent = true;
                --componentsCount;
            }
            duration = reducedDuration;
        }
        if (componentsCount > 0) {
            TimeSpan reducedDuration;
            // Once a unit has been written, a following zero unit still uses up a slot while
            // writing nothing: 1 day 0 h 30 min with 2 gives only the day part.
            if (AppendHours(duration, foundFirstComponent, out reducedDuration) || foundFirstComponent) {
                foundFirstComponent = true;
                --componentsCount;
            }
            duration = reducedDuration;
        }
        if (componentsCount > 0) {
            TimeSpan reducedDuration;
            if (AppendMinutes(duration, foundFirstComponent, out reducedDuration) || foundFirstComponent) {
                foundFirstComponent = true;
                --componentsCount;
            }
            duration = reducedDuration;
        }
        if (componentsCount > 0) {
            TimeSpan reducedDuration;
            if (AppendSeconds(duration, foundFirstComponent, out reducedDuration) || foundFirstComponent) {
                foundFirstComponent = true;
                --componentsCount;
            }
            duration = reducedDuration;
        }

        return builder.ToString();
    }

    public static string GetDurationTextTotalSeconds(TimeSpan duration) {
        UpdateTranslations();

        builder.Length = 0;
        // Shows the whole duration as rounded seconds only, e.g. 2 min 30.6 s gives 151.
        AppendSeconds((int)Math.Round(duration.TotalSeconds));
        return builder.ToString();
    }

    static bool AppendDays(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration) {
        if (duration.TotalDays >= 1) {
            if (foundFirstComponent) {
                builder.Append(' ');
            }
            // Truncation keeps whole days only, e.g. 1.75 days writes 1 and passes on 18 hours.
            int days = (int)duration.TotalDays;
            AppendDays(days);
            reducedDuration = duration.Subtract(TimeSpan.FromDays(days));
            return true;
        } else {
            reducedDuration = duration;
            return false;
        }
    }

    static bool AppendHours(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration) {
        if (duration.TotalHours >= 1) {
            if (foundFirstComponent) {
                builder.Append(' ');
            }
            int hours = (int)duration.TotalHours;
            AppendHours(hours);
            reducedDuration = duration.Subtract(TimeSpan.FromHours(hours));
            return true;
        } else {
            reducedDuration = duration;
            return false;
        }
    }

    static bool AppendMinutes(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration) {
        if (duration.TotalMinutes >= 1) {
            if (foundFirstComponent) {
                builder.Append(' ');
            }
            int minutes = (int)duration.TotalMinutes;
            AppendMinutes(minutes);
            reducedDuration = duration.Subtract(TimeSpan.FromMinutes(minutes));
            return true;
        } else {
            reducedDuration = duration;
            return false;
        }
    }

    /// <summary>
    /// Unlike the larger units, this step always writes, so a duration under a minute still yields
    /// a seconds part; a negative duration skips every larger unit and ends here, e.g. -90 s writes
    /// -90.
    /// </summary>
    static bool AppendSeconds(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration) {
        if (foundFirstComponent) {
            builder.Append(' ');
        }
        int seconds = (int)duration.TotalSeconds;
        AppendSeconds(seconds);
        reducedDuration = duration.Subtract(TimeSpan.FromSeconds(seconds));
        return true;
    }

    static void AppendDays(int days) {
        builder.Append(days);
        builder.Append(shortDay);
    }

    static void AppendHours(int hours) {
        builder.Append(hours);
        builder.Append(shortHour);
    }

    static void AppendMinutes(int minutes) {
        builder.Append(minutes);
        builder.Append(shortMinute);
    }

    static void AppendSeconds(int seconds) {
        builder.Append(seconds);
        builder.Append(shortSecond);
    }

    public static int ConvertToUnixTimestamp(DateTime date) {
        // Local times are converted to UTC first; Utc and Unspecified values are taken as UTC.
        // Fractional seconds are truncated toward zero.
        TimeSpan diff = (date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date).Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        return (int)diff.TotalSeconds;
    }

    public static DateTime ConvertToDateTime(int unixTimestamp) {
        // The result has DateTimeKind.Utc and reverses ConvertToUnixTimestamp for whole seconds.
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimestamp);
    }

    public static TimeSpan ParseInvariant(string s) {
        CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
        // TimeSpan.Parse reads the current culture's format, so the thread culture is switched to
        // invariant for the call and restored afterwards.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        TimeSpan time = TimeSpan.Parse(s);
        Thread.CurrentThread.CurrentCulture = oldCulture;
        return time;
    }
}
