/*
 * Balances the traffic of one network adapter by putting it into tunnel mode on a packet-filtering
 * driver and deciding, packet by packet, whether to pass, delay or drop it. StartBalancing starts
 * three threads: one running ReadPackets, ProcessPendingEvents, which drains batches queued
 * through EnqueuePendingEvent and hands each to HandlePacketsEvent, and InsertDelayedPackets,
 * which releases packets that DispatchPackets parked in delayQueue once their time or limits
 * allow. The threads share the running flag, three ManualResetEvents, the object pools and the
 * traffic monitors that the limit checks read. Stop clears running, wakes every thread, then
 * flushes statistics and restores the adapter's mode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Connections;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;

/// <summary>
/// Provides traffic balancing functionality.
/// </summary>
/// <remarks>
/// This is a work horse of this program.
/// </remarks>
public sealed partial class AdapterBalancer {

  /// <summary>
  /// Batch size: the number of packet slots in each pooled EthPacket array, in the native pointer
  /// table and in each pass-through array, and the most packets of one direction released per
  /// delay-queue pass.
  /// </summary>
  private const int ARRAY_SIZE = 256;

  /// <summary>
  /// Slack, in TimeKeeper ticks, that lets Normal and Low packets through when their Timestamp is
  /// this close. It is also the wait between delay-queue passes while packets are parked.
  /// </summary>
  private const int loopDelay = 10;

  /// <summary>
  /// Size of one native IntermediateBuffer, used as the allocation size for every buffer in
  /// intermediateBufferPool.
  /// </summary>
  private static readonly int intermediateBufferLength = Marshal.SizeOf(typeof(NativeAdapterApi.IntermediateBuffer));

  /// <summary>
  /// Batches handed from the receiving side to ProcessPendingEvents. Each EthPacket array goes back
  /// to ethPacketPool once its batch has been handled.
  /// </summary>
  private readonly ConcurrentQueue<QueuedBatch> pendingEvents;

  /// <summary>
  /// Last time a High, Normal or Low outbound packet was given its priority, indexed by the
  /// PacketPriority integer value. Null means no such packet yet.
  /// </summary>
  private readonly Nullable<long>[] lastAcceptHighTimestamps;

  /// <summary>
  /// Inbound counterpart of lastAcceptHighTimestamps, indexed the same way.
  /// </summary>
  private readonly Nullable<long>[] lastAcceptLowTimestampss;

  private readonly DelaySlotList delayQueue;

  private readonly ObjectPool<IntPtr> intermediateBufferPool;

  private readonly ObjectPool<PacketState> packetInfoPool;

  private readonly ObjectPool<NativeAdapterApi.EthPacket[]> ethPacketPool;

  /// <summary>
  /// Native block of 1024 bytes, which holds ARRAY_SIZE (256) four-byte uints.
  /// </summary>
  private readonly unsafe uint* timestampPtr;

  /// <summary>
  /// Native table of ARRAY_SIZE pointers, sized with IntPtr.Size so it fits both 32- and 64-bit
  /// processes.
  /// </summary>
  private readonly unsafe void** packetPtrPtr;

  private IntPtr sessionHandle;

  private readonly AppPriorityStore priorityStore;

  /// <summary>
  /// Loop condition for all three worker threads. It is set in the constructor and cleared only by
  /// Stop.
  /// </summary>
  private bool running;

  private IntPtr driverHandle;

  private readonly string ssid;

  private readonly NetworkAdapter adapter;

  private IntPtr adapterHandle;

  private Thread receivingThread;

  private Thread pendingEventsThread;

  private Thread delayQueueThread;

  /// <summary>
  /// Handed to the driver in StartBalancing as this adapter's notification event. Stop sets it so a
  /// thread waiting on it wakes.
  /// </summary>
  private readonly ManualResetEvent eventsReceivingDone;

  /// <summary>
  /// Signalled by EnqueuePendingEvent and reset by DequeuePendingEvent when the queue runs empty,
  /// so ProcessPendingEvents sleeps only while there is nothing to do.
  /// </summary>
  private readonly ManualResetEvent eventsSendingDone;

  /// <summary>
  /// Set whenever DispatchPackets parks a packet, so InsertDelayedPackets wakes before its wait
  /// times out.
  /// </summary>
  private readonly ManualResetEvent delayQueueUpdated;

  private readonly BandwidthMonitor limitMonitor;

  private readonly FlowStatsCollector statistics;

  private TrafficStorer2<string> trafficStorer;

  /// <summary>
  /// Reused each DispatchPackets call to gather inbound packets for one InsertPackets call. Only
  /// the first inboundCount entries of a call are meaningful.
  /// </summary>
  private readonly PacketState[] packetsToInsertImmediately;

  private readonly PacketState[] packetsToInsertImmediatelyOutbound;

  private DateTime lastPrioritiesLoadTime = DateTime.MinValue;

  private readonly RuleEngine ruleMatcher;

  private readonly TrafficReporter trafficReporter;

  private TrafficMonitor<long> trafficMonitor;

  private TrafficMonitor<string> executablePathTrafficMonitor;

  private TrafficMonitor<Guid> connectionGroupTrafficMonitor;

  private bool forceBalance;

  private NetworkPrioritiesFileSettings networkPrioritiesFileSettings;

  public event EventHandler<AdapterEventArgs> PriorityChanged;

  public event Action Finished;

  /// <summary>
  /// Initializes a new instance of the <see cref="AdapterBalancer"/> class.
  /// </summary>
  public unsafe AdapterBalancer(NetworkAdapter p, RuleEngine x) {
    this.delayQueue = new DelaySlotList();
    this.pendingEvents = new ConcurrentQueue<QueuedBatch>();
    // Buffers come from unmanaged memory, so the pool is also given Marshal.FreeHGlobal to release
    // them.
    this.intermediateBufferPool = new ObjectPool<IntPtr>(() => Marshal.AllocHGlobal(intermediateBufferLength), Marshal.FreeHGlobal, null);
    this.packetInfoPool = new ObjectPool<PacketState>(() => new PacketState(-1, null, null, null, true, null, null, default(Guid)), null, null);
    this.ethPacketPool = new ObjectPool<NativeAdapterApi.EthPacket[]>(() => new NativeAdapterApi.EthPacket[ARRAY_SIZE], null, null);
    // 1024 bytes holds 256 uints, one per ARRAY_SIZE slot.
    this.timestampPtr = (uint*)(void*)Marshal.AllocHGlobal(1024);
    this.packetPtrPtr = (void**)(void*)Marshal.AllocHGlobal(IntPtr.Size * ARRAY_SIZE);

    this.running = true;

    this.eventsReceivingDone = new ManualResetEvent(false);
    this.eventsSendingDone = new ManualResetEvent(false);
    this.delayQueueUpdated = new ManualResetEvent(false);

    this.packetsToInsertImmediately = new PacketState[ARRAY_SIZE];
    this.packetsToInsertImmediatelyOutbound = new PacketState[ARRAY_SIZE];

    this.lastPrioritiesLoadTime = DateTime.MinValue;

    this.adapter = p;
    // Span between the smallest and largest PacketPriority values. It sizes both last-accept
    // arrays, which are indexed by the priority's integer value.
    var length = (int)Enum.GetValues(typeof(PacketPriority)).Cast<PacketPriority>().Max() - (int)Enum.GetValues(typeof(PacketPriority)).Cast<PacketPriority>().Min();
    this.lastAcceptHighTimestamps = new long?[length];
    this.lastAcceptLowTimestampss = new long?[length];

    this.ruleMatcher = x;

    this.priorityStore = new AppPriorityStore(p.Id);
    // A change in the store is relayed through OnPriorityChanged.
    this.priorityStore.PriorityChanged += this.OnPriorityChanged;

    this.limitMonitor = new BandwidthMonitor();

    this.statistics = new FlowStatsCollector(p.InternalName);

    // Replaces all three monitors with the state loaded for this adapter id and subscribes to
    // connection removals.
    this.LoadMonitors(p.Id);

    this.PrioritiesFileSettings = new NetworkPrioritiesFileSettings();

    this.trafficStorer = new TrafficStorer2<string>();
    this.trafficReporter = new TrafficReporter(this);
    this.ssid = p.Ssid;
  }

  public int AdapterId {
    get {
      return this.adapter.Id;
    }
  }

  public TrafficMonitor<long> ByteMonitor {
    get {
      return this.trafficMonitor;
    }

    private set {
      this.trafficMonitor = value;
    }
  }

  public TrafficMonitor<string> ProcessMonitor {
    get {
      return this.executablePathTrafficMonitor;
    }

    private set {
      this.executablePathTrafficMonitor = value;
    }
  }

  public TrafficMonitor<Guid> ConnectionMonitor {
    get {
      return this.connectionGroupTrafficMonitor;
    }

    private set {
      this.connectionGroupTrafficMonitor = value;
    }
  }

  /// <summary>
  /// Only ProcessPendingEvents reads it, so the getter is private. While true, that thread pauses
  /// after each drained round.
  /// </summary>
  public bool ForceBalance {
    private get {
      return this.forceBalance;
    }

    set {
      this.forceBalance = value;
    }
  }

  public NetworkPrioritiesFileSettings PrioritiesFileSettings {
    get {
      return this.networkPrioritiesFileSettings;
    }

    set {
      this.networkPrioritiesFileSettings = value;
    }
  }

  /// <summary>
  /// Stops early, without starting anything, when StartDate is more than six months ago and no
  /// license is found. Any exception is logged and swallowed, so a failed start leaves threads that
  /// were not yet created unset.
  /// </summary>
  public void StartBalancing(IntPtr driverHandle, bool forceBalance) {
    try {
      if (StartDate.Value < DateTime.Now.AddMonths(-6) && !LicenseValidator.IsLicensed()) return;

      ErrorReporter2.Info("Balancing adapter {0} ...", new object[] { this.adapter.Order });

      this.ForceBalance = forceBalance;

      // Priorities, registry settings and stored traffic are loaded before any thread starts, so
      // the first packets already see them.
      this.LoadPriorities(null, false);
      this.LoadProperties();
      this.LoadTrafficStorer();

      // Stored before the validity check, so Stop uses the same driver handle even when starting
      // ends here.
      this.driverHandle = driverHandle;
      if (!NativeAdapterApi.IsHandleValid(this.driverHandle)) return;

      var adapterList = new NativeAdapterApi.AdapterList();
      NativeAdapterApi.EnumAdapters(this.driverHandle, ref adapterList);

      // The adapter's Order is its index in the driver's enumerated adapter list. That list is
      // enumerated again on Stop, which resolves the handle by the same index.
      var index = (int)this.adapter.Order;
      // Both tunnel flags hand sent and received packets to this process instead of letting the
      // driver pass them on, and LoopbackFilter is set along with them.
      var adapterMode = new NativeAdapterApi.AdapterMode {
        AdapterHandle = adapterList.Handle[index],
        Flags = NativeAdapterApi.AdapterFlags.SentTunnel | NativeAdapterApi.AdapterFlags.ReceiveTunnel | NativeAdapterApi.AdapterFlags.LoopbackFilter
      };
      NativeAdapterApi.UpdateAdapterMode(this.driverHandle, ref adapterMode);

      // Tells the driver which event to signal for this adapter, namely the same event Stop sets
      // to wake the receiving thread.
      NativeAdapterApi.InitializeEvent(this.driverHandle, adapterList.Handle[index], this.eventsReceivingDone.SafeWaitHandle);

      this.adapterHandle = adapterList.Handle[index];
      // Replaced later by RenewSessionHandle and ended in Stop through
      // DpiDetection.TerminateSafely.
      this.sessionHandle = DpiDetection.TrySetupDetection();

      this.receivingThread = new Thread(this.ReadPackets);
      this.receivingThread.Start();

      this.pendingEventsThread = new Thread(this.ProcessPendingEvents);
      this.pendingEventsThread.Start();

      // Start thread for processing packets stored in Delay queue
      this.delayQueueThread = new Thread(this.InsertDelayedPackets);
      this.delayQueueThread.Start();
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "Start");
    }
  }

  /// <summary>
  /// Shutdown runs in a fixed order. Threads are stopped first so that no packet changes statistics
  /// while they are flushed. Then the adapter mode is cleared, and settings, priorities and traffic
  /// are written last.
  /// </summary>
  public void Stop() {
    try {
      ErrorReporter2.Info("Stopping balancing adapter {0} ...", new object[] { this.adapter.Order });

      if (this.running) {
        // All three events are set after running is cleared, so each thread wakes from its wait,
        // sees the flag and leaves its loop.
        running = false;
        eventsReceivingDone.Set();
        eventsSendingDone.Set();
        delayQueueUpdated.Set();

        // Each Join waits at most 1000 ms, so Stop goes on even if a thread has not ended.
        this.receivingThread.Join(1000);
        pendingEventsThread.Join(1000);
        delayQueueThread.Join(1000);
      }

      // The setting is floored at 1, so a stored 0 still gives a one-unit flush.
      var saveDataTimeout = SettingsReader.GetSetting<uint>("traffic-resolution", 1u);
      if (saveDataTimeout < 1u) saveDataTimeout = 1u;
      this.statistics.Flush(TimeBuckets.GetBucketStart(DateTime.Now), saveDataTimeout).Wait();
      // The database queues writes until a batch or a read: the last slot is written now.
      SqlExecutor.RunBatchAsync(SqlExecutor.Speed.Fast).Wait();

      var adapters = new NativeAdapterApi.AdapterList();
      NativeAdapterApi.EnumAdapters(this.driverHandle, ref adapters);
      // Default flags clear the tunnel and loopback flags set in StartBalancing, so the driver
      // stops handing this adapter's packets to the process.
      var newMode = new NativeAdapterApi.AdapterMode {
        Flags = default(NativeAdapterApi.AdapterFlags),
        AdapterHandle = adapters.Handle[(int)this.adapter.Order]
      };

      NativeAdapterApi.UpdateAdapterMode(this.driverHandle, ref newMode);

      DpiDetection.TerminateSafely(this.sessionHandle);

      this.StoreProperties();

      // Created here because SaveTraffic writes into this folder.
      if (!Directory.Exists(AppConstants.CommonDataFolder)) {
        _ = Directory.CreateDirectory(AppConstants.CommonDataFolder);
      }

      this.priorityStore.Save(null);
      this.SaveTraffic();
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "Stop");
    }
  }

  public void SaveTraffic() {
    // Same path that LoadTrafficStorer reads, one file per adapter id.
    this.trafficStorer.Save(AppConstants.CommonDataFolder + "\\Traffic" + this.AdapterId + ".xml.zip");
  }

  public BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] GetTrafficData(TimeUnit timeUnit, int count) => this.trafficStorer.GetSnapshot(timeUnit, count);

  /// <summary>
  /// Clears the stored history and then reloads the three monitors from their saved state for this
  /// adapter.
  /// </summary>
  public void ResetTraffic() {
    this.trafficStorer.RemoveItems(null);
    this.LoadMonitors(this.AdapterId);
  }

  public void AddAppPriority(AppPriority p) {
    this.priorityStore.AddPriority(p);
  }

  public AppPriority[] AppPriorities {
    get {
      return this.priorityStore.AppPriorities;
    }

    set {
      this.priorityStore.AppPriorities = value;
    }
  }

  public AppPriority FindAppPriority(string processPath) => this.priorityStore.GetPriorityByKey(processPath);

  public void ClearPriorities() {
    this.priorityStore.Clear();
  }

  public void SetByteMonitorIds(ICollection<long> p) {
    this.ByteMonitor.ResetLimits(p);
  }

  public void ResetByteMonitor() {
    this.ByteMonitor.ResetLimits();
  }

  /// <summary>
  /// Limits are reset before StorePidStats reads the per-pid counters and moves them into traffic
  /// history.
  /// </summary>
  public void ResetMonitors() {
    this.ByteMonitor.ResetAllLimits();
    this.ProcessMonitor.ResetAllLimits();
    this.ConnectionMonitor.ResetAllLimits();

    this.StorePidStats();
  }

  /// <summary>
  /// With refresh false, a load error is only logged. With refresh true, it is logged and rethrown
  /// to the caller.
  /// </summary>
  public void LoadPriorities(string path = null, bool refresh = false) {
    try {
      this.priorityStore.Load(path, refresh);
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "LoadPriorities");
      if (refresh) throw;
    }
  }

  public void SavePriorities(string path) {
    this.priorityStore.Save(path);
  }

  private void EnqueuePendingEvent(NativeAdapterApi.EthPacket[] packets, uint count) {
    this.pendingEvents.Enqueue(new QueuedBatch { Packets = packets, Count = count });
    this.eventsSendingDone.Set();
  }

  /// <summary>
  /// Resets eventsSendingDone when the queue is empty. The next WaitOne in ProcessPendingEvents
  /// then blocks until another batch is queued or the one-second timeout ends.
  /// </summary>
  private QueuedBatch? DequeuePendingEvent() {
    if (this.pendingEvents.TryDequeue(out var token)) {
      return token;
    }

    this.eventsSendingDone.Reset();

    return null;
  }

  private void ProcessPendingEvents() {
    while (this.running) {
      // The 1000 ms timeout keeps the loop checking running even when no batch arrives.
      if (this.eventsSendingDone.WaitOne(1000, false)) {
        // Drains every queued batch in one go. Each batch gets its own receipt time, and its array
        // is returned to the pool only after HandlePacketsEvent is finished with it.
        for (var pendingBatch = this.DequeuePendingEvent(); pendingBatch.HasValue; pendingBatch = this.DequeuePendingEvent()) {
          var receiptTime = TimeKeeper.UtcNow();
          this.HandlePacketsEvent(pendingBatch.Value, receiptTime);
          this.ethPacketPool.Put(pendingBatch.Value.Packets);
        }

        // While ForceBalance is on, this thread handles no batches. It sleeps in 100 ms steps
        // until the flag clears or Stop clears running.
        while (this.ForceBalance && this.running) {
          Thread.Sleep(100);
        }
      }
    }
  }

  /// <summary>
  /// Sorts one batch, with null slots skipped, into packets sent on now, dropped or parked in
  /// delayQueue. The tests run in order and the first that fits wins. Packets sent on now are
  /// gathered per direction into fixed arrays of ARRAY_SIZE, so at most 256 may pass per direction
  /// in one call. Outbound packets are inserted before inbound ones.
  /// </summary>
  private void DispatchPackets(PacketState[] packets, long currentTime) {
    var inboundCount = 0;
    var outboundCount = 0;
    var currentDateTime = DateTime.Now;
    // Balancing is bypassed only when no license is found and the status code is below 1.
    var unlicensed = !LicenseValidator.IsLicensed() && LicenseValidator.GetStatusCode() < 1;

    void PassThrough(PacketState packet) {
      if (packet.IsOutbound) {
        this.packetsToInsertImmediatelyOutbound[outboundCount++] = packet;
      } else {
        this.packetsToInsertImmediately[inboundCount++] = packet;
      }
    }

    foreach (var packet in packets) {
      if (packet == null) continue;

      // With balancing off or unlicensed, every packet passes, even Blocked ones.
      if (!CoreSettings.Settings.BalancingEnabled || unlicensed) {
        PassThrough(packet);
        continue;
      }

      if (packet.Priority == PacketPriority.Blocked) {
        this.DropPacket(packet, currentDateTime, currentTime);
        continue;
      }

      // Ignored packets skip all limits unless their traffic is to be counted. In that case they
      // go on to the checks below, where CanSendImmediately passes them whenever no global limit
      // is exceeded.
      if (packet.Priority == PacketPriority.Ignored && !CoreSettings.Settings.CountIgnoredProcessesTraffic) {
        PassThrough(packet);
        continue;
      }

      var overLimit = this.IsOverGlobalLimit(packet.IsOutbound, packet.PacketLength, currentTime);
      var standardPriority = packet.Priority == PacketPriority.High || packet.Priority == PacketPriority.Normal || packet.Priority == PacketPriority.Low;

      // A standard priority passes outright when neither the limit monitor nor the global limit
      // for its direction is over.
      if (standardPriority && !this.limitMonitor.IsOverLimit(packet.IsOutbound) && !overLimit) {
        PassThrough(packet);
        continue;
      }

      // For example, a Normal packet with a global limit exceeded skips this step. Without an
      // exceeded limit it passes when it is a SYN, an ACK with HighPriorityForAck set, or when no
      // High traffic was accepted in its direction within 1000 ticks.
      if ((packet.Priority == PacketPriority.High || this.CanSendImmediately(packet, currentTime)) && !overLimit) {
        PassThrough(packet);
        continue;
      }

      // Normal and Low packets due within loopDelay ticks still pass even if the checks above
      // failed.
      if ((packet.Priority == PacketPriority.Normal || packet.Priority == PacketPriority.Low) && packet.Timestamp <= currentTime + loopDelay) {
        PassThrough(packet);
        continue;
      }

      // Only modified packets already past their Timestamp and under their custom limit pass here.
      // Everything else, including Custom and Limited packets that reach this point, waits in
      // delayQueue.
      if (packet.IsModified && !this.IsOverCustomLimit(packet, currentTime) && packet.Timestamp < currentTime) {
        PassThrough(packet);
      } else {
        this.delayQueue.Add(packet);
        this.delayQueueUpdated.Set();
      }
    }

    if (outboundCount > 0) {
      this.InsertPackets(this.packetsToInsertImmediatelyOutbound, outboundCount, true, currentTime, true);
    }

    if (inboundCount > 0) {
      this.InsertPackets(this.packetsToInsertImmediately, inboundCount, false, currentTime, true);
    }
  }

  /// <summary>
  /// Records statistics and tracks the packet as dropped before both the native buffer and the
  /// PacketState go back to their pools. After this the packet must not be touched.
  /// </summary>
  private void DropPacket(PacketState packet, DateTime currentDateTime, long currentTime) {
    this.StorePacketStats(packet, currentDateTime, currentTime);
    PacketTracker.Track(packet, true);
    this.intermediateBufferPool.Put(packet.Source.Packet.Buffer);
    this.packetInfoPool.Put(packet);
  }

  /// <summary>
  /// Every packet is counted against rules. Blocked packets stop there. Ignored packets still feed
  /// the limit monitor and the global totals but are left out of the per-process, per-connection
  /// and per-pid monitors and the flow statistics.
  /// </summary>
  private void StorePacketStats(PacketState packet, DateTime currentDateTime, long currentTime) {
    this.ruleMatcher.RecordMatch(packet, this.AdapterId, this.ssid);
    if (packet.Priority == PacketPriority.Blocked) return;

    this.limitMonitor.RecordTraffic(packet, currentTime);

    if (packet.Priority != PacketPriority.Ignored) {
      this.ProcessMonitor.AddTraffic(packet.IsOutbound, packet.PacketLength, packet.Process.ExecutablePath);
      this.ConnectionMonitor.AddTraffic(packet.IsOutbound, packet.PacketLength, packet.ConnectionId);
      this.ByteMonitor.AddTraffic(packet.IsOutbound, packet.PacketLength, packet.Process.pid);
      var tOutbound = packet.IsOutbound ? packet.PacketLength : 0u;
      var tInbound = packet.IsOutbound ? 0u : packet.PacketLength;
      var tConnectionGroupId = packet.ConnectionId;
      // Traffic on a Virtual connection is booked under its parent connection's id in the flow
      // statistics, while ConnectionMonitor above still uses the packet's own ConnectionId.
      if (packet.Connection?.State == MibTcpState.Virtual) tConnectionGroupId = packet.Connection.Parent.Id;
      this.statistics.Accumulate(tConnectionGroupId, tOutbound, tInbound, packet.Flags, packet.Protocol, (ushort)packet.EtherType, currentDateTime, 0);
    }

    if (PacketTracker.IsEnabled) {
      this.trafficReporter.ReportTraffic();
      if (packet.Priority != PacketPriority.Ignored) {
        this.trafficReporter.Accumulate(packet);
      }
    }

    PacketTracker.Track(packet, false);

    if (packet.IsOutbound) {
      TrafficTotals.TotalUploaded += packet.PacketLength;
    } else {
      TrafficTotals.TotalDownloaded += packet.PacketLength;
    }
  }

  /// <summary>
  /// Resolves a priority from a process entry and a matching rule, in the order set by RulesFirst,
  /// and falls back to CoreSettings.DefaultPriority. A DSCP value and packet.Rule are set only when
  /// a rule supplied the priority.
  /// </summary>
  private void AssignPriority(PacketState packet, long currentTime) {
    byte? dscp = null;
    Priority priority;
    if (CoreSettings.Settings.RulesFirst) {
      var rule = this.ruleMatcher.GetFirstMatch(packet, this.AdapterId, this.ssid);
      if (rule != null) {
        priority = rule.Priority;
        dscp = rule.Dscp;
        packet.Rule = rule;
      } else {
        priority = this.priorityStore.FindPriorityForProcess(packet.Process);
      }
    } else {
      priority = this.priorityStore.FindPriorityForProcess(packet.Process);
      if (priority == null) {
        var rule = this.ruleMatcher.GetFirstMatch(packet, this.AdapterId, this.ssid);
        if (rule != null) {
          priority = rule.Priority;
          dscp = rule.Dscp;
          packet.Rule = rule;
        }
      }
    }

    if (priority == null) {
      priority = CoreSettings.DefaultPriority;
    }

    packet.ApplyPriority(priority, this.limitMonitor.AverageUploadRate, this.limitMonitor.AverageDownloadRate, currentTime, dscp);

    // Only standard priorities stamp the last-accept time that HasHigherPriorityTraffic later
    // reads for this direction.
    if (packet.Priority == PacketPriority.High || packet.Priority == PacketPriority.Normal || packet.Priority == PacketPriority.Low) {
      this.UpdateAcceptTimestamp(packet);
    }
  }

  private void UpdateAcceptTimestamp(PacketState packet) {
    if (packet.IsOutbound) {
      this.lastAcceptHighTimestamps[(int)packet.Priority] = TimeKeeper.UtcNow();
    } else {
      this.lastAcceptLowTimestampss[(int)packet.Priority] = TimeKeeper.UtcNow();
    }
  }

  /// <summary>
  /// Runs until Stop, scanning every slot of delayQueue on each pass. A packet is discarded when
  /// more than 10000 ticks have passed since its Timestamp. It is released when the global limit
  /// allows and its own rule is met. Released packets are counted in statistics and inserted in one
  /// batch per direction. After the loop ends, whatever is still parked is inserted regardless of
  /// limits and the queue is cleared.
  /// </summary>
  private void InsertDelayedPackets() {
    try {
      var inboundPackets = new List<PacketState>();
      var outboundPackets = new List<PacketState>();
      while (this.running) {
        var currentTime = TimeKeeper.UtcNow();
        var currentDateTime = DateTime.Now;
        for (int capacity = this.delayQueue.Capacity, index = 0; index < capacity; index++) {
          var packet = this.delayQueue.Get(index);
          if (packet == null) continue;

          // Stops the scan once either direction holds ARRAY_SIZE packets. The remaining slots
          // wait for the next pass.
          if (inboundPackets.Count == ARRAY_SIZE || outboundPackets.Count == ARRAY_SIZE) break;

          // A timed-out packet is removed and its buffers are pooled without any insert, so it is
          // dropped without being counted in statistics.
          if (currentTime - packet.Timestamp > 10000L) {
            this.delayQueue.Remove(index);
            this.intermediateBufferPool.Put(packet.Source.Packet.Buffer);
            this.packetInfoPool.Put(packet);
            ErrorReporter2.Trace("Request timeout in delay queue, now = {0}, delay = {1}", new object[] { currentTime, packet.Timestamp });
          } else if (!this.IsOverGlobalLimit(packet.IsOutbound, packet.PacketLength, currentTime)) {
            bool canRelease;
            // Limited packets ignore their Timestamp and wait only on their custom limit. Other
            // priorities must reach their Timestamp, and Custom packets that were modified also
            // need their custom limit to allow it.
            if (packet.Priority == PacketPriority.Limited) {
              canRelease = !this.IsOverCustomLimit(packet, currentTime);
            } else {
              canRelease = currentTime >= packet.Timestamp && (packet.Priority != PacketPriority.Custom || !packet.IsModified || !this.IsOverCustomLimit(packet, currentTime));
            }

            if (canRelease) {
              this.delayQueue.Remove(index);
              if (packet.IsOutbound) {
                outboundPackets.Add(packet);
              } else {
                inboundPackets.Add(packet);
              }

              this.StorePacketStats(packet, currentDateTime, currentTime);
            }
          }
        }

        if (inboundPackets.Count > 0) {
          this.InsertPackets(inboundPackets, inboundPackets.Count, false, currentTime, false);
          inboundPackets.Clear();
        }

        if (outboundPackets.Count > 0) {
          this.InsertPackets(outboundPackets, outboundPackets.Count, true, currentTime, false);
          outboundPackets.Clear();
        }

        // Waits 1000 ms when the queue is empty, but only loopDelay when packets are still parked,
        // so those are rechecked soon even without a new signal.
        this.delayQueueUpdated.Reset();
        if (this.delayQueue.Count == 0) {
          this.delayQueueUpdated.WaitOne(1000, true);
        } else {
          this.delayQueueUpdated.WaitOne(loopDelay, false);
        }
      }

      var finalTime = TimeKeeper.UtcNow();
      var remainingOutbound = this.delayQueue.GetOccupied().Where(p => p.IsOutbound).ToList();
      var remainingInbound = this.delayQueue.GetOccupied().Where(p => !p.IsOutbound).ToList();
      if (remainingOutbound.Count > 0) {
        this.InsertPackets(remainingOutbound, remainingOutbound.Count, true, finalTime, true);
      }

      if (remainingInbound.Count > 0) {
        this.InsertPackets(remainingInbound, remainingInbound.Count, false, finalTime, true);
      }

      this.delayQueue.Clear();
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "InsertDelayedPackets");
    }
  }

  /// <summary>
  /// Besides loading the monitors, it subscribes to ConnectionManager.ItemRemoved so a removed
  /// connection's limits are cleared in ConnectionMonitor.
  /// </summary>
  private void LoadMonitors(int id) {
    this.ProcessMonitor = TrafficMonitor<string>.Load(id);
    this.ConnectionMonitor = TrafficMonitor<Guid>.Load(id);
    ConnectionManager.ItemRemoved += this.OnConnectionRemoved;
    this.ByteMonitor = TrafficMonitor<long>.Load(id);
  }

  /// <summary>
  /// Decides whether a packet may skip the delay queue on priority grounds. Ignored packets always
  /// may, and priorities other than High, Normal and Low never do. SYN packets, and ACK packets
  /// when HighPriorityForAck is set, go first. Otherwise a packet waits only while traffic of a
  /// higher level was accepted in the same direction within the last 1000 ticks.
  /// </summary>
  private bool CanSendImmediately(PacketState packet, long currentTime) {
    if (packet.Priority == PacketPriority.Ignored) return true;

    if (packet.Priority != PacketPriority.High && packet.Priority != PacketPriority.Normal && packet.Priority != PacketPriority.Low) return false;

    if (packet.HasSyn) return true;

    if (packet.HasAck && CoreSettings.Settings.HighPriorityForAck) return true;

    return !this.HasHigherPriorityTraffic(packet, currentTime);
  }

  private bool HasHigherPriorityTraffic(PacketState packet, long currentTime) {
    // Compares the integer values of PacketPriority, so this relies on the enum's declared order.
    return (int)this.GetActivePriority(1000, packet.IsOutbound, currentTime) < (int)packet.Priority;
  }

  /// <summary>
  /// Returns High if High traffic was accepted within the period, else Normal if Normal was, else
  /// Low. A Low packet therefore never counts as outranked by Low.
  /// </summary>
  private PacketPriority GetActivePriority(int period, bool outbound, long currentTime) {
    if (this.WasRecentlyActive(PacketPriority.High, period, outbound, currentTime)) return PacketPriority.High;

    if (this.WasRecentlyActive(PacketPriority.Normal, period, outbound, currentTime)) return PacketPriority.Normal;

    return PacketPriority.Low;
  }

  private bool WasRecentlyActive(PacketPriority priority, int period, bool outbound, long currentTime) {
    var lastAccept = outbound ? this.lastAcceptHighTimestamps[(int)priority] : this.lastAcceptLowTimestampss[(int)priority];
    if (!lastAccept.HasValue) return false;

    return currentTime - lastAccept.Value <= period;
  }

  /// <summary>
  /// Allows only a share of the per-second limit, growing over each 1000-tick window. For example,
  /// with a limit of 100000 and currentTime % 1000 = 250, the allowance is 25000. With 24000 bytes
  /// already used, a 1500-byte packet makes 25500 and is over the limit.
  /// </summary>
  private bool IsOverGlobalLimit(bool outbound, uint length, long currentTime) {
    if (outbound ? CoreSettings.Settings.LimitUploadTraffic : CoreSettings.Settings.LimitDownloadTraffic) {
      ulong limit = outbound ? CoreSettings.Settings.UploadTrafficLimit : CoreSettings.Settings.DownloadTrafficLimit;
      long usedBytes = outbound ? this.limitMonitor.GetUploadBytes(currentTime) : this.limitMonitor.GetDownloadBytes(currentTime);
      double secondFraction = currentTime % 1000L / 1000d;
      if (usedBytes + (long)length > limit * secondFraction) return true;
    }

    return false;
  }

  /// <summary>
  /// A packet with neither an incoming nor an outgoing limit is never over. Otherwise the counter
  /// is taken, in order, from the flagged packet's connection, its matched rule, or its process.
  /// For a process, the executable path is used when LimitMultipleInstancesAsOne is set and the pid
  /// otherwise.
  /// </summary>
  private bool IsOverCustomLimit(PacketState packet, long currentTime) {
    if (packet.IncomingBytes == 0ul && packet.OutgoingBytes == 0ul) return false;

    ulong incoming = 0ul;
    ulong outgoing = 0ul;
    if (packet.IncomingBytes > 0ul) {
      if (packet.IsFlagged) {
        incoming = this.ConnectionMonitor.GetIncoming(packet.ConnectionId, packet.IsOutbound);
      } else if (packet.Rule != null) {
        incoming = this.ruleMatcher.GetIncoming(packet.Rule.Id, packet.IsOutbound);
      } else {
        incoming = CoreSettings.Settings.LimitMultipleInstancesAsOne ? this.ProcessMonitor.GetIncoming(packet.Process.ExecutablePath, packet.IsOutbound) : this.ByteMonitor.GetIncoming(packet.Process.pid, packet.IsOutbound);
      }
    }

    if (packet.OutgoingBytes > 0ul) {
      if (packet.IsFlagged) {
        outgoing = this.ConnectionMonitor.GetOutgoing(packet.ConnectionId, packet.IsOutbound);
      } else if (packet.Rule != null) {
        outgoing = this.ruleMatcher.GetOutgoing(packet.Rule.Id, packet.IsOutbound);
      } else {
        outgoing = CoreSettings.Settings.LimitMultipleInstancesAsOne ? this.ProcessMonitor.GetOutgoing(packet.Process.ExecutablePath, packet.IsOutbound) : this.ByteMonitor.GetOutgoing(packet.Process.pid, packet.IsOutbound);
      }
    }

    double secondFraction = currentTime % 1000L / 1000d;
    // The share of the window is floored at 0.3, so early in a window some traffic is still
    // allowed. For example, at 100 ticks with IncomingBytes 10000, the threshold is 3000 rather
    // than 1000.
    secondFraction = secondFraction < 0.3 ? 0.3 : secondFraction;

    // The incoming side adds the packet's length to its counter, while the outgoing side adds 1.
    return (packet.IncomingBytes > 0ul && incoming + packet.PacketLength > packet.IncomingBytes * secondFraction)
      || (packet.OutgoingBytes > 0ul && outgoing + 1ul > packet.OutgoingBytes * secondFraction);
  }

  private void LoadTrafficStorer() {
    this.trafficStorer = TrafficStorer2<string>.Load(AppConstants.CommonDataFolder + "\\Traffic" + this.AdapterId + ".xml.zip", 1000);
  }

  /// <summary>
  /// Settings are read per adapter by suffixing the registry names with AdapterId. On any error the
  /// previous settings object is kept and the error is logged.
  /// </summary>
  private void LoadProperties() {
    try {
      this.PrioritiesFileSettings = new NetworkPrioritiesFileSettings {
        IsLoadPrioritiesFromFile = RegistrySettings.GetValue<bool>("IsLoadPrioritiesFromFile" + this.AdapterId, false, true),
        LoadPrioritiesInterval = RegistrySettings.GetValue<int>("LoadPrioritiesInterval" + this.AdapterId, 1, true),
        NetworkPrioritiesFile = RegistrySettings.GetValue<string>("NetworkPrioritiesFile" + this.AdapterId, "C:\\example.xml", true)
      };
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "LoadProperties");
    }
  }

  private void StoreProperties() {
    RegistrySettings.SetValue<bool>("IsLoadPrioritiesFromFile" + this.AdapterId, this.PrioritiesFileSettings.IsLoadPrioritiesFromFile);
    RegistrySettings.SetValue<int>("LoadPrioritiesInterval" + this.AdapterId, this.PrioritiesFileSettings.LoadPrioritiesInterval);
    RegistrySettings.SetValue<string>("NetworkPrioritiesFile" + this.AdapterId, this.PrioritiesFileSettings.NetworkPrioritiesFile);
  }

  /// <summary>
  /// Reads and resets the per-pid counters and turns each pid with traffic into a history item
  /// keyed by its executable path. Pids with no traffic in either direction are skipped.
  /// </summary>
  private void StorePidStats() {
    try {
      var trafficData = this.ByteMonitor.ReadWithReset();
      var trafficItems = new List<TrafficItem<string>>();
      foreach (var item in trafficData) {
        if (item.Incoming > 0 || item.Outgoing > 0) {
          var trafficItem = new TrafficItem<string> {
            ID = ProcessDefaults.GetExecutablePath((int)item.Id), In = item.Incoming, Out = item.Outgoing
          };

          trafficItems.Add(trafficItem);
        }
      }

      this.trafficStorer.Record(trafficItems.ToArray());
    }
    catch (Exception ex) {
      ErrorReporter2.Error(ex, "CollectTraffic");
    }
  }

  /// <summary>
  /// The adapter's own priority-file settings take precedence. Only when they are off is the global
  /// priority file used, and only if UsePriorityFile is set. Math.Abs lets a clock moved backwards
  /// still trigger a reload once the gap reaches the interval. The load runs on the thread pool
  /// with refresh false, so a failure is logged and not thrown.
  /// </summary>
  private void LoadPrioritiesOnTimer() {
    var filePath = this.PrioritiesFileSettings.NetworkPrioritiesFile;
    var interval = this.PrioritiesFileSettings.LoadPrioritiesInterval;
    if (!this.PrioritiesFileSettings.IsLoadPrioritiesFromFile) {
      if (!CoreSettings.Settings.UsePriorityFile) {
        return;
      } else {
        interval = CoreSettings.Settings.PriorityFileInterval;
        filePath = CoreSettings.Settings.PriorityFile;
      }
    }

    if (Math.Abs((DateTime.Now - this.lastPrioritiesLoadTime).TotalMinutes) >= interval) {
      this.lastPrioritiesLoadTime = DateTime.Now;
      ThreadPool.QueueUserWorkItem(_ => this.LoadPriorities(filePath, false));
    }
  }

  /// <summary>
  /// The new session is set up before the old one is ended, so sessionHandle is never left pointing
  /// at a session that has already been terminated.
  /// </summary>
  public void RenewSessionHandle() {
    var oldHandle = this.sessionHandle;
    this.sessionHandle = DpiDetection.TrySetupDetection();
    DpiDetection.TerminateSafely(oldHandle);
  }

  /// <summary>
  /// Drops the per-connection counters of a connection that has gone, so ConnectionMonitor does not
  /// keep its totals.
  /// </summary>
  private void OnConnectionRemoved(object sender, ProcessEventArgs e) {
    this.ConnectionMonitor.ResetLimits(e.Item.Id);
  }
}
