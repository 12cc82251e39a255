// Stand-in for the report sending of the maker's BugReporting library (not available here): the
// report is put together from its providers and posted to the report server that the
// "ReportServer" setting names (StandInServers here); with no such setting it is not sent.
using System;
using System.Net;
using System.Text;

public delegate T ValueProvider<T>();

public class ActivationData
{
    public string Kind { get; set; }
    public string AppName { get; set; }
    public string Description { get; set; }
    public string Email { get; set; }
    public string ApplicationId { get; set; }
    public string AdditionalInformation { get; set; }
    public ValueProvider<string[]> ExtendedInformation { get; set; }
    public ValueProvider<string[]> Messages { get; set; }
    public ValueProvider<string> PriorityClasses { get; set; }
    public string OtherInformation { get; set; }
    public ValueProvider<string> Modules { get; set; }

    public static string CollectSystemInfo(bool full)
    {
        return string.Format("OS: {0}, CLR: {1}, 64-bit: {2}, processors: {3}", Environment.OSVersion,
            Environment.Version, Environment.Is64BitOperatingSystem, Environment.ProcessorCount);
    }
}

public static class ReportSubmitter
{
    public static bool SendReport(ActivationData data, bool silent)
    {
        var server = RegistrySettings.GetValue<string>("ReportServer", null, false);
        if (string.IsNullOrEmpty(server))
            return false;
        var report = new StringBuilder();
        report.AppendLine(data.AppName).AppendLine(data.Description).AppendLine(data.Email);
        report.AppendLine(string.Join(", ", data.ExtendedInformation()));
        report.AppendLine(string.Join(", ", data.Messages()));
        report.AppendLine(data.PriorityClasses()).AppendLine(data.OtherInformation);
        if (data.Modules != null)
            report.AppendLine(data.Modules());
        try
        {
            using (var client = new WebClient())
                client.UploadString(server + "/report", report.ToString());
            return true;
        }
        catch (WebException)
        {
            return false;
        }
    }
}
