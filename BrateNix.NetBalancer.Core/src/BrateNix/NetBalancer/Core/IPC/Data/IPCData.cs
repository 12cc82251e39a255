/*
 * Serializable data shapes for passing per-process network information between processes. Each
 * process record carries its identity, byte totals, priority settings and active connections. The
 * container adds an array of traffic samples for the last second.
 */
using System;
using System.Collections.Generic;
using BrateNix.NetBalancer.Core.Priorities;

namespace BrateNix.NetBalancer.Core.IPC.Data
{
    [Serializable]
    public class IPCData
    {
        /// <summary>
        /// Per-process record: totalDownloadBytes and totalUploadBytes are byte counts, and
        /// activeConnections accepts any collection of ConnectionData.
        /// </summary>
        public class ProcessData
        {
            public long id;
            public string name;
            public string iconGuid;
            public string path;
            public DateTime creationDate;
            public long totalDownloadBytes;
            public long totalUploadBytes;
            public AppPriority priority;
            public long priorityDownload;
            public long priorityUpload;
            public double eventualTimeDownload;
            public IEnumerable<ConnectionData> activeConnections;
        }

        public class ConnectionData
        {
            public string ProtocolName;
            public int LocalPort;
            public string RemoteIP;
            public int RemotePort;
            public string State;
            public string RemoteHostName;
        }

        public IEnumerable<ProcessData> Processes { get { return null; } }
        public TrafficData<long>[] LastSecondTraffic;
    }
}
