using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Events;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.BlockLists;
using BrateNix.NetBalancer.Core.Rules;

/// <summary>
/// Re-usable rules extensions.
/// </summary>
public static class RuleMatcher
{

    /// <summary>
    /// Keyed by the raw comma-separated rule text, so each distinct pattern string is split and
    /// trimmed only once. Entries are never removed, so the cache grows with every distinct pattern
    /// seen.
    /// </summary>
    private static readonly Dictionary<string, string[]> PatternsCache =
        new Dictionary<string, string[]>();


    /// <summary>
    /// Determines if specified packet matches this rule.
    /// </summary>
    /// <param name="rule">Traffic rule.</param>
    /// <param name="info">Packet info.</param>
    /// <param name="adapterId">Adapter id (optional).</param>
    /// <param name="wifiSsid">Wifi ssid (optional). If specified, only rules related to specified ssid will be matched.</param>
    /// <returns></returns>
    public static bool MatchesRule(this TrafficRule rule, PacketState info,
        int? adapterId = null, string wifiSsid = null)
    {
        // Any exception thrown while checking a filter, such as a bad number in a port list or a
        // missing country, makes the rule not match instead of reaching the caller.
        try
        {
            //--Adapter till
            if (rule.AdapterId != null && adapterId != null && rule.AdapterId != adapterId)
                return false; //--Wrong adapterId
            // A rule with an SSID matches only when a non-empty SSID is passed in. A rule with an
            // adapter id still matches when no adapter id is given.
            if (!string.IsNullOrEmpty(rule.Ssid) && (string.IsNullOrEmpty(wifiSsid) ||
                                                     !Match(wifiSsid, rule.Ssid)))
                return false; //--Not specified encoded wifi and ssid differs from rule


            //--Collect some more props
            var localPort = info.LocalPort;
            var remotePort = info.RemotePort;
            // ProcessId is used as the filter index and is compared after adding one. So a rule
            // FilterId of "1" matches index 0.
            var filerIndex = info.ProcessId;
            var pid = info.Process.pid;
            var proto = info.Protocol;
            
            

            //--FilterIndex
            if (filerIndex == null && !string.IsNullOrEmpty(rule.FilterId) ||
                filerIndex != null && !string.IsNullOrEmpty(rule.FilterId) &&
                !MatchesNumberList(filerIndex.Value + 1L, rule.FilterId))
                return false;

            //--Pid
            if (!string.IsNullOrEmpty(rule.Pid) && !MatchesNumberList(pid, rule.Pid))
                return false;

            //--Local port
            if (!string.IsNullOrEmpty(rule.LocalPort) &&
                !MatchesNumberList(localPort, rule.LocalPort)) //--Wrong local port
                return false;

            //--Remote port
            if (!string.IsNullOrEmpty(rule.RemotePort) &&
                !MatchesNumberList(remotePort, rule.RemotePort))
                return false; //--Wrong remote port


            //--Protocol
            if (rule.Protocol != null && proto != rule.Protocol)
                return false;

            //--AppProtocol
            if (rule.AppProtocols != null && rule.AppProtocols.Length > 0)
            {
                var found = false;
                for (var i = 0; i < rule.AppProtocols.Length; i++)
                    if (info.Flags == rule.AppProtocols[i])
                    {
                        found = true;
                        break;
                    }

                if (!found)
                    return false;
            }

            //--Local IP
            if (!string.IsNullOrEmpty(rule.LocalIp) &&
                !MatchesIpRanges(rule.LocalIp, ref rule.localRangeCache,
                    info.LocalAddress)) //--Wrong localAddress
                return false;

            //--Process name
            if (rule.processNameLower != null && !Match(info.Process.KeyLower, rule.processNameLower))
                return false;

            //--Command line
            if (rule.CommandLine != null && !Match(info.Process.commandLine, rule.CommandLine))
                return false;

            //--Date parse-rely
            var now = DateTime.Now;

            //--Time
            if (rule.Time != null && !Match_Time(rule, now))
                return false; //--Wrong time

            //--DayWeek
            if (rule.DayWeek != null && !Match_DayW(rule, now))
                return false; //--Wrong time

            //--DayMonth
            if (rule.DayMonth != null && !Match_DayM(rule, now)) return false; //--Wrong time

            //--Month
            if (rule.Month != null && !Match_M(rule, now))
                return false; //--Wrong time

            
            

            //--Url
            if (rule.Url != null)
            {
                string url;
                if (!ConnectionManager.TryGetWebUrl(info.ConnectionId, out url))
                    return false;

                // A plain substring hit is tried first. The pattern match is used only when that
                // fails, so a rule Url without wildcards acts as "contains".
                if (url == null || !url.Contains(rule.Url) && !MatchPattern(rule.Url, url))
                    return false;
            }
            
            //--User
            if (!string.IsNullOrEmpty(rule.User) && !Match(info.Process.user, rule.User))
                return false;
            
            
            //--Country code
            if (!string.IsNullOrEmpty(rule.CountryCode) && (info.Connection == null || !Match(info.Connection.Country.Code, rule.CountryCode) ) )
                return false;
            
            
            //--Remote IP && peer name
            if (!string.IsNullOrEmpty(rule.RemoteIp) && info.RemoteAddress != null)
            {
                // With IsDns set, RemoteIp holds host text rather than addresses. The remote
                // address is resolved to a name, and a failed or empty lookup means no match.
                if (rule.IsDns)
                {
                    var lookup = HostNameResolver.GetHostName(info.RemoteAddress.ToString());

                    //--No dns or dns does not match.
                    if (string.IsNullOrEmpty(lookup) || !lookup.Contains(rule.RemoteIp) && !MatchPattern(rule.RemoteIp, lookup))
                        return false;
                }
                //--IP not matching
                else if (!MatchesIpRanges(rule.RemoteIp, ref rule.remoteRangeCache, info.RemoteAddress))
                    return false;
            }
            
            //--BlockList
            if (rule.BlockLists != null && rule.BlockLists.Length > 0 && !MatchBlockList(rule.BlockLists, info.RemoteAddress))
                return false;


            //--=== Matching OK ===
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Determines if the specified amount matches a rule pattern.
    /// </summary>
    /// <param name="quantity">The value to check.</param>
    /// <param name="pattern">The pattern to check against.</param>
    /// <returns>
    ///   <c>true</c> if the specified value matches the pattern; otherwise, <c>false</c>.
    /// </returns>
    public static bool MatchesNumberList(long quantity, string pattern)
    {
        // An empty pattern matches nothing here. Callers check for empty rule fields first, so
        // there an empty field means "any".
        if (string.IsNullOrEmpty(pattern))
            return false;

        //--Parse matches
        var patterns = pattern.Split(',');


        // Entries are joined with OR. For example "80,443,1000-2000" matches 80, 443 or anything
        // from 1000 to 2000 inclusive.
        foreach (var p in patterns)
        {
            if (p.Length == 0)
                continue;

            //--Check for range dash
            var dash = p.IndexOf('-');
            var end = p.Length - 1;


            //--Exact value
            if (dash == -1)
            {
                // Convert.ToInt64 throws on text that is not a number, such as spaces around the
                // value. Inside MatchesRule that turns into no match.
                if (quantity == Convert.ToInt64(p))
                    return true;
            }
            else if (dash == end) //--Range till
            {
                // A trailing dash means "this value or higher", so "1024-" matches 1024 and up.
                if (quantity >= Convert.ToInt64(p.Substring(0, dash)))
                    return true;
            }
            else if (dash == 0) //--Range from
            {
                // A leading dash means "this value or lower", so "-1023" matches 0 through 1023. A
                // negative number cannot be written this way.
                if (quantity <= Convert.ToInt64(p.Substring(1)))
                    return true;
            }
            else //--Range till & from
            {
                var from = Convert.ToInt64(p.Substring(0, dash));
                var to = Convert.ToInt64(p.Substring(dash + 1));

                // Both bounds are inclusive. A reversed range such as "200-100" never matches.
                if (from <= quantity && quantity <= to)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Converts rules to rule info array. 
    /// </summary>
    /// <param name="rules">Rules to convert.</param>
    /// <returns>Rules in form of events array.</returns>
    public static RuleInfo[] ToRuleInfos(this IEnumerable<TrafficRule> rules)
    {
        // Condition is dereferenced without a null check, so every rule must carry a Condition
        // object.
        return rules.Select(p => new RuleInfo
        {
            Id = p.Id,
            AdapterId = p.AdapterId,
            DayMonth = p.DayMonth,
            DayWeek = p.DayWeek,
            Dscp = p.Dscp,
            Enabled = p.Enabled,
            LocalIp = p.LocalIp,
            LocalPort = p.LocalPort,
            Month = p.Month,
            Name = p.Name,
            Pid = p.Pid,
            FilterId = p.FilterId,
            ProcessName = p.ProcessName,
            CommandLine = p.CommandLine,
            RemoteIp = p.RemoteIp,
            RemotePort = p.RemotePort,
            Protocol = p.Protocol,
            Time = p.Time,
            Url = p.Url,
            Ssid = p.Ssid,
            Condition = new RuleCondition
            {
                Enabled = p.Condition.enabled,
                MoreThan = p.Condition.moreThan,
                Quantity = p.Condition.quantity,
                Sent = p.Condition.sent,
                Time = p.Condition.time,
                TimeUnit = (ConditionTimeUnit)p.Condition.timeUnit,
                Unit = (ConditionTrafficUnit)p.Condition.unit
            },
            Priority = p.Priority.ToPriorityInfo(),
            CountryCode = p.CountryCode,
            User = p.User,
            BlockLists = p.BlockLists
        }).ToArray();
    }

    #region Matching tools
    /// <summary>
    /// Determines whether the specified IP address is between range.
    /// </summary>
    /// <param name="ipRange">The IP range.</param>
    /// <param name="cache">IP range cache object.</param>
    /// <param name="ip">The ip to check.</param>
    /// <returns>
    ///   <c>true</c> if the specified ping is in range; otherwise, <c>false</c>.
    /// </returns>
    public static bool MatchesIpRanges(string ipRange, ref IpRange[] cache, IPAddress ip)
    {
        try
        {
            // An empty range string matches every address, including a null one.
            if (string.IsNullOrEmpty(ipRange))
                return true;

            if (ip == null)
                return false;

            // Only IPv4 is handled, so an IPv6 address never matches a non-empty range.
            if (ip.AddressFamily != AddressFamily.InterNetwork)
                return false;


            //--If no cache yet, parse values first
            if (cache == null)
            {
                // Parsed only once per rule. Through the ref parameter the result is stored in the
                // rule's own cache field, so changing the range text later also requires clearing
                // that cache. If one entry fails to parse, the whole check returns false and
                // nothing is cached.
                var xx = ipRange.Split(',');
                var ranges = xx.Select(p => IpRange.Parse(p)).ToArray();

                cache = ranges;
            }

            //--Check each range
            foreach (var p in cache)
                if (p.Contains(ip))
                    return true;

            return false;
        }
        catch
        {
            //--String error of failure
            return false;
        }
    }


    private static bool Match_M(this TrafficRule rule, DateTime now)
    {
        // The Month array is indexed from zero, so January is slot 0 and the array needs 12
        // entries.
        return rule.Month[now.Month - 1];
    }

    private static bool Match_DayM(this TrafficRule rule, DateTime now)
    {
        // The DayMonth array needs 31 entries, with day 1 in slot 0.
        return rule.DayMonth[now.Day - 1];
    }

    private static bool Match_DayW(this TrafficRule rule, DateTime now)
    {
        // Indexed by DayOfWeek, so Sunday is slot 0 and the array needs 7 entries.
        return rule.DayWeek[(int)now.DayOfWeek];
    }

    private static bool Match_Time(this TrafficRule rule, DateTime now)
    {
        // Minutes since local midnight, for example 13:45 gives 825. Time[0] and Time[1] are start
        // and end in the same units, and both ends are inclusive.
        var totalMinutes = now.Hour * 60 + now.Minute;

        //--Compare limits
        if (rule.Time[1] >= rule.Time[0])
        {
            //--Straight interval
            return totalMinutes >= rule.Time[0] && totalMinutes <= rule.Time[1];
        }

        //--Overnight interval
        return totalMinutes <= rule.Time[1] || totalMinutes >= rule.Time[0];
    }

    private static bool MatchBlockList(Guid[] guids, IPAddress address)
    {
        if (address == null)
            return false;

        foreach (var p in guids)
        {
            var list = BlockListManager.FindBlockList(p);
            if (list != null && list.Contains(address))
                return true;
        }

        return false;
    }

    private static bool Match(string value, string pattern)
    {
        //--Parse matches
        if (pattern.Contains(","))
        {
            string[] items;
            lock (PatternsCache)
            {
                if (!PatternsCache.TryGetValue(pattern, out items))
                {
                    // Empty pieces are dropped and whitespace is trimmed, so "a, b," gives
                    // ["a","b"].
                    items = pattern.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < items.Length; i++)
                        items[i] = items[i].Trim();

                    PatternsCache[pattern] = items;
                    // Runs inside the lock, only when a new pattern is added to the cache.
                    ErrorReporter2.Trace("Cache size of rules patterns increased to {0}", new object[] { PatternsCache.Count });
                }
            }



            // Items are joined with OR. The match succeeds if any comma-separated item matches.
            foreach (var p in items)
                if (Match2(value, p))
                    return true;


            return false;
        }


        return Match2(value, pattern);
    }

    private static bool Match2(string value, string pattern)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        if (string.IsNullOrEmpty(pattern))
            return false;

        // A case-sensitive substring test. Callers compare process names against the lower-cased
        // key for this reason.
        var match = value.Contains(pattern);

        //--Try as a pattern
        if (!match && pattern.Contains("*") || pattern.Contains("?"))
            match = MatchPattern("*" + pattern + "*", value);

        return match;
    }

    private static unsafe bool MatchPattern(string pattern, string value)
    {
        // This relies on .NET strings having a NUL character after their last character when
        // pinned. Index Length reads that terminator, so the loops stop without going out of
        // range.
        fixed (char* p = pattern, v = value)
        {
            //--Indices
            var i = 0; //--src
            var j = 0; //--dst
            // in1 and in2 mark the backtrack point: the pattern position just after the last star,
            // and the next value position to retry from.
            var in1 = 0;
            var in2 = 0;

            //--Plain chars before the first star
            while (v[j] != 0 && p[i] != '*')
            {
                if (p[i] != v[j] && p[i] != '?')
                    return false;

                i++;
                j++;
            }

            //--Checking the rest after a star
            while (v[j] != 0)
            {
                // On a star, the current pattern position is recorded as the backtrack point.
                // Another loop pass then handles the character after the star.
                if (p[i] == '*') //--Just one star in a row
                {
                    //--PUSH
                    if (p[i = i + 1] == 0) //--There are no chars after that
                        return true; //--Fast. 1. No need to check. 2. Avoid index out of range exception

                    in1 = i;
                    in2 = j + 1;
                }
                else if (p[i] == v[j] || p[i] == '?') //--There are an actual char or a replaceholder after the star
                {
                    i++;
                    j++;
                }
                else
                {
                    //--POP
                    i = in1;
                    // On a mismatch, the match goes back to just after the last star and starts
                    // one value character further along. This lets the star absorb one more
                    // character.
                    j = in2++;
                }
            }

            //--Count star-equvalents
            while (p[i] == '*')
                i++;

            //--If we got string termination char, that means we got match. Otherwise - all values in pattern were checked but value still != 0 - no match.
            return p[i] == 0;
        }
    }
    #endregion
}
