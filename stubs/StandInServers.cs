// Stand-in for the maker's servers that nbcmd reaches (not available here), on this machine: the
// activation server always refuses, the report server keeps each report it receives as a file in a
// folder, and the update server tells the version it is given and hands out the setup stand-in
// (NetBalancerSetup.exe); with a relay prefix, the sync relay (StandInRelay) answers there too. Run as:
// StandInServers.exe <prefix such as http://localhost:8090/> <report folder> [relay prefix or -] [version]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class StandInServers
{
    public static HttpListener Start(string prefix, string reportFolder, string version = null)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(listener.GetContext(), reportFolder, version);
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext context, string reportFolder, string version)
    {
        string answer;
        var path = context.Request.Url.AbsolutePath;
        if (path.EndsWith("/activate"))
        {
            answer = "ERROR:The registration code is not valid.";
        }
        else if (path.EndsWith("/api/internal/agent/version/full"))
        {
            answer = version;
        }
        else if (path.EndsWith("/downloads/NetBalancerSetup.exe"))
        {
            var setup = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetBalancerSetup.exe"));
            context.Response.OutputStream.Write(setup, 0, setup.Length);
            context.Response.Close();
            return;
        }
        else
        {
            Directory.CreateDirectory(reportFolder);
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                File.WriteAllText(Path.Combine(reportFolder, Guid.NewGuid() + ".txt"), reader.ReadToEnd());
            answer = "OK";
        }
        var bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public static void Main(string[] args)
    {
        Start(args[0], args[1], args.Length > 3 ? args[3] : null);
        if (args.Length > 2 && args[2] != "-")
            new StandInRelay(args[2], args[1]);
        Thread.Sleep(Timeout.Infinite);
    }
}
