/*
 * Formats an optional time: empty for null, the time alone when the date is today locally, and
 * otherwise the full date and time in the current culture.
 */
using System;
using System.Globalization;

public static class DateTimeFormatter
{
    public static string FormatOptionalDateTime(DateTime? value)
    {
        if (!value.HasValue)
            return "";

        if (value.Value.Date == DateTime.Now.Date)
            return value.Value.ToLongTimeString();

        return value.Value.ToString(CultureInfo.CurrentCulture);
    }
}
