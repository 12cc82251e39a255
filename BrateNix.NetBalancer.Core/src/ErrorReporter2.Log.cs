using System;
using System.IO;

public static partial class ErrorReporter2
{
    /// <summary>
    ///     Writes an exception with the place it was caught to the log, while reporting is enabled.
    /// </summary>
    public static void Log(Exception e, string callerName, string filePath, int lineNumber)
    {
        if (IsReportingEnabled)
        {
            _log.Error(e, "{0} ({1}:{2})", callerName, Path.GetFileName(filePath), lineNumber);
        }
    }

    /// <summary>
    ///     Logs an exception, once for each distinct one.
    /// </summary>
    public static void Report(this Exception e, string where = null)
    {
        if (!IsKnown(e))
        {
            Error(e, where);
        }
    }

    public static void LogError(this Exception e)
    {
        e.Report();
    }

    public static void Error(Exception e, string where)
    {
        if (IsReportingEnabled)
        {
            _log.Error(e, where ?? string.Empty);
        }
    }

    public static void Info(this string format, params object[] args)
    {
        _log.Info(format, args);
    }

    public static void Trace(string format, params object[] args)
    {
        _log.Trace(format, args);
    }
}
