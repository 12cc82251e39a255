/*
 * Polls an update service at most once a day for a newer version and for news items. Verify checks
 * the CheckNews setting and the LastNewsCheck timestamp, then runs the version check to completion
 * before fetching news. CheckForNews filters each news element by version, target and license
 * state before passing it to NotifyIfNewNews. Failures are logged through ErrorReporter2 rather
 * than thrown, unless CheckForNewVersion is asked to rethrow.
 */
using NLog;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;

public static partial class NewsVerifier
{
    public static event NewsReceivedEventHandler NewsReceived;
    public static event NewsFailedEventHandler NewsFailed;

    public static void Verify()
    {
        try
        {
            if (!RegistrySettings.GetValue("CheckNews", true, true))
            {
                return;
            }

            var lastCheck = RegistrySettings.GetValue("LastNewsCheck", DateTime.MinValue, true);
            // Also runs when the stored time lies in the future, so a clock set back cannot stall
            // checks. The timestamp is stored before either request, so a failing request still
            // waits a day before the next try.
            if (lastCheck < DateTime.Now.AddDays(-1) || lastCheck > DateTime.Now)
            {
                RegistrySettings.SetValue("LastNewsCheck", DateTime.Now);
                // Wait blocks until the version check ends, and with throwOnFailure false its
                // errors are only logged.
                NewsVerifier.CheckForNewVersion(true, false).Wait();
                CheckForNews();
            }
        }
        catch (Exception ex)
        {
            ErrorReporter2.Error(ex, "Verify");
        }
    }

    public async static Task<Tuple<bool, int, int>> CheckForNewVersion(bool notifyClient, bool throwOnFailure)
    {
        var newLocalVersion = AppConstants.VersionNumber;
        var newLocalBuildNumber = 0;

        try
        {
            var httpWebRequest = WebRequest.Create(string.Format("https://updates.example/api/internal/agent/version/full"));
            var httpWebResponse = await httpWebRequest.GetResponseAsync();
            using (var stream = httpWebResponse.GetResponseStream())
            {
                if (stream == null)
                    return Tuple.Create(false, newLocalVersion, newLocalBuildNumber);

                using (var sr = new StreamReader(stream, Encoding.ASCII))
                {
                    var fileLine = await sr.ReadToEndAsync();
                    // The reply is split at its last dot: for "X.Y.42", "X.Y" goes to ParseVersion
                    // and 42 becomes the build number. A reply with no dot makes LastIndexOf
                    // return -1, so Substring throws into the catch below.
                    newLocalVersion = AppConstants.ParseVersion(fileLine.Substring(0, fileLine.LastIndexOf('.')));
                    newLocalBuildNumber = Int32.Parse(fileLine.Substring(fileLine.LastIndexOf('.') + 1));

                    // Only a strictly higher version notifies and returns true; an equal or lower
                    // one reaches the final return with false and the parsed numbers.
                    if (newLocalVersion > AppConstants.VersionNumber)
                    {
                        if (notifyClient)
                            NewsVerifier.NotifyClient(newLocalVersion, newLocalBuildNumber);
                        return Tuple.Create(true, newLocalVersion, newLocalBuildNumber);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Without rethrowing, the method returns false with whatever numbers were parsed
            // before the failure.
            if (throwOnFailure)
                throw;
            else
                ErrorReporter2.Error(ex, "CheckForNewVersion");
        }

        return Tuple.Create(false, newLocalVersion, newLocalBuildNumber);
    }

    private static void CheckForNews()
    {
        CultureInfo roRO = new CultureInfo("ro-RO", true);

        var versionParams = string.Format("version={0}", AppConstants.VersionNumber);

        var httpWebRequest = WebRequest.Create(string.Format("https://updates.example/api/internal/news?{0}", versionParams));
        using (var stream = httpWebRequest.GetResponse().GetResponseStream())
        {
            if (stream == null)
                return;

            using (var sr = new StreamReader(stream, Encoding.ASCII))
            {
                var xml = sr.ReadToEnd();
                if (string.IsNullOrEmpty(xml))
                    return;

                XmlDocument doc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                try
                {
                    foreach (XmlNode node in doc["news"])
                    {
                        // Any other child needs all five elements read below; a missing one gives
                        // a null indexer result, and the throw ends the whole loop in the catch.
                        if (node.NodeType != XmlNodeType.Comment && node.NodeType != XmlNodeType.XmlDeclaration)
                        {
                            var expiration = node["expiration"].InnerText;
                            var action = node["action"].InnerText;
                            var actionText = node["actionText"].InnerText;
                            var caption = node["caption"].InnerText;
                            var body = node["body"].InnerText;

                            if (node["version"] != null)
                            {
                                var version = Int32.Parse(node["version"].InnerText, roRO);
                                var compareOperator = node["versionComparator"].InnerText;

                                // The comparator is the relation the running version must have to
                                // the item's version: with 200, "<" keeps the item only below 200
                                // and ">" only above it. An unknown comparator keeps the item.
                                if ((compareOperator == "=" && version != AppConstants.VersionNumber) ||
                                    (compareOperator == "<" && AppConstants.VersionNumber >= version) ||
                                    (compareOperator == ">" && AppConstants.VersionNumber <= version))
                                    continue;
                            }

                            if (node["for"] != null && node["for"].InnerText.ToLower() != "netb")
                                continue;

                            // Items marked unregisteredOnly are skipped when IpcClient reports a
                            // license.
                            if (node["unregisteredOnly"] != null && Boolean.Parse(node["unregisteredOnly"].InnerText) &&
                                IpcClient.IsLicensed())
                                continue;

                            NotifyIfNewNews(expiration, action, actionText, caption, body);
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter2.Error(ex, "CheckForNews");
                }
            }
        }
    }

    private static void SetBlocked(bool blocked, string message)
    {
        RegistrySettings.SetClassesValue("IsBlocked", blocked);
        RegistrySettings.SetValue("BlockMessage", message);
    }

    /// <summary>
    /// Only "close", in any letter case, is handled; the return value reports whether the action
    /// was performed.
    /// </summary>
    private static bool ExecuteAction(string action)
    {
        if (action.ToLower() == "close")
        {
            Application.Exit();
            return true;
        }

        return false;
    }
}
