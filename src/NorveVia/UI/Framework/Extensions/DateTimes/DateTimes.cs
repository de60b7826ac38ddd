/*
 * Helpers for FILETIME values: a range check, a conversion to a UTC DateTime, and a conversion to
 * local time that never throws.
 */
using System;

namespace NorveVia.UI.Framework.Extensions.DateTimes;

/// <summary>
/// Native times are FILETIME values: 100 ns ticks since 1601-01-01 UTC.
/// </summary>
public static class DateTimes
{
    /// <summary>
    /// DateTime.MaxValue expressed as a FILETIME, the upper bound of the valid range.
    /// </summary>
    private static readonly long MaxFileTime = DateTime.MaxValue.ToFileTimeUtc();

    /// <summary>
    /// Zero and negative values fail, so an unset time of 0 counts as invalid.
    /// </summary>
    public static bool IsValidTime(this long fileTime) => fileTime > 0 && fileTime <= MaxFileTime;

    public static DateTime DateTimeFrom(this long fileTime) => DateTime.FromFileTimeUtc(fileTime);

    public static DateTime ToLocalTimeSafe(this DateTime dateTime, bool isUtc)
    {
        // Only an Unspecified time depends on isUtc: it is returned as is when isUtc is false, and
        // marked UTC when isUtc is true; Local and Utc times ignore the flag.
        if (dateTime.Kind == DateTimeKind.Unspecified)
        {
            if (!isUtc)
            {
                return dateTime;
            }

            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        // Any exception from the conversion returns the input unchanged, already marked UTC where
        // that step applied.
        try
        {
            return dateTime.ToLocalTime();
        }
        catch (Exception)
        {
            return dateTime;
        }
    }
}
