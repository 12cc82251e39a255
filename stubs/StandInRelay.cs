// Stand-in for the sync relay (a server that commands other machines; not available here): it keeps
// each EventsReport it is sent as a file (<time>.report) in its folder and answers OkReply, carrying the
// commands dropped into the folder as files (<name>.command, one Command as JSON each), each once: a
// command sent is renamed <name>.command.sent. A GET answers the address the caller is seen under (the
// external address lookup).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Events;

public class StandInRelay
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string folder;

    public StandInRelay(string prefix, string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (listener.IsListening)
                    Answer(listener.GetContext());
            }
            catch (Exception)
            {
                // stopped
            }
        }) { IsBackground = true }.Start();
    }

    private void Answer(HttpListenerContext context)
    {
        // a GET is the lookup of the address the caller is seen under
        if (context.Request.HttpMethod == "GET")
        {
            var address = Encoding.UTF8.GetBytes(context.Request.RemoteEndPoint.Address.ToString());
            context.Response.OutputStream.Write(address, 0, address.Length);
            context.Response.Close();
            return;
        }
        // written whole under a name of its own, so that no half of one is read
        var report = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".report");
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            File.WriteAllText(report + ".part", reader.ReadToEnd());
        File.Move(report + ".part", report);
        var reply = new OkReply();
        foreach (var file in Directory.GetFiles(folder, "*.command"))
        {
            try
            {
                reply.Commands = reply.Commands.Concat(new[] { File.ReadAllText(file).FromJson<Command>() }).ToArray();
                File.Move(file, file + ".sent");
            }
            catch (Exception)
            {
                // not whole yet: sent with a later reply
            }
        }
        var bytes = Encoding.UTF8.GetBytes(reply.ToJson());
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public void Stop()
    {
        listener.Close();
    }
}
