using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps made objects for reuse: Get hands out a kept one or makes a new one, Put returns it.
/// </summary>
public class ObjectPool<T>
{
    private readonly ConcurrentBag<T> items = new ConcurrentBag<T>();
    private readonly Func<T> create;
    private readonly Action<T> destroy;
    private readonly Action<T> reset;

    public ObjectPool(Func<T> create, Action<T> destroy, Action<T> reset)
    {
        this.create = create;
        this.destroy = destroy;
        this.reset = reset;
    }

    public T Get()
    {
        T item;
        return items.TryTake(out item) ? item : create();
    }

    public void Put(T item)
    {
        reset?.Invoke(item);
        items.Add(item);
    }

    /// <summary>Releases every kept object</summary>
    public void Clear()
    {
        T item;
        while (items.TryTake(out item))
            destroy?.Invoke(item);
    }
}

/// <summary>
/// The engine's clock: milliseconds since 1970, UTC.
/// </summary>
public static class TimeKeeper
{
    public static long UtcNow()
    {
        return (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
    }
}

/// <summary>
/// Bytes that crossed every balanced adapter since the service started.
/// </summary>
public static class TrafficTotals
{
    public static ulong TotalUploaded;
    public static ulong TotalDownloaded;
}

/// <summary>
/// Runs jobs at a first time and then every so many minutes (or once, for none), on the thread
/// that calls RunPending.
/// </summary>
public class TaskScheduler
{
    private class Job
    {
        public Action Action;
        public DateTime Next;
        public int? RepeatMinutes;
    }

    private readonly List<Job> jobs = new List<Job>();

    public void Schedule(Action action, DateTime firstRun, int? repeatMinutes)
    {
        lock (jobs)
            jobs.Add(new Job { Action = action, Next = firstRun, RepeatMinutes = repeatMinutes });
    }

    public void RunPending()
    {
        Job[] due;
        lock (jobs)
        {
            due = jobs.Where(j => j.Next <= DateTime.Now).ToArray();
            foreach (var job in due)
            {
                if (job.RepeatMinutes.HasValue)
                    job.Next = DateTime.Now.AddMinutes(job.RepeatMinutes.Value);
                else
                    jobs.Remove(job);
            }
        }
        foreach (var job in due)
        {
            try
            {
                job.Action();
            }
            catch (Exception ex)
            {
                ex.Report("Scheduler");
            }
        }
    }
}
