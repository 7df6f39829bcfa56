#region Using Directives

using System;
using System.Threading;
using Sysazo.Lemoon.Properties;

#endregion

namespace Sysazo.Lemoon.Helpers
{
    /// <summary>
    /// Provides helper methods for working with dates that cannot be localized through normal .NET.
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Converts a possibly nullable date time into a localized (trimmed) string.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static String ToText(this DateTime? date)
        {
            if (!date.HasValue) return String.Empty;
            return date.Value.ToText();
        }

        /// <summary>
        /// Converts a date time into a localized (trimmed) string.
        /// </summary>
        /// <returns></returns>
        public static String ToText(this DateTime date)
        {
            // Convert from UTC to local time.
            date = date.ToLocal();
            // Now is converted as well, so the calendar-day comparisons below both use local day
            // boundaries.
            DateTime now = DateTime.UtcNow.ToLocal();
            
            // Convert.ToInt32 rounds to the nearest whole minute, with halves going to the even
            // number, so 89 seconds gives 1 and 150 seconds gives 2.
            Int32 minutes = Convert.ToInt32(now.Subtract(date).TotalMinutes);

            if (minutes < 60)
            {
                // A negative difference means the date lies in the future, so only the time of day
                // is shown.
                if (minutes < 0) return date.ToString("t");
                if (minutes == 0) return Resources.ZeroMinutesAgo;
                if (minutes == 1) return Resources.OneMinuteAgo;

                return String.Format(Resources.NumberOfMinutesAgo, minutes);
            }
            // From here on the date is at least 60 minutes in the past.
            if (date.Date == now.Date)
            {
                return date.ToString("t");
            }
            else if (date.Date.AddDays(1) == now.Date)
            {
                return Resources.Yesterday;
            }
            else if (date.Year == now.Year)
            {
                // Swedish places the day before the month.
                if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "sv")
                {
                    return date.ToString("d MMM");
                }

                return date.ToString("MMM d");
            }
            else
            {
                return date.ToString("MMM yyyy");
            }
        }

        /// <summary>
        /// Converts a possibly nullable UTC date time into a nullable local date time.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime? ToLocal(this DateTime? date)
        {
            if (date == null) return null;

            return date.Value.ToLocal();
        }

        /// <summary>
        /// Converts a UTC date time into a local date time.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime ToLocal(this DateTime date)
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged.
            return date.ToLocalTime();
        }
    }
}
