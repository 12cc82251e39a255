// Stand-in for the sync relay (a server that commands other machines; not available here): it keeps
// each EventsReport it is sent and answers OkReply, carrying the commands queued for the machine; a
// GET answers the address the caller is seen under (the external address lookup).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Events;

public class StandInRelay
{
    private readonly HttpListener listener = new HttpListener();
    public readonly ConcurrentQueue<EventsReport> Reports = new ConcurrentQueue<EventsReport>();
    public readonly ConcurrentQueue<Command> Commands = new ConcurrentQueue<Command>();

    public StandInRelay(string prefix)
    {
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
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            Reports.Enqueue(reader.ReadToEnd().FromJson<EventsReport>());
        var reply = new OkReply();
        Command command;
        while (Commands.TryDequeue(out command))
            reply.Commands = reply.Commands.Concat(new[] { command }).ToArray();
        var bytes = Encoding.UTF8.GetBytes(reply.ToJson());
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public void Stop()
    {
        listener.Close();
    }
}
