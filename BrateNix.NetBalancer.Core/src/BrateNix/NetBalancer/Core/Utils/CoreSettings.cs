/*
 * Holds the process-wide settings in static state and moves them between that state, the registry
 * (through RegistrySettings) and SettingsReader. Assigning Settings or SyncSettings through their
 * properties has side effects. The first updates error reporting and DefaultPriority and sends a
 * SettingsEvent. The second tells PacketTracker of the change and enables or disables it.
 * LoadSettings and SaveSettings walk the same names, each read defaulting to the value already
 * held, while LoadSyncSettings and SaveSyncSettings handle the sync settings apart from them and
 * LoadMachineGuid keeps MachineId in the classes-root key.
 */
using System;
using System.Linq;
using Events;
using BrateNix.NetBalancer.Core.Priorities;

namespace BrateNix.NetBalancer.Core.Utils
{
    [Serializable]
    public static class CoreSettings
    {
        /// <summary>
        /// Backing field of SyncSettings; LoadSyncSettings(false) and SaveSyncSettings write it
        /// directly, which skips the setter's notification and its PacketTracker toggle.
        /// </summary>
        private static SyncSettings syncSettings;
        /// <summary>
        /// Backing field of Settings; LoadSettings changes members of the object held here without
        /// going through the setter, so a load sends no SettingsEvent.
        /// </summary>
        private static SettingsInfo settings;

        public static SettingsInfo Settings
        {
            get { return settings; }
            // Takes the reporting flag and DefaultPriority from the new value before announcing
            // it; a null DefaultPriority in the new value leaves the current DefaultPriority as it
            // was.
            set
            {
                settings = value;
                ErrorReporter2.IsReportingEnabled = settings.LogErrorsToSystemEventsLog;

                if (settings.DefaultPriority != null)
                {
                    DefaultPriority = Priority.FromPriorityInfo(settings.DefaultPriority);
                }

                // The event is built around the stored object itself.
                PacketTracker.Send(new SettingsEvent {Settings = settings});
            }
        }

        static CoreSettings()
        {
            // Filled first because the SyncSettings setter called two lines down compares against
            // syncSettings.Info and needs an instance to read.
            syncSettings = new SyncSettings();
            // Runs the Settings setter, so a SettingsEvent is sent and reporting is set from a
            // fresh SettingsInfo; any DefaultPriority it derives is replaced just below.
            Settings = new SettingsInfo();
            // Runs the setter against the instance made above, so PacketTracker is told of the
            // change and enabled or disabled from the new instance's Info.Enabled.
            SyncSettings = new SyncSettings();
            
            // Built-in default until LoadSettings or the Settings setter replaces it; each limit
            // is 30 * 1000 = 30000.
            DefaultPriority = new Priority
            {
                DownloadPriority = PacketPriority.Normal,
                UploadPriority = PacketPriority.Normal,
                DownloadLimit = 30 * 1000,
                UploadLimit = 30 * 1000,
                PerConnectionLimits = false
            };

            PasswordLength = 0;
        }

        /// <summary>
        /// Kept apart from Settings.DefaultPriority: LoadSettings copies this into Settings through
        /// ToPriorityInfo, and the Settings setter copies the other way when the new value has one.
        /// </summary>
        public static Priority DefaultPriority { get; set; }
        public static int PasswordLength { get; set; }
        public static DateTime ServiceStartTime {get; set;}

        public static SyncSettings SyncSettings
        {
            get
            {
                return syncSettings;
            }
            set
            {
                // Called before the field changes, so the handler gets the old object and then the
                // new one.
                PacketTracker.OnSyncSettingsChanged(syncSettings, value);
                // a changed list of servers is taken from its first, so that the index stays within it
                if (!(value.Info.AppServers ?? new string[0]).SequenceEqual(syncSettings.Info.AppServers ?? new string[0]))
                    SyncSettings.ResetServerIndex();
                // Null and empty server lists count as equal in the comparison above, so moving
                // between them keeps the server index.
                syncSettings = value;

                // Every assignment, even of the object already held, enables or disables
                // PacketTracker again.
                if (syncSettings.Info.Enabled)
                {
                    PacketTracker.Enable(true);
                }
                else
                {
                    PacketTracker.Disable();
                }
            }
        }

        
        /// <summary>
        /// Filled by LoadSettings through LoadMachineGuid; SaveSettings also writes it to the home
        /// key under MachineId.
        /// </summary>
        public static Guid MachineId { get; set;  } 
        public static string MachineName { get; set; }

        /// <summary>
        /// Replaces the held sync settings without the setter, so PacketTracker is neither notified
        /// nor toggled, then stores them, which RegistrySettings does as JSON for a SyncSettings.
        /// </summary>
        public static void SaveSyncSettings(SyncSettings p)
        {
            syncSettings = p;
            RegistrySettings.SetValue("SyncSettings", syncSettings);
        }

        /// <summary>
        /// Apart from MachineId, every read passes the value held now as its default, so a missing
        /// value leaves that member unchanged; IsTrafficBlocked is the one read whose default is a
        /// constant false. RegistrySettings reads go through its cache, so values another process
        /// wrote are seen only after ClearCache.
        /// </summary>
        public static void LoadSettings()
        {
            PasswordLength = RegistrySettings.GetValue("PasswordLength", PasswordLength);

            AdaptersManager.IsTrafficBlocked = RegistrySettings.GetValue("IsTrafficBlocked", false);

            // Read before Settings.DefaultPriority is filled from it further down.
            DefaultPriority = RegistrySettings.GetPriority("DefaultPriority", DefaultPriority);
            ErrorReporter2.IsReportingEnabled = RegistrySettings.GetValue("LogToSystemEventLog", ErrorReporter2.IsReportingEnabled);
            MachineId = LoadMachineGuid();

            Settings.LevelSeverity = RegistrySettings.GetValue("LevelSeverity", Settings.LevelSeverity);
            Settings.DefaultPriority = DefaultPriority.ToPriorityInfo();

            Settings.SeverityMultiplier = RegistrySettings.GetValue("SeverityMultiplier", Settings.SeverityMultiplier);

            Settings.LimitDownloadTraffic = RegistrySettings.GetValue("LimitDownloadTraffic", Settings.LimitDownloadTraffic);
            Settings.DownloadTrafficLimit = RegistrySettings.GetValue("DownloadTrafficLimit", Settings.DownloadTrafficLimit);
            Settings.LimitUploadTraffic = RegistrySettings.GetValue("LimitUploadTraffic", Settings.LimitUploadTraffic);
            Settings.UploadTrafficLimit = RegistrySettings.GetValue("UploadTrafficLimit", Settings.UploadTrafficLimit);

            Settings.CountIgnoredProcessesTraffic = RegistrySettings.GetValue("CountIgnoredProcessesTraffic",
                Settings.CountIgnoredProcessesTraffic);

            Settings.HighPriorityForAck = RegistrySettings.GetValue("HighPriorityForAck", Settings.HighPriorityForAck);

            Settings.CheckBandwidth = RegistrySettings.GetValue("CheckBandwidth", Settings.CheckBandwidth);
            Settings.BandwidthRecalculationLimit = RegistrySettings.GetValue("BandwidthRecalculationLimit", Settings.BandwidthRecalculationLimit);
            Settings.BandwidthRecalculate = RegistrySettings.GetValue("BandwidthRecalculate", Settings.BandwidthRecalculate);
            Settings.BandwidthRecalculateInterval = RegistrySettings.GetValue("BandwidthRecalculateInterval", Settings.BandwidthRecalculateInterval);
            Settings.BandwidthManualUpValue = RegistrySettings.GetValue("BandwidthManualUpValue", Settings.BandwidthManualUpValue);
            Settings.BandwidthManualDownValue = RegistrySettings.GetValue("BandwidthManualDownValue", Settings.BandwidthManualDownValue);
            Settings.LimitMultipleInstancesAsOne = RegistrySettings.GetValue("LimitMultipleInstancesAsOne", Settings.LimitMultipleInstancesAsOne);
            Settings.RulesFirst = RegistrySettings.GetValue("RulesFirst", Settings.RulesFirst);
            Settings.FastTrafficDetection = RegistrySettings.GetValue("FastTrafficDetection", Settings.FastTrafficDetection);

            // The priority and rules file settings come from the .DEFAULT user's key, not the
            // current user's, under names with a Global prefix.
            Settings.UsePriorityFile = RegistrySettings.GetDefaultUserValue("UseGlobalPriorityFile", Settings.UsePriorityFile);
            Settings.PriorityFile = RegistrySettings.GetDefaultUserValue("GlobalPriorityFile", Settings.PriorityFile);
            Settings.PriorityFileInterval = RegistrySettings.GetDefaultUserValue("GlobalPriorityFileInterval", Settings.PriorityFileInterval);

            Settings.UseRulesFile = RegistrySettings.GetDefaultUserValue("UseGlobalRulesFile", Settings.UseRulesFile);
            Settings.RulesFile = RegistrySettings.GetDefaultUserValue("GlobalRulesFile", Settings.RulesFile);
            Settings.RulesFileInterval = RegistrySettings.GetDefaultUserValue("GlobalRulesFileInterval", Settings.RulesFileInterval);

            Settings.PreferredLatency = RegistrySettings.GetValue("PreferredLatency", Settings.PreferredLatency);

            Settings.BalancingEnabled = RegistrySettings.GetValue("BalancingEnabled", Settings.BalancingEnabled);
            Settings.BalancingToggleHotkey = RegistrySettings.GetValue("BalancingToggleHotkey", Settings.BalancingToggleHotkey);
            Settings.BlockTrafficHotkey = RegistrySettings.GetValue("BlockTrafficHotkey", Settings.BlockTrafficHotkey);

            // These come from SettingsReader, not the registry; SaveSettings writes back the same
            // keys, including traffic-resolution with its hyphen.
            Settings.DpiEnabled = SettingsReader.GetSetting("dpi_enabled", Settings.DpiEnabled);
            Settings.VirtualConnectionsEnabled = SettingsReader.GetSetting("virtual_connections_enabled", Settings.VirtualConnectionsEnabled);
            Settings.TelemetryEnabled = SettingsReader.GetSetting("telemetry_enabled", Settings.TelemetryEnabled);
            Settings.DbEnabled = SettingsReader.GetSetting("db_enabled", Settings.DbEnabled);
            Settings.DbFlushInterval = SettingsReader.GetSetting("db_flush_interval", Settings.DbFlushInterval);
            Settings.DbAggregationAge1 = SettingsReader.GetSetting("db_aggregation_age_1", Settings.DbAggregationAge1);
            Settings.DbAggregationAge2 = SettingsReader.GetSetting("db_aggregation_age_2", Settings.DbAggregationAge2);
            Settings.DbAggregationResolution1 = SettingsReader.GetSetting("db_aggregation_resolution_1", Settings.DbAggregationResolution1);
            Settings.DbAggregationResolution2 = SettingsReader.GetSetting("db_aggregation_resolution_2", Settings.DbAggregationResolution2);
            Settings.DbPruneAge = SettingsReader.GetSetting("db_prune_age", Settings.DbPruneAge);
            Settings.TrafficResolution = SettingsReader.GetSetting("traffic-resolution", Settings.TrafficResolution);
        }

        /// <summary>
        /// Prefers the ID in the classes-root key; without one it falls back to the home key's
        /// MachineId, whose default is a freshly generated ID, so a first run gets a new one.
        /// </summary>
        private static Guid LoadMachineGuid()
        {
            var id = RegistrySettings.GetClassesValue<string>("MachineId", null);

            // A whitespace-only string also counts as missing.
            if (string.IsNullOrEmpty(id) || id.Trim().Length == 0)
            {
                id = RegistrySettings.GetValue("MachineId", MongoGuidGenerator.GenerateNewID().ToString());
            }
            else
            {
                // The classes-root value is deleted here and written again at the end with the
                // parsed ID.
                RegistrySettings.DeleteClassesValue("MachineId");
            }

            // A string that is not a GUID makes this constructor throw FormatException, which
            // neither this method nor LoadSettings catches.
            var guid = new Guid(id);

            // An all-zero ID is replaced with a newly generated one.
            if (guid == Guid.Empty)
                guid = MongoGuidGenerator.GenerateNewID();

            // Whatever its source, the final ID goes to the classes-root key, so the next load
            // finds it there.
            RegistrySettings.SetClassesValue("MachineId", guid.ToString());

            return guid;
        }

        /// <summary>
        /// The held SyncSettings is the default, so when nothing is stored the object already held
        /// is returned and assigned again.
        /// </summary>
        public static SyncSettings LoadSyncSettings(bool setSettings = true)
        {
            try
            {
                var sync = RegistrySettings.GetValue("SyncSettings", SyncSettings);

                // Through the setter, which notifies PacketTracker and enables or disables it.
                if (setSettings)
                {
                    SyncSettings = sync;
                }
                else
                {
                    // Field only: PacketTracker is neither notified nor toggled.
                    syncSettings = sync;
                }
                
                return sync;
            }
            catch(Exception ex)
            {
                // On any failure a disabled instance replaces the sync settings through the
                // setter, which calls PacketTracker.Disable, and that instance is returned.
                ErrorReporter2.Report(ex);
                // This local hides the field; the setter on the next line is what stores it.
                var syncSettings = new SyncSettings {Info = {Enabled = false}};
                SyncSettings = syncSettings;
                return syncSettings;
            }
        }

        /// <summary>
        /// Writes the sync settings first, then every name LoadSettings reads, plus
        /// DefaultPriorityInfo, to the same stores.
        /// </summary>
        public static void SaveSettings()
        {
            SaveSyncSettings(SyncSettings);

            RegistrySettings.SetValue("PasswordLength", PasswordLength);

            RegistrySettings.SetValue("IsTrafficBlocked", AdaptersManager.IsTrafficBlocked);

            RegistrySettings.SetValue("LogToSystemEventLog", ErrorReporter2.IsReportingEnabled);
            // Goes to the home key, which LoadMachineGuid reads only when the classes-root key has
            // no ID.
            RegistrySettings.SetValue("MachineId", MachineId.ToString());
            // Stored as twelve separate values by SetPriority, the form GetPriority reads back.
            RegistrySettings.SetPriority("DefaultPriority", DefaultPriority);

            RegistrySettings.SetValue("LevelSeverity", Settings.LevelSeverity);
            // Settings.DefaultPriority is written as well, but LoadSettings rebuilds it from
            // DefaultPriority instead of reading this value.
            RegistrySettings.SetValue("DefaultPriorityInfo", Settings.DefaultPriority);

            RegistrySettings.SetValue("SeverityMultiplier", Settings.SeverityMultiplier);

            RegistrySettings.SetValue("LimitDownloadTraffic", Settings.LimitDownloadTraffic);
            RegistrySettings.SetValue("DownloadTrafficLimit", Settings.DownloadTrafficLimit);
            RegistrySettings.SetValue("LimitUploadTraffic", Settings.LimitUploadTraffic);
            RegistrySettings.SetValue("UploadTrafficLimit", Settings.UploadTrafficLimit);

            RegistrySettings.SetValue("CountIgnoredProcessesTraffic", Settings.CountIgnoredProcessesTraffic);

            RegistrySettings.SetValue("HighPriorityForAck", Settings.HighPriorityForAck);

            RegistrySettings.SetValue("CheckBandwidth", Settings.CheckBandwidth);
            RegistrySettings.SetValue("BandwidthRecalculationLimit", Settings.BandwidthRecalculationLimit);
            RegistrySettings.SetValue("BandwidthRecalculate", Settings.BandwidthRecalculate);
            RegistrySettings.SetValue("BandwidthRecalculateInterval", Settings.BandwidthRecalculateInterval);
            RegistrySettings.SetValue("BandwidthManualUpValue", Settings.BandwidthManualUpValue);
            RegistrySettings.SetValue("BandwidthManualDownValue", Settings.BandwidthManualDownValue);
            RegistrySettings.SetValue("LimitMultipleInstancesAsOne", Settings.LimitMultipleInstancesAsOne);
            RegistrySettings.SetValue("RulesFirst", Settings.RulesFirst);
            RegistrySettings.SetValue("FastTrafficDetection", Settings.FastTrafficDetection);

            // Written to the .DEFAULT user's key, matching where LoadSettings reads them.
            RegistrySettings.SetDefaultUserValue("UseGlobalPriorityFile", Settings.UsePriorityFile);
            RegistrySettings.SetDefaultUserValue("GlobalPriorityFile", Settings.PriorityFile);
            RegistrySettings.SetDefaultUserValue("GlobalPriorityFileInterval", Settings.PriorityFileInterval);

            RegistrySettings.SetDefaultUserValue("UseGlobalRulesFile", Settings.UseRulesFile);
            RegistrySettings.SetDefaultUserValue("GlobalRulesFile", Settings.RulesFile);
            RegistrySettings.SetDefaultUserValue("GlobalRulesFileInterval", Settings.RulesFileInterval);


            RegistrySettings.SetValue("PreferredLatency", Settings.PreferredLatency);

            RegistrySettings.SetValue("BalancingEnabled", Settings.BalancingEnabled);
            // A null hotkey is stored as an empty string, since the registry takes no null value,
            // so it loads back as empty rather than null.
            RegistrySettings.SetValue("BalancingToggleHotkey", Settings.BalancingToggleHotkey ?? string.Empty);
            RegistrySettings.SetValue("BlockTrafficHotkey", Settings.BlockTrafficHotkey ?? string.Empty);

            // Written through SettingsReader, under the same keys LoadSettings reads.
            SettingsReader.SetSetting("dpi_enabled", Settings.DpiEnabled);
            SettingsReader.SetSetting("virtual_connections_enabled", Settings.VirtualConnectionsEnabled);
            SettingsReader.SetSetting("telemetry_enabled", Settings.TelemetryEnabled);
            SettingsReader.SetSetting("db_enabled", Settings.DbEnabled);
            SettingsReader.SetSetting("db_flush_interval", Settings.DbFlushInterval);
            SettingsReader.SetSetting("db_aggregation_age_1", Settings.DbAggregationAge1);
            SettingsReader.SetSetting("db_aggregation_age_2", Settings.DbAggregationAge2);
            SettingsReader.SetSetting("db_aggregation_resolution_1", Settings.DbAggregationResolution1);
            SettingsReader.SetSetting("db_aggregation_resolution_2", Settings.DbAggregationResolution2);
            SettingsReader.SetSetting("db_prune_age", Settings.DbPruneAge);
            SettingsReader.SetSetting("traffic-resolution", Settings.TrafficResolution);
            // written now: the database queues them until a batch or a read, which a stop never reaches
            SqlExecutor.RunBatchAsync(SqlExecutor.Speed.Fast).Wait();
        }

        /// <summary>
        /// Resets the in-memory state and clears SettingsReader's store; no RegistrySettings value
        /// is changed here, so the registry keeps its values until SaveSettings overwrites them.
        /// DefaultPriority and MachineId are left alone unless the fresh SettingsInfo carries a
        /// DefaultPriority.
        /// </summary>
        public static void ResetSettings()
        {
            // Runs the setter, so a SettingsEvent is sent for the fresh object.
            Settings = new SettingsInfo();
            SettingsReader.DeleteAll();
            
            PasswordLength = 0;
            // Runs the setter, so PacketTracker is notified and enabled or disabled from the fresh
            // instance.
            SyncSettings = new SyncSettings();
        }
    }
}
