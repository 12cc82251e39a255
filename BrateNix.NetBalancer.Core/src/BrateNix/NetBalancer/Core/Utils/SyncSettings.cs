/*
 * Holds the sync settings: a serializable info object with the report timeout, server list and
 * password hashes, plus pause, session and alert fields. The static members choose a server from
 * the list held by CoreSettings.SyncSettings, not from the instance they are called on. They share
 * one process-wide index that SwitchServer advances and ResetServerIndex clears. ComputeSyncState
 * turns the time of the last report into an online or offline transition and updates the caller's
 * flag by reference.
 */
using System;

namespace BrateNix.NetBalancer.Core.Utils
{
    [Serializable]
    public class SyncSettings
    {
        private Events.SyncSettingsInfo info;

        /// <summary>
        /// Defaults are a 60000 report timeout and ten host:port entries, which SwitchServer cycles
        /// through in order.
        /// </summary>
        public SyncSettings()
        {
            Events.SyncSettingsInfo settingsInfo = new Events.SyncSettingsInfo();
            settingsInfo.ReportTimeout = 60000;
            settingsInfo.AppServers = new string[]
            {
                "node.sync-relay.example:5005",
                "node1.sync-relay.example:5005",
                "node2.sync-relay.example:5005",
                "node3.sync-relay.example:5005",
                "node4.sync-relay.example:5005",
                "node5.sync-relay.example:5005",
                "node6.sync-relay.example:5005",
                "node7.sync-relay.example:5005",
                "node8.sync-relay.example:5005",
                "node9.sync-relay.example:5005"
            };
            Info = settingsInfo;
        }

        public Events.SyncSettingsInfo Info
        {
            // Builds an empty info object when the field is null, so this getter never returns
            // null.
            get { return info ?? (info = new Events.SyncSettingsInfo()); }
            set { info = value; }
        }

        public bool AlertWhenSyncIsOffline { get; set; }

        /// <summary>
        /// Returns the text before the first colon of the current entry, so "name:5005" gives
        /// "name".
        /// </summary>
        public static string CurrentServerAddres
        {
            get
            {
                string server = CoreSettings.SyncSettings.Info.AppServers[CurrentServerIndex];
                return server.Substring(0, server.IndexOf(':'));
            }
        }

        /// <summary>
        /// Parses the text after the first colon as an integer, so "name:5005" gives 5005.
        /// </summary>
        public static int CurrentServerPort
        {
            get
            {
                string server = CoreSettings.SyncSettings.Info.AppServers[CurrentServerIndex];
                return int.Parse(server.Substring(server.IndexOf(':') + 1));
            }
        }

        public DateTime? PausedUntil { get; set; }

        public string PauseReason { get; set; }

        public Guid CurrentSessionId { get; set; }

        /// <summary>
        /// Shared by all instances and starts at 0.
        /// </summary>
        private static int CurrentServerIndex { get; set; }

        /// <summary>
        /// Stores two hashes of one password: one with only the fixed salt, and one with extraSalt
        /// appended to that salt.
        /// </summary>
        public void SetPasswords(string password, string extraSalt)
        {
            Info.PasswordHash = PasswordHasher.HashPassword(password, null);
            Info.PasswordHash2 = PasswordHasher.HashPassword(password, extraSalt);
        }

        /// <summary>
        /// Times are in seconds, and the interval is doubled to give hysteresis. With
        /// reportingInterval 30, the machine goes offline once 60 or more seconds pass since the
        /// last report. It comes back online only when a report is under 30 seconds old. The
        /// returned state carries the doubled value, and Enabled stays false.
        /// </summary>
        public static SyncState ComputeSyncState(DateTime? lastReport, ref bool isOnline, DateTime startTime, double reportingInterval)
        {
            reportingInterval = 2d * reportingInterval;
            SyncState state = new SyncState
            {
                MachineState = SyncMachineState.NoChanges,
                CountingFrom = lastReport,
                ReportingInterval = reportingInterval
            };

            // With no report yet, time counts from startTime, and the only possible change is from
            // online to offline.
            if (!lastReport.HasValue)
            {
                if ((DateTime.UtcNow - startTime).TotalSeconds >= reportingInterval && isOnline)
                {
                    isOnline = false;
                    state.MachineState = SyncMachineState.WentOffline;
                }
            }
            else
            {
                double elapsed = (DateTime.UtcNow - lastReport.Value).TotalSeconds;
                if (isOnline && elapsed >= reportingInterval)
                {
                    isOnline = false;
                    state.MachineState = SyncMachineState.WentOffline;
                }
                else if (!isOnline && elapsed < reportingInterval / 2d)
                {
                    isOnline = true;
                    state.MachineState = SyncMachineState.WentOnline;
                }
            }

            return state;
        }

        public static void ResetServerIndex()
        {
            CurrentServerIndex = 0;
        }

        public static void SwitchServer(string server = null)
        {
            // Advances first and wraps around, so with ten servers, index 9 becomes 0.
            CurrentServerIndex++;
            if (CurrentServerIndex >= CoreSettings.SyncSettings.Info.AppServers.Length)
                CurrentServerIndex = 0;

            if (server == null)
                return;

            // A named server found in the list overrides the advance; an unknown name keeps the
            // advanced index.
            for (int i = 0; i < CoreSettings.SyncSettings.Info.AppServers.Length; i++)
            {
                if (server == CoreSettings.SyncSettings.Info.AppServers[i])
                {
                    CurrentServerIndex = i;
                    return;
                }
            }
        }
    }

    [Serializable]
    public struct SyncState
    {
        public bool Enabled { get; set; }

        public SyncMachineState MachineState { get; set; }

        public DateTime? CountingFrom { get; set; }

        public double ReportingInterval { get; set; }
    }
}
