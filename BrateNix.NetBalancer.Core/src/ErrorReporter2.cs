using BugReporting;
using JetBrains.Annotations;
using NLog;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Exceptions;
using BrateNix.NetBalancer.Core.Utils;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Windows.Forms;

/// <summary>
///     Provides logging and error reporting functionality for NetBalancer
/// </summary>
public static partial class ErrorReporter2
{
    /// <summary>
    ///     Helpful to disable reporting completely.
    /// </summary>
    public static bool IsReportingEnabled = true;

    private static readonly Logger _log = LogManager.GetLogger("nb_log");

    [NotNull]
    private static readonly ConcurrentDictionary<string, bool> _loggedExceptions = new ConcurrentDictionary<string, bool>();

    /// <summary>
    ///     Writes exception information to a log file with a DEBUG flag is set.
    /// </summary>
    /// <param name="e">An <see cref="Exception" /> object to log.</param>
    [Conditional("DEBUG")]
    public static void ReportDebugException([NotNull] Exception e)
    {
        ReportException(e);
    }

    private static bool IsKnown([NotNull] Exception e)
    {
        var key = e.ToString();
        if (_loggedExceptions.ContainsKey(key))
        {
            return true;
        }
        _loggedExceptions[key] = true;
        return false;
    }

    /// <summary>
    ///     Reports an exception only the first time it happens.
    /// </summary>
    /// <param name="e">An exception to log</param>
    /// <param name="description">Description of why an exception has happened.</param>
    /// <param name="showDialog">
    ///     If set to <c>True</c> and <paramref name="e" /> is not one of the user exceptions will show an
    ///     ordinary error message with an OK button.
    /// </param>
    /// <param name="sendReport">When set to a true the exception is written to the log.</param>
    /// <param name="callerName">A member that calls this method.</param>
    /// <param name="filePath">A file which contains this member.</param>
    /// <param name="lineNumber">A line number where <paramref name="callerName" /> has been called.</param>
    public static void ReportOnce([NotNull] Exception e, string description = "", bool showDialog = true, bool sendReport = true,
        [CallerMemberName] string callerName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (IsKnown(e))
        {
            return;
        }
        ReportException(e, description, showDialog, sendReport, callerName, filePath, lineNumber);
    }

    /// <summary>
    ///     Writes an exception information to a log file and offers to send a report for unknown exceptions.
    /// </summary>
    /// <param name="e">An exception to log</param>
    /// <param name="description">Description of why an exception has happened.</param>
    /// <param name="showDialog">
    ///     If set to <c>True</c> and <paramref name="e" /> is not one of the user exceptions will show an
    ///     ordinary error message with an OK button.
    /// </param>
    /// <param name="sendReport">When set to a true the exception is written to the log.</param>
    /// <param name="callerName">A member that calls this method.</param>
    /// <param name="filePath">A file which contains this member.</param>
    /// <param name="lineNumber">A line number where <paramref name="callerName" /> has been called.</param>
    public static void ReportException([NotNull] Exception e, string description = "", bool showDialog = true, bool sendReport = true,
        [CallerMemberName] string callerName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (!showDialog || e is RemotingException || e is DriverLoadException || e is ApplicationException || e is ProOnlyException)
        {
            // Show a ordindary error dialog without asking users to send a report.
            MessageBox.Show(description + " " + e.Message,
                "Error - " + AppConstants.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        if (sendReport)
        {
            Log(e, callerName, filePath, lineNumber);
        }

        // A less frightening message with more info than simple NLog.Error.
        string shortText = e.InnerException?.Message ?? e.Message;
        var resp = MessageBox.Show(shortText + Environment.NewLine + description + Environment.NewLine + Environment.NewLine +
                                   Localizer.Localize("Would you like to send a report?", 1604, new object[0]),
            "Error - " + AppConstants.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
        if (resp == DialogResult.Yes)
        {
            try
            {
                ShowReportForm(description, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Localizer.Localize("Error", 1606, new object[0]) + ": " + ex.Message, Localizer.Localize("Error", 1606, new object[0]),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    ///     Creates a bug report dialog filled with the current application data.
    /// </summary>
    /// <param name="description">Description of why an exception has happened.</param>
    /// <param name="exception">An exception to report.</param>
    [NotNull]
    public static BugReportForm CreateReportForm(string description = null, Exception exception = null)
    {
        string otherInfo = JsonExtensions.ToJson(new OtherInfo
        {
            Priorities = IpcClient.Priorities,
            Rules = IpcClient.GetController().TrafficRules,
            Filters = IpcClient.GetController().TrafficFilters
        }, false);

        return new BugReportForm(AppConstants.AppTitle + " " + AppConstants.BuildDays, exception, description,
            () => IpcClient.GetController().GetPriorityNames(),
            () => IpcClient.GetController().GetFilterNames(),
            () => JsonExtensions.ToJson(IpcClient.Settings, true),
            AppConstants.ApplicationVersionInt, AppConstants.InstallerDownloadUrl, AppConstants.AgentVersionUrl, otherInfo);
    }

    /// <summary>
    ///     Shows a bug report dialog.
    /// </summary>
    /// <param name="description">Description of why an exception has happened.</param>
    /// <param name="exception">An exception to report.</param>
    public static void ShowReportForm(string description, Exception exception)
    {
        ((Form)CreateReportForm(description, exception)).ShowDialog();
    }
}
