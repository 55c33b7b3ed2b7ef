/*
 * Turns a DateTime into localized text: either a relative phrase measured against the local clock,
 * or the culture's full date and time pattern. FormatDistanceToNow sorts the gap into second,
 * minute, hour, day, week, month or year buckets and truncates each count. It builds the text from
 * Lepo.i18n.Translator keys, with separate key sets for future and past. Both methods return an
 * empty string for DateTime.MinValue.
 */
using System;
using System.Globalization;

namespace ELRIBEX.Components.Helpers;
public static class DateTimeExtensions
    {
        /// <summary>
        /// Formats a DateTime to a human-readable "time ago" string (e.g., "5 minutes ago", "2 hours ago").
        /// </summary>
        public static string FormatDistanceToNow(this DateTime dateTime, bool includeSeconds = true)
        {
            // MinValue is treated as "no date" and yields an empty string, not a distance of
            // roughly two thousand years.
            if (dateTime == DateTime.MinValue)
            {
                return string.Empty;
            }

            // The gap is measured against the local clock; the Kind of dateTime is not consulted.
            DateTime now = DateTime.Now;

            TimeSpan timeSpan = now - dateTime;

            // Future dates use their own keys and ignore includeSeconds; anything under 60 seconds
            // ahead gets the single seconds phrase.
            if (timeSpan.TotalMilliseconds < 0)
            {
                TimeSpan futureTimeSpan = dateTime - now;

                if (futureTimeSpan.TotalSeconds < 60) return Lepo.i18n.Translator.String("time.future.seconds");
                // The int cast truncates counts; for example, 90 minutes ahead fails the minutes
                // test and reports 1 hour.
                if (futureTimeSpan.TotalMinutes < 60) return Lepo.i18n.Translator.PluralFormat("time.future.minute", "time.future.minutes", (int)futureTimeSpan.TotalMinutes);
                if (futureTimeSpan.TotalHours < 24) return Lepo.i18n.Translator.PluralFormat("time.future.hour", "time.future.hours", (int)futureTimeSpan.TotalHours);
                if (futureTimeSpan.TotalDays < 7) return Lepo.i18n.Translator.PluralFormat("time.future.day", "time.future.days", (int)futureTimeSpan.TotalDays);
                // Weeks and months use fixed 7- and 30-day units: 20 days ahead gives 2 weeks, and
                // 45 days gives 1 month.
                if (futureTimeSpan.TotalDays < 30) return Lepo.i18n.Translator.PluralFormat("time.future.week", "time.future.weeks", (int)(futureTimeSpan.TotalDays / 7));
                if (futureTimeSpan.TotalDays < 365) return Lepo.i18n.Translator.PluralFormat("time.future.month", "time.future.months", (int)(futureTimeSpan.TotalDays / 30));
                return Lepo.i18n.Translator.PluralFormat("time.future.year", "time.future.years", (int)(futureTimeSpan.TotalDays / 365));
            }

            // With includeSeconds false, both second buckets are skipped.
            if (includeSeconds && timeSpan.TotalSeconds < 10)
            {
                return Lepo.i18n.Translator.String("time.ago.justNow");
            }
            else if (includeSeconds && timeSpan.TotalSeconds < 60)
            {
                // The translated pattern receives the whole number of seconds, from 10 to 59.
                return string.Format(Lepo.i18n.Translator.String("time.ago.seconds"), (int)timeSpan.TotalSeconds);
            }
            else if (timeSpan.TotalMinutes < 1)
            {
                // Reached only when includeSeconds is false, because otherwise every gap under 60
                // seconds has already returned above.
                return Lepo.i18n.Translator.String("time.ago.lessThanMinute");
            }
            else if (timeSpan.TotalMinutes < 60)
            {
                return Lepo.i18n.Translator.PluralFormat("time.ago.minute", "time.ago.minutes", (int)timeSpan.TotalMinutes);
            }
            else if (timeSpan.TotalHours < 24)
            {
                return Lepo.i18n.Translator.PluralFormat("time.ago.hour", "time.ago.hours", (int)timeSpan.TotalHours);
            }
            else if (timeSpan.TotalDays < 7)
            {
                return Lepo.i18n.Translator.PluralFormat("time.ago.day", "time.ago.days", (int)timeSpan.TotalDays);
            }
            else if (timeSpan.TotalDays < 30)
            {
                // 7 to 29 days gives 1 to 4 weeks. Exactly one week, days 7 through 13, uses the
                // "last week" phrase instead of a count.
                int weeks = (int)(timeSpan.TotalDays / 7);
                return weeks == 1 ? Lepo.i18n.Translator.String("time.ago.lastWeek") : Lepo.i18n.Translator.PluralFormat("time.ago.week", "time.ago.weeks", weeks);
            }
            else if (timeSpan.TotalDays < 365)
            {
                // 30 to 364 days maps to 1 to 12 months, so 360 to 364 days reports 12 months.
                int months = (int)(timeSpan.TotalDays / 30);
                return months == 1 ? Lepo.i18n.Translator.String("time.ago.lastMonth") : Lepo.i18n.Translator.PluralFormat("time.ago.month", "time.ago.months", months);
            }
            else
            {
                // 365 to 729 days gives 1, which uses the "last year" phrase; leap days are not
                // counted.
                int years = (int)(timeSpan.TotalDays / 365);
                return years == 1 ? Lepo.i18n.Translator.String("time.ago.lastYear") : Lepo.i18n.Translator.PluralFormat("time.ago.year", "time.ago.years", years);
            }
        }

        /// <summary>
        /// Formats a DateTime to a full, user-friendly date/time string (e.g., "Monday, January 15, 2024 at 3:45 PM").
        /// </summary>
        public static string FormatFullDate(this DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
            {
                return string.Empty;
            }
            // The "F" standard format gives the culture's long date plus long time. If it throws,
            // the overload without a provider is tried, and a failure there propagates.
            try
            {
                return dateTime.ToString("F", CultureInfo.CurrentCulture);
            }
            catch
            {
                return dateTime.ToString("F");
            }
        }
    }
