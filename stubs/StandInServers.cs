// Stand-in for the maker's servers that nbcmd reaches (not available here), on this machine: the
// activation server always refuses, and the report server keeps each report it receives as a file
// in a folder; with a third prefix, the sync relay (StandInRelay) answers there too. Run as:
// StandInServers.exe <prefix such as http://localhost:8090/> <report folder> [relay prefix]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class StandInServers
{
    public static HttpListener Start(string prefix, string reportFolder)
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
                    Answer(listener.GetContext(), reportFolder);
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

    private static void Answer(HttpListenerContext context, string reportFolder)
    {
        string answer;
        if (context.Request.Url.AbsolutePath.EndsWith("/activate"))
        {
            answer = "ERROR:The registration code is not valid.";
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
        Start(args[0], args[1]);
        if (args.Length > 2)
            new StandInRelay(args[2]);
        Thread.Sleep(Timeout.Infinite);
    }
}
