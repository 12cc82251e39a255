/*
 * Holds a snapshot of one machine's per-application priorities and its default priority, tagged
 * with the machine's identity, IP, app version and report time.
 */
using System;
using BrateNix.NetBalancer.Core.Utils;

namespace Events.Api
{
    public class PrioritiesReport
    {
        public Guid Id { get; set; }

        public Guid MachineId { get; set; }

        public String MachineName { get; set; }

        public string Ip { get; set; }

        public int AppVersion { get; set; }

        public DateTime ReportedAt { get; set; }

        public AppPriorityInfo[] Priorities { get; set; }

        public PriorityInfo DefaultPriority { get; set; }
    }
}
