using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using BrateNix.NetBalancer.Core.Utils;

/// <summary>
/// Usage events of the service and its clients: kept in the database, and sent in batches to the
/// telemetry address while telemetry is on.
/// </summary>
public static class ErrorReporter
{
    public static void SendTelemetry(TimeUtil.TelemetryType type, string text, string referer)
    {
        if (CoreSettings.Settings.TelemetryEnabled)
            Database.AddTelemetry(type, text, referer);
    }

    /// <summary>
    /// Posts the stored events as JSON and removes them once the address took them.
    /// </summary>
    public static async Task SendTelemetry(Guid machineId, string version, string url)
    {
        if (!CoreSettings.Settings.TelemetryEnabled)
            return;
        var rows = await FSharpAsync.StartAsTask(SqlExecutor.QueryRowsAsync("SELECT at, category, name, value FROM telemetry", FSharpList<object>.Empty), null, null);
        if (rows.Count == 0)
            return;
        var body = JsonExtensions.ToJson(new { MachineId = machineId, Version = version, Events = rows }, false);
        using (var client = new WebClient())
        {
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            await client.UploadDataTaskAsync(url, Encoding.UTF8.GetBytes(body));
        }
        await SqlExecutor.Enqueue(SqlExecutor.SqlCommand.DeleteTelemetry, FSharpList<object>.Empty);
    }
}
