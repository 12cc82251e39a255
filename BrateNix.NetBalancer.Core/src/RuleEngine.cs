/*
 * Matches packets against an ordered list of traffic rules and counts each rule's traffic for
 * rules with a volume condition. Matched traffic goes into a live TrafficMonitor. ResetTraffic
 * records the monitor's nonzero counts into a TrafficStorer2 history and restarts the monitor, and
 * CheckCondition compares history plus live counts against each threshold. Condition results are
 * cached briefly per rule id. When a rules file is configured, GetFirstMatch reloads it
 * periodically on a thread-pool thread.
 */
using Newtonsoft.Json;
using NLog;
using PacketDotNet;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Exceptions;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public class RuleEngine
{
    #region fields
    /// <summary>
    /// Cache lifetime for condition results whose time unit is not seconds; second-based results
    /// expire after 250 ms.
    /// </summary>
    private const int CACHE_VALID_TIME_MS = 3000;
    private TrafficRule[] _rules = new TrafficRule[0];
    private TrafficStorer2<Guid> hist = new TrafficStorer2<Guid>(60);
    private readonly TrafficMonitor<Guid> monitor = new TrafficMonitor<Guid>(1000);
    private Dictionary<Guid, MatchCacheEntry> cache = new Dictionary<Guid, MatchCacheEntry>();
    /// <summary>
    /// MinValue makes the first GetFirstMatch with a rules file configured schedule a reload at
    /// once.
    /// </summary>
    private DateTime lastRulesFileCheck = DateTime.MinValue;
    #endregion

    #region events
    public event EventHandler<SettingsEventArgs> TrafficUpdated;
    public event EventHandler<SettingsEventArgs> RulesUpdated;
    #endregion

    #region ctor
    public RuleEngine()
    {
        monitor.MonitorNotificationRaised += (sender, e) => ErrorReporter2.Error(e.Exception, ".ctor");
    }
    #endregion

    #region props
    public TrafficRule[] Rules
    {
        get
        {
            if (_rules == null)
                _rules = new TrafficRule[0];

            // Unlicensed installs with a status code below 1 get no rules: the list is dropped and
            // ProOnlyException is thrown, which GetFirstMatch turns into no match.
            var shouldLimit = !LicenseValidator.IsLicensed() && LicenseValidator.GetStatusCode() < 1;
            if (_rules.Length > 0 && shouldLimit)
            {
                _rules = _rules.Take(0).ToArray();

                throw new ProOnlyException("Rules");
            }

            return _rules;
        }
        set
        {
            _rules = value;
        }
    }
    #endregion
    #region public methods
    /// <summary>
    /// Collects Traffic data since last StartTrafficMonitor call.
    /// </summary>
    public void ResetTraffic()
    {
        CollectTraffic();
        monitor.StartTrafficMonitor();
    }

    public BrateNix.NetBalancer.Core.TrafficData<Guid>[] GetTrafficData()
    {
        return monitor.GetTraffic();
    }

    public PacketData<Guid>[] GetPacketData()
    {
        return monitor.GetPackets();
    }

    public BrateNix.NetBalancer.Core.TrafficData<Guid>[] GetTrafficSnapshot()
    {
        return monitor.GetTotals();
    }

    public ulong GetIncoming(Guid id, bool reset)
    {
        return monitor.GetIncoming(id, reset);
    }

    public ulong GetOutgoing(Guid id, bool reset)
    {
        return monitor.GetOutgoing(id, reset);
    }

    /// <summary>
    /// A null ids selects every rule here. The whole match cache is cleared either way, so no
    /// cached condition result outlives its reset counters.
    /// </summary>
    public void ResetCounters(Guid[] ids = null)
    {
        foreach (var rule in this._rules)
        {
            if (ids == null || ids.Contains(rule.Id))
            {
                rule.LastActiveAt = null;
                rule.Packets = 0;
            }
        }

        monitor.ResetTrafficMonitor(ids);

        cache.Clear();

        hist.RemoveItems(ids);
    }

    /// <summary>
    /// Rules with a condition take priority: the first pass returns the first enabled rule whose
    /// enabled condition holds and whose filter matches. Only then does the first matching
    /// unconditioned rule win. If conditioned rule A fails its threshold and plain rule B matches,
    /// B is returned. Errors are logged and give null.
    /// </summary>
    public TrafficRule GetFirstMatch(PacketState packet, int procId, string appName)
    {
        try
        {
            if (CoreSettings.Settings.UseRulesFile && DateTime.Now > lastRulesFileCheck.AddMinutes(CoreSettings.Settings.RulesFileInterval))
            {
                // Set before queuing, so packets within the interval queue no further reloads.
                lastRulesFileCheck = DateTime.Now;
                ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshRulesFile));
            }

            var rules = this.Rules;

            foreach (var rule in rules)
            {
                if (rule.Enabled && rule.Condition != null && rule.Condition.enabled && RuleMatcher.MatchesRule(rule, packet, procId, appName) && CheckCondition(rule))
                    return rule;
            }

            foreach (var rule in rules)
            {
                if (rule.Enabled)
                {
                    if (rule.Condition == null || !rule.Condition.enabled)
                    {
                        if (RuleMatcher.MatchesRule(rule, packet, procId, appName))
                            return rule;
                    }
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            ErrorReporter2.Error(ex, "GetFirstMatch");

            return null;
        }
    }

    /// <summary>
    /// Null from DataStorer becomes an empty array, then the monitor data and history are reloaded
    /// from fixed files. Errors are logged, and forceReload also rethrows them.
    /// </summary>
    public void LoadRules(string data, bool forceReload = false)
    {
        try
        {
            this.Rules = DataStorer.Load(data, (TrafficRule[])null, forceReload) ?? new TrafficRule[0];

            monitor.LoadSnapshot($"{AppConstants.CommonDataFolder}\\TrafficRules.xml.zip");
            monitor.LoadIntervals($"{AppConstants.CommonDataFolder}\\PacketsRules.xml.zip");

            hist = TrafficStorer2<Guid>.Load($"{AppConstants.CommonDataFolder}\\TrafficRulesHistory.xml.zip", 60);
        }
        catch (Exception ex)
        {
            ErrorReporter2.Error(ex, "Load");
            if (forceReload)
                throw;
        }
    }

    /// <summary>
    /// Every matching conditioned rule is counted so its threshold sees all its traffic. Among
    /// unconditioned rules only the first match is counted, the same rule GetFirstMatch's second
    /// pass picks.
    /// </summary>
    public void RecordMatch(PacketState packet, int procId, string appName)
    {
        bool notified = false;
        foreach (var rule in this.Rules)
        {
            if (rule.Enabled && RuleMatcher.MatchesRule(rule, packet, procId, appName))
            {
                if (rule.Condition != null && rule.Condition.enabled)
                {
                    monitor.AddTraffic(packet.IsOutbound, packet.PacketLength, rule.Id);
                    rule.Packets++;
                    rule.LastActiveAt = DateTime.Now;
                }
                else if (!notified)
                {
                    monitor.AddTraffic(packet.IsOutbound, packet.PacketLength, rule.Id);
                    rule.Packets++;
                    rule.LastActiveAt = DateTime.Now;
                    notified = true;
                }
            }
        }
    }

    /// <summary>
    /// Gives a null Cond for rules without an enabled condition, which IsRuleAllowed treats as
    /// allowed; results are computed lazily during enumeration.
    /// </summary>
    public IEnumerable<Condition> EnumerateConditions()
    {
        foreach (var rule in this.Rules)
        {
            yield return new Condition
            {
                RuleId = rule.Id,
                Cond = rule.Condition == null || !rule.Condition.enabled ? (bool?)null : CheckCondition(rule)
            };
        }
    }

    /// <summary>
    /// Writes the rules to a file, in the format its name gives.
    /// </summary>
    public void SaveRules(string path)
    {
        DataStorer.SaveToFile(_rules ?? new TrafficRule[0], path);
    }
    #endregion
    #region private methods
    private void CollectTraffic()
    {
        try
        {
            var items = monitor.GetTraffic();

            var list = new List<TrafficItem<Guid>>();

            for (var i = 0; i < items.Length; i++)
            {
                var trafficData = items[i];
                if (trafficData.Incoming > 0 || trafficData.Outgoing > 0)
                {
                    var data = new TrafficItem<Guid>
                    {
                        ID = trafficData.Id,
                        In = trafficData.Incoming,
                        Out = trafficData.Outgoing
                    };

                    list.Add(data);
                }
            }

            hist.Record(list.ToArray());
        }
        catch (Exception ex)
        {
            ErrorReporter2.Error(ex, "CollectTraffic");
        }
    }

    /// <summary>
    /// For a one-second condition the stored total is used directly. Otherwise a cached result is
    /// reused when fresh; if not, the history over the period is summed, plus live counts for
    /// second units. With moreThan and quantity 1000, a sum of 1500 matches, while exactly 1000
    /// matches in neither mode.
    /// </summary>
    private bool CheckCondition(TrafficRule rule)
    {
        MatchCacheEntry c;
        ulong dt = 0;

        if (rule.Condition.timeUnit != TimeUnit.Second || rule.Condition.time != 1)
        {
            if (cache.TryGetValue(rule.Id, out c))
            {
                var t = (DateTime.Now - c.EvaluatedAt).TotalMilliseconds;

                if (rule.Condition.timeUnit == TimeUnit.Second)
                {
                    if (t < 250)
                        return c.IsMatch;
                }
                else
                {
                    if (t < CACHE_VALID_TIME_MS)
                        return c.IsMatch;
                }
            }

            dt += hist.SumPeriod(rule.Id, rule.Condition.time, rule.Condition.timeUnit, rule.Condition.sent);

            if (rule.Condition.timeUnit == TimeUnit.Second)
            {
                if (!rule.Condition.sent.HasValue || rule.Condition.sent.Value)
                    dt += monitor.GetIncoming(rule.Id, true);
                if (!rule.Condition.sent.HasValue || !rule.Condition.sent.Value)
                    dt += monitor.GetIncoming(rule.Id, false);
            }
        }
        else
        {
            dt = hist.GetTotal(rule.Id, rule.Condition.sent);
        }

        c = new MatchCacheEntry();

        if (rule.Condition.moreThan)
        {
            c.IsMatch = (dt > rule.Condition.quantity);
        }
        else
        {
            c.IsMatch = dt < rule.Condition.quantity;
        }

        c.EvaluatedAt = DateTime.Now;
        cache[rule.Id] = c;

        return c.IsMatch;
    }

    /// <summary>
    /// Queued by GetFirstMatch; LoadRules logs its own errors because forceReload is false.
    /// </summary>
    private void RefreshRulesFile(object obj)
    {
        this.LoadRules(CoreSettings.Settings.RulesFile);
    }
    #endregion

    private class MatchCacheEntry
    {
        public bool IsMatch;
        public DateTime EvaluatedAt;
    }
}
