/*
 * Sends a license activation request to a licensing server on a worker thread and returns the
 * response body as text. Meanwhile the calling thread keeps pumping window messages until the
 * worker ends, then rethrows any error the worker caught. Also gives the process uptime and a
 * browser activation address.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

public static class LicenseActivator
{
    public static string Activate(string userName, string regCode, long machineId, Guid syncId)
    {
        // The worker writes these two values, and the caller reads them only after the wait loop
        // sees the thread has ended.
        var result = "";
        Exception exception = null;
        var t = new Thread(delegate()
                               {
                                   try
                                   {
                                       // The server base comes from the ActivationServer registry
                                       // value, with a default. The user name and registration
                                       // code are trimmed and URL-escaped.
                                       var req = WebRequest.Create(string.Format(RegistrySettings.GetValue("ActivationServer", "https://licensing.example", false) + "/api/internal/billing/activate?version={0}&username={1}&regcode={2}&machineid={3}&machinename={4}&syncId={5}", AppConstants.Version, Uri.EscapeDataString(userName.Trim()),
                                                                                 Uri.EscapeDataString(regCode.Trim()), machineId, Environment.MachineName, syncId));
                                       // A fresh connection group name keeps this request from
                                       // sharing pooled connections with other groups.
                                       req.ConnectionGroupName = Guid.NewGuid().ToString();
                                       req.Headers[HttpRequestHeader.Pragma] = "no-cache";
                                       req.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                                       req.Timeout = 60 * 1000;
                                       req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                                       var stream = req.GetResponse().GetResponseStream();
                                       if (stream == null)
                                       {
                                           throw new ApplicationException("A network error has occured, please try again later.");
                                       }

                                       using (var resp = new StreamReader(stream, Encoding.UTF8))
                                       {
                                           result = resp.ReadToEnd();
                                       }
                                   }
                                   catch (Exception ex)
                                   {
                                       exception = ex;
                                   }
                               });

        t.Start();

        // UI blocker
        while (t.IsAlive)
        {
            // Processes pending window messages every 50 ms, so the window stays responsive while
            // the request runs, for up to the 60 s timeout.
            Application.DoEvents();
            Thread.Sleep(50);
        }

        if (exception != null)
        {
            // The caller receives the worker's exception object, including its type and message.
            throw exception;
        }

        return result;
    }

    /// <summary>
    /// Builds the browser form of the activation address, with no sync ID, for activating outside
    /// the app.
    /// </summary>
    /// <summary>
    /// Seconds this program has been running.
    /// </summary>
    public static long GetUptime()
    {
        // Whole seconds from the process start time to now, truncated.
        return (long)(DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalSeconds;
    }

    public static string BuildActivationUrl(string userName, string regCode, long machineId)
    {
        // Uses the fixed host, not the ActivationServer value that Activate reads.
        return string.Format("https://licensing.example/activate?version={0}&username={1}&regcode={2}&machineid={3}&machinename={4}", AppConstants.Version, Uri.EscapeDataString(userName.Trim()),
            Uri.EscapeDataString(regCode.Trim()), machineId, Environment.MachineName);
    }
}
