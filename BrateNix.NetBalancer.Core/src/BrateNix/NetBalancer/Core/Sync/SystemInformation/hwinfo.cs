/*
 * Collects a hardware snapshot through a CPUID SDK wrapper, and declares an exception type with
 * messages about SDK interface lookups. HardwareReader opens the SDK once in its constructor and
 * uses that handle for every read. ReadHardwareInfo refreshes the SDK, then reads monitors,
 * processors, mainboard, memory, SPD modules and graphics cards in turn, and packs them with the
 * SDK version into one HardwareInfo. Monitors are read first because each processor core finds its
 * temperature sensor among them by type and position. Dispose writes SDK state back, closes the
 * handle and drops it.
 */
using System;
using System.Collections.Generic;
using Events.Hardware;

namespace BrateNix.NetBalancer.Core.Sync.SystemInformation
{
  /// <summary>
  /// Exception type for SDK-related failures; being serializable, it also carries the protected
  /// serialization constructor.
  /// </summary>
  [Serializable]
  public class SysInfoException : Exception
  {
    /// <summary>
    /// The id is formatted as lowercase hex with no padding, so 255 appears as "ff" in the message.
    /// </summary>
    public SysInfoException(uint p)
      : base(string.Format("CPUIDSDK_fp_QueryInterface({0:x0}) returned null", p))
    {
    }

    public SysInfoException(string p)
      : base(p)
    {
    }

    /// <summary>
    /// Rebuilds the exception from serialized data, as [Serializable] exception types need.
    /// </summary>
    protected SysInfoException(System.Runtime.Serialization.SerializationInfo p, System.Runtime.Serialization.StreamingContext x)
      : base(p, x)
    {
    }
  }
}

/// <summary>
/// Reads hardware information through the CPUID SDK.
/// </summary>
public class HardwareReader : IDisposable
{
  /// <summary>
  /// Cache type codes passed to the SDK cache queries; FillCache asks for each one at every cache
  /// level.
  /// </summary>
  private const int DataCache = 1;
  private const int InstructionCache = 2;
  private const int TraceCache = 3;
  private const int MicrocodeCache = 4;

  /// <summary>
  /// Clock domain codes passed to the graphics temperature and performance-level queries; core,
  /// memory and shaders each use their own code.
  /// </summary>
  private const int GpuCore = 0;
  private const int GpuMemory = 4;
  private const int GpuShaders = 7;

  /// <summary>
  /// SDK handle opened in the constructor and shared by every read; Dispose closes it and sets it
  /// to null.
  /// </summary>
  private CpuIdSdk sdk;
  /// <summary>
  /// Read once right after the SDK is opened and copied into every HardwareInfo this reader
  /// returns.
  /// </summary>
  private readonly int sdkVersion;
  /// <summary>
  /// Set at the end of a completed Dispose so that later calls return early.
  /// </summary>
  private bool disposed;
  /// <summary>
  /// Initializes a new instance of the <see cref="HardwareReader"/> class.
  /// </summary>
  public HardwareReader()
  {
    // The SDK is initialised, then opened, and only then is its version queried; every other
    // method relies on this order having run.
    sdk = new CpuIdSdk();
    sdk.Init();
    sdk.Open("", "cpuidsdk.dll", int.MaxValue);
    sdkVersion = sdk.GetSdkVersion();
  }
  /// <summary>
  /// Get information about hardware.
  /// </summary>
  /// <returns>Hardware information structure.</returns>
  public HardwareInfo ReadHardwareInfo()
  {
    // Refreshes the SDK before any getter runs, so every value below is read after this update.
    sdk.Update();
    // Monitors must come before processors because GetProcessors links each core to a temperature
    // sensor taken from this array.
    HardwareMonitor[] monitors = GetMonitors();
    ProcessorInfo[] processors = GetProcessors(monitors);
    MainboardInfo mainboard = GetMainboards();
    MemoryInfo memory = GetMemory();
    SpdInfo[] spds = GetSPD();
    GraphicInfo[] graphics = GetGraphics();

    return new HardwareInfo
    {
      Monitors = monitors,
      Processors = processors,
      Mainboard = mainboard,
      Memory = memory,
      Spds = spds,
      GraphicCards = graphics,
      SdkVersion = sdkVersion,
    };
  }
  /// <summary>
  /// Returns the index-th monitor among those of the given type, counting only matching ones; for
  /// types [Processor, Mainboard, Processor] and index 1 it returns the third entry. It returns
  /// null when there are too few matches, including for an empty array.
  /// </summary>
  private HardwareMonitor GetMonitorInternal(HardwareMonitor[] monitors, MonitorType type, int index)
  {
    int i = 0;
    foreach (HardwareMonitor monitor in monitors)
    {
      if (monitor.Type != type)
      {
        continue;
      }

      if (i == index)
      {
        return monitor;
      }

      ++i;
    }

    return null;
  }

  /// <summary>
  /// Builds one ProcessorInfo per SDK processor index; a count of zero gives an empty array.
  /// </summary>
  private ProcessorInfo[] GetProcessors(HardwareMonitor[] monitors)
  {
    int count = sdk.GetProcessorCount();
    ProcessorInfo[] processors = new ProcessorInfo[count];

    for (int processor = 0; processor < count; ++processor)
    {
      ProcessorInfo info = new ProcessorInfo();
      info.Name = sdk.GetProcessorName(processor);
      info.CodeName = sdk.GetProcessorCodeName(processor);
      info.ID = sdk.GetProcessorInstructionSet(processor);
      info.Package = sdk.GetProcessorPackage(processor);
      float technology = sdk.GetProcessorTechnology(processor);
      // Technology and TechnologyUnit are set only when the SDK value passes floatValid; otherwise
      // they keep their defaults.
      if (sdk.floatValid(technology))
      {
        // Values under 0.100 are scaled by 1000 and labelled nm; 0.100 and above keep the SDK
        // value and are labelled um.
        if (technology < 0.100f)
        {
          float nanometers = technology * 1000;
          info.Technology = (nanometers + 0.5f);
          info.TechnologyUnit = "nm";
        }
        else
        {
          info.Technology = technology;
          info.TechnologyUnit = "um";
        }
      }
      int sensorIndex = 0;
      info.CoreVoltage = sdk.GetCoreVoltage(0x01000100, ref sensorIndex, ref sensorIndex);
      info.Specification = sdk.GetProcessorSpecification(processor);
      info.Family = sdk.GetProcessorFamily(processor);
      info.Model = sdk.GetProcessorModel(processor);
      info.Stepping = sdk.GetProcessorStepping(processor);
      info.ExtFamily = sdk.GetProcessorExtendedFamily(processor);
      info.ExtModel = sdk.GetProcessorExtendedModel(processor);
      info.Revision = sdk.GetProcessorRevision(processor);
      info.Instructions = FillInstructions(processor);
      int coreCount = sdk.GetCoreCount(processor);
      info.Cores = new ProcessorCore[coreCount];
      for (int core = 0; core < coreCount; ++core)
      {
        info.Cores[core] = new ProcessorCore();
        // Rounds the speed to one decimal: 3392.456 becomes 33924.56 + 0.5 = 33925.06, truncates
        // to 33925, then divides to 3392.5.
        info.Cores[core].Speed = (int)((sdk.GetCoreSpeed(processor, core) * 10) + 0.5) / 10f;
        info.Cores[core].Multiplier = sdk.GetCoreMultiplier(processor, core);
        // Pairs the processor index with the processor monitor at that position among
        // processor-type monitors, and the core index with the temperature sensor at that position
        // on it; if no sensor is found, TempSensor stays unset.
        HardwareSensor sensor = FindSensor(monitors, MonitorType.Processor, processor, SensorType.Temperature, core);
        if (sensor != null)
        {
          info.Cores[core].TempSensor = sensor;
        }
      }

      // Uses the same one-decimal rounding; GetBusSpeed takes no processor index, so every
      // processor gets the same BusSpeed.
      info.BusSpeed = (int)((sdk.GetBusSpeed() * 10) + 0.5) / 10.0f;
      info.QpiLink = (int)((sdk.GetProcessorBusSpeed(processor) * 10) + 0.5) / 10.0f;
      // Sets MaxCacheLevel and Caches on info directly rather than returning them.
      FillCache(info, processor);
      info.Threads = sdk.GetProcessorThreadCount(processor);
      // The same two flags are reused for the second query, so each pair is copied out before the
      // next call overwrites it.
      bool isSupported, isEnabled;
      sdk.GetEM64T(processor, out isSupported, out isEnabled);
      info.HTSupported = isSupported;
      info.HTEnabled = isEnabled;
      sdk.GetVT(processor, out isSupported, out isEnabled);
      info.VTSupported = isSupported;
      info.VTEnabled = isEnabled;
      info.StockClockFrequency = sdk.GetProcessorStockClockFrequency(processor);
      info.StockBusFrequency = sdk.GetProcessorStockBusFrequency(processor);
      processors[processor] = info;
    }

    return processors;
  }

  /// <summary>
  /// Finds a sensor of the given type on a monitor of the given type.
  /// </summary>
  /// <param name="monitors">The monitors.</param>
  /// <param name="type">The type.</param>
  /// <param name="monitorIndex">Type monitor index.</param>
  /// <param name="sensorType">Type of the sensor.</param>
  /// <param name="index">The index.</param>
  /// <returns></returns>
  public HardwareSensor FindSensor(HardwareMonitor[] monitors, MonitorType type, int monitorIndex, SensorType sensorType, int index)
  {
    // monitorIndex counts only monitors of the given type, and the method returns null when no
    // such monitor exists.
    HardwareMonitor monitor = GetMonitorInternal(monitors, type, monitorIndex);
    if (monitor == null)
    {
      return null;
    }

    // The index counts only sensors of sensorType on that monitor; index 2 with Temperature
    // returns the third temperature sensor, however many sensors of other types lie between them.
    // It returns null when there are fewer.
    int i = 0;
    foreach (HardwareSensor sensor in monitor.Sensors)
    {
      if (sensor.Type != sensorType)
      {
        continue;
      }

      if (i == index)
      {
        return sensor;
      }

      ++i;
    }

    return null;
  }

  /// <summary>
  /// Walks levels 1 up to the SDK maximum and queries data, instruction, microcode and trace caches
  /// in that order at each level, adding an entry only when the size is above zero. Caches ends up
  /// ordered by level, then by that type order, and a maximum level of zero or less yields an empty
  /// array.
  /// </summary>
  private void FillCache(ProcessorInfo processorInfo, int processorIndex)
  {
    var caches = new List<CacheInfo>();
    int maxLevel = sdk.GetProcessorMaxCacheLevel(processorIndex);
    processorInfo.MaxCacheLevel = maxLevel;
    // These locals are shared by every query and filled by ref; ways and lineSize are read only
    // after a size above zero was reported for the same cache.
    int count = 0, size = 0, ways = 0, lineSize = 0;
    for (int level = 1; level <= maxLevel; ++level)
    {
      sdk.GetProcessorCacheParameters(processorIndex, level, DataCache, ref count, ref size);
      if (size > 0)
      {
        sdk.GetProcessorCacheAssociativity(processorIndex, level, DataCache, ref ways, ref lineSize);
        caches.Add(new CacheInfo
        {
          Count = count,
          Size = size,
          Level = level,
          Ways = ways,
          LineSize = lineSize,
          Type = CacheType.Data,
        });
      }

      sdk.GetProcessorCacheParameters(processorIndex, level, InstructionCache, ref count, ref size);
      if (size > 0)
      {
        sdk.GetProcessorCacheAssociativity(processorIndex, level, InstructionCache, ref ways, ref lineSize);
        caches.Add(new CacheInfo
        {
          Count = count,
          Size = size,
          Level = level,
          Ways = ways,
          LineSize = lineSize,
          Type = CacheType.Instruction,
        });
      }

      sdk.GetProcessorCacheParameters(processorIndex, level, MicrocodeCache, ref count, ref size);
      if (size > 0)
      {
        sdk.GetProcessorCacheAssociativity(processorIndex, level, MicrocodeCache, ref ways, ref lineSize);
        caches.Add(new CacheInfo
        {
          Count = count,
          Size = size,
          Level = level,
          Ways = ways,
          LineSize = lineSize,
          Type = CacheType.Microcode,
        });
      }

      sdk.GetProcessorCacheParameters(processorIndex, level, TraceCache, ref count, ref size);
      if (size > 0)
      {
        sdk.GetProcessorCacheAssociativity(processorIndex, level, TraceCache, ref ways, ref lineSize);
        caches.Add(new CacheInfo
        {
          Count = count,
          Size = size,
          Level = level,
          Ways = ways,
          LineSize = lineSize,
          Type = CacheType.Trace,
        });
      }
    }

    processorInfo.Caches = caches.ToArray();
  }

  /// <summary>
  /// Turns SDK feature ids into display labels in a fixed order. For MMX and 3DNow!, the extended
  /// id is checked first, and when it is present only the extended label is added.
  /// </summary>
  private string[] FillInstructions(int processorIndex)
  {
    List<string> list = new List<string>();
    if (sdk.IsInstructionSupported(processorIndex, 2))
    {
      list.Add("MMX Ext");
    }
    else if (sdk.IsInstructionSupported(processorIndex, 1))
    {
      list.Add("MMX");
    }

    if (sdk.IsInstructionSupported(processorIndex, 4))
    {
      list.Add("3DNow! Ext");
    }
    else if (sdk.IsInstructionSupported(processorIndex, 3))
    {
      list.Add("3DNow!");
    }

    if (sdk.IsInstructionSupported(processorIndex, 5))
    {
      list.Add("SSE");
    }

    if (sdk.IsInstructionSupported(processorIndex, 6))
    {
      list.Add("SSE2");
    }

    if (sdk.IsInstructionSupported(processorIndex, 7))
    {
      list.Add("SSE3");
    }

    if (sdk.IsInstructionSupported(processorIndex, 8))
    {
      list.Add("SSSE3");
    }

    if (sdk.IsInstructionSupported(processorIndex, 9))
    {
      list.Add("SSE4.1");
    }

    if (sdk.IsInstructionSupported(processorIndex, 12))
    {
      list.Add("SSE4.2");
    }

    if (sdk.IsInstructionSupported(processorIndex, 13))
    {
      list.Add("SSE4A");
    }

    if (sdk.IsInstructionSupported(processorIndex, 14))
    {
      list.Add("SSE5");
    }

    if (sdk.IsInstructionSupported(processorIndex, 16))
    {
      list.Add("x86-64");
    }

    if (sdk.IsInstructionSupported(processorIndex, 17))
    {
      list.Add("NX");
    }

    if (sdk.IsInstructionSupported(processorIndex, 18))
    {
      list.Add("VMX");
    }

    if (sdk.IsInstructionSupported(processorIndex, 19))
    {
      list.Add("AES");
    }

    if (sdk.IsInstructionSupported(processorIndex, 20))
    {
      list.Add("AVX");
    }

    if (sdk.IsInstructionSupported(processorIndex, 21))
    {
      list.Add("AVX2");
    }

    if (sdk.IsInstructionSupported(processorIndex, 22))
    {
      list.Add("FMA");
    }

    if (sdk.IsInstructionSupported(processorIndex, 22))
    {
      list.Add("FMA3");
    }

    if (sdk.IsInstructionSupported(processorIndex, 23))
    {
      list.Add("FMA4");
    }

    return list.ToArray();
  }

  /// <summary>
  /// Gathers mainboard, chipset, southbridge and BIOS strings, then the graphics slot interface.
  /// </summary>
  private MainboardInfo GetMainboards()
  {
    MainboardInfo mainboard = new MainboardInfo();
    mainboard.Manufacturer = sdk.GetMainboardManufacturer();
    mainboard.Model = sdk.GetMainboardModel();
    mainboard.ModelRev = sdk.GetMainboardModelRevision();
    mainboard.SerialNumber = sdk.GetMainboardSerialNumber();
    mainboard.ChipsetManufacturer = sdk.GetMainboardChipsetManufacturer();
    mainboard.Chipset = sdk.GetMainboardChipsetModel();
    mainboard.ChipsetRev = sdk.GetMainboardChipsetRevision();
    mainboard.SouthbridgeManufacturer = sdk.GetMainboardSouthbridgeManufacturer();
    mainboard.Southbridge = sdk.GetMainboardSouthbridgeModel();
    string rev = sdk.GetMainboardSouthbridgeRevision();
    // The revision is appended only when it is non-empty; for example, model X with revision A2
    // becomes "X Rev. A2".
    if (!string.IsNullOrEmpty(rev))
    {
      mainboard.Southbridge += " Rev. " + rev;
    }

    mainboard.Bios = sdk.GetMainboardBiosBrandString();
    mainboard.BiosVersion = sdk.GetMainboardBiosVersion();
    mainboard.BiosDate = sdk.GetMainboardBiosDate();
    // Any exception from the interface query is caught and recorded as "Undetected", which leaves
    // GraphicLinkWidth unset, so the rest of the mainboard data is still returned.
    try
    {
      // type starts at 4 and is passed by ref; codes 3 and 4 map to AGP and PCI-Express, and any
      // other code becomes "Unknown " plus the code, such as "Unknown 2".
      int type = 4;
      int linkWidth = 0;
      sdk.GetGraphicsInterface(ref type, ref linkWidth);
      switch (type)
      {
        case 3:
          mainboard.GraphicVersion = "AGP";
          break;
        case 4:
          mainboard.GraphicVersion = "PCI-Express";
          break;
        default:
          mainboard.GraphicVersion = "Unknown " + type;
          break;
      }

      mainboard.GraphicLinkWidth = linkWidth;
    }
    catch
    {
      mainboard.GraphicVersion = "Undetected";
    }

    return mainboard;
  }

  /// <summary>
  /// DramFrequency and CasLatency are rounded to one decimal (799.96 becomes 8000.1, which
  /// truncates to 8000 and divides to 800.0); the other timings are stored as the SDK returns them.
  /// </summary>
  private MemoryInfo GetMemory()
    { return new MemoryInfo
    {
      Type = ConvertDdrToString(sdk.GetMemoryType()),
      Channels = sdk.GetMemoryChannels(),
      Size = sdk.GetMemorySize(),
      DramFrequency = (int)((sdk.GetMemoryDramFrequency() * 10) + 0.5) / 10f,
      CasLatency = (int)((sdk.GetMemoryCASLatency() * 10) + 0.5) / 10f,
      RasToCasDelay = sdk.GetMemoryRASToCASDelay(),
      RasPrecharge = sdk.GetMemoryRASPrecharge(),
      CycleTime = sdk.GetMemoryCycleTime(),
      CommandRate = sdk.GetMemoryCommandRate(),
      RowToColumn = sdk.GetMemoryRowToColumn()
    };
  }

  /// <summary>
  /// Maps SDK memory type codes to names for both system memory and SPD modules; any code outside 1
  /// to 9 returns an empty string.
  /// </summary>
  private static string ConvertDdrToString(int type)
  {
    switch (type)
    {
      case 1:
        return "SPM";
      case 2:
        return "RDRAM";
      case 3:
        return "EDO";
      case 4:
        return "FPM";
      case 5:
        return "SDRAM";
      case 6:
        return "DDR";
      case 7:
        return "DDR2";
      case 8:
        return "FB-DDR2";
      case 9:
        return "DDR3";
      default:
        return string.Empty;
    }
  }

  /// <summary>
  /// Builds one SpdInfo per SDK module index; a count of zero gives an empty array.
  /// </summary>
  private SpdInfo[] GetSPD()
  {
    SpdInfo[] spds = new SpdInfo[sdk.GetNumberOfSpd()];
    for (int i = 0; i < spds.Length; ++i)
    {
      // MaxBandwidth joins bandwidth and frequency, so 6400 and 400 give "6400(400 MHz)".
      SpdInfo nullinfo = new SpdInfo
      {
        MemoryType = ConvertDdrToString(sdk.GetSpdMemoryType(i)),
        ModuleSize = sdk.GetSpdModuleSize(i),
        MaxBandwidth = string.Format("{0}({1} MHz)", sdk.GetSpdMaxBandwidth(i), sdk.GetSpdFrequency(i)),
        Manufaturer = sdk.GetSpdManufacturer(i),
        PartNumber = sdk.GetSpdPartNumber(i),
        SerialNumber = sdk.GetSpdSerialNumber(i),
      };

      int year = 0;
      int week = 0;
      // Year and week start at 0 and keep that value unless the SDK writes them.
      sdk.GetSpdDateOfManufacture(i, ref year, ref week);
      nullinfo.Week = week;
      nullinfo.Year = year;
      // Timing tables follow a precedence: DDR2 is stored first, replaced by DDR3 when that has
      // any rows, then by EPP when that has any. If all three are empty, the empty DDR2 array
      // remains.
      nullinfo.TimingTables = GetDDR2TimingTable(i);
      var timing = GetDDR3TimingsTable(i);
      if (timing.Length > 0)
      {
        nullinfo.TimingTables = timing;
      }

      timing = GetEpp3TimingTable(i);
      if (timing.Length > 0)
      {
        nullinfo.TimingTables = timing;
      }

      spds[i] = nullinfo;
    }

    return spds;
  }

  /// <summary>
  /// Reads the module's four base delays once, then converts them with each DDR2 table's frequency;
  /// rows whose frequency fails floatValid are skipped.
  /// </summary>
  private SpdInfo.TimingTable[] GetDDR2TimingTable(int index)
  {
    float trcd = sdk.GetSpdDDR2trcd(index);
    float trp = sdk.GetSpdDDR2trp(index);
    float tras = sdk.GetSpdDDR2tras(index);
    float trc = sdk.GetSpdDDR2trc(index);

    int count = sdk.GetSpdDDR2NumberOfTables(index);
    List<SpdInfo.TimingTable> list = new List<SpdInfo.TimingTable>();
    for (int i = 0; i < count; ++i)
    {
      float speed = CpuIdSdk.InvalidFloat;
      float cas = CpuIdSdk.InvalidFloat;
      float voltage = CpuIdSdk.InvalidFloat;
      sdk.GetSpdDDR2Frequency(index, i, ref speed, ref cas, ref voltage);
      if (sdk.floatValid(speed))
      {
        // Each delay is multiplied by the frequency, divided by 1000 and rounded up: 15 at 400
        // gives 6, and 13.125 at 533 gives 6.996, which becomes 7. Frequency and CAS are truncated
        // to ints.
        SpdInfo.TimingTable new_var = new SpdInfo.TimingTable
        {
          Frequency = (int)speed,
          CasLatency = (int)cas,
          RasToCas = (int)Math.Ceiling(trcd * speed / 1000),
          RasPrecharge = (int)Math.Ceiling(trp * speed / 1000),
          TRas = (int)Math.Ceiling(tras * speed / 1000),
          TRC = (int)Math.Ceiling(trc * speed / 1000),
          Voltage = voltage,
        };

        list.Add(new_var);
      }
    }

    return list.ToArray();
  }

  /// <summary>
  /// Uses the same rounding-up conversion as the DDR2 table, except that each DDR3 row supplies its
  /// own delays and Voltage is not copied into the row.
  /// </summary>
  private SpdInfo.TimingTable[] GetDDR3TimingsTable(int index)
  {
    int bytesCount = 0;
    int count = sdk.GetSpdDDR3NumberOfTables(index, ref bytesCount);
    List<SpdInfo.TimingTable> list = new List<SpdInfo.TimingTable>();
    for (int i = 0; i < count; ++i)
    {
      float frequency = CpuIdSdk.InvalidFloat;
      float cas = CpuIdSdk.InvalidFloat;
      float trp = CpuIdSdk.InvalidFloat;
      float trcd = CpuIdSdk.InvalidFloat;
      float tras = CpuIdSdk.InvalidFloat;
      float trc = CpuIdSdk.InvalidFloat;
      float voltage = CpuIdSdk.InvalidFloat;
      sdk.GetSpdDDR3Timings(index, i, ref frequency, ref cas, ref trcd, ref tras, ref trp, ref trc, ref voltage);
      if (sdk.floatValid(frequency))
      {
        SpdInfo.TimingTable timing = new SpdInfo.TimingTable
        {
          Frequency = (int)frequency,
          CasLatency = (int)cas,
          RasToCas = (int)Math.Ceiling(trcd * frequency / 1000),
          RasPrecharge = (int)Math.Ceiling(trp * frequency / 1000),
          TRas = (int)Math.Ceiling(tras * frequency / 1000),
          TRC = (int)Math.Ceiling(trc * frequency / 1000),
        };

        list.Add(timing);
      }
    }

    return list.ToArray();
  }

  /// <summary>
  /// For each EPP profile, reads the base delays, voltage and divider data, then walks the
  /// profile's dividers and builds one row per valid frequency from that profile's delays.
  /// CasLatency holds the divider index j, and the divider count is re-queried on every loop test.
  /// </summary>
  private SpdInfo.TimingTable[] GetEpp3TimingTable(int index)
  {
    int bytesCount = 0;
    int count = sdk.GetSpdEPPNumberOfTables(index, ref bytesCount);
    List<SpdInfo.TimingTable> timings = new List<SpdInfo.TimingTable>();
    // Declared outside the loop, so if the SDK writes nothing for a profile, the previous
    // profile's values remain in use.
    int divider = CpuIdSdk.InvalidInt;
    int maxdivider = CpuIdSdk.InvalidInt;
    float tckmin = CpuIdSdk.InvalidFloat;
    float trcd = CpuIdSdk.InvalidFloat;
    float trp = CpuIdSdk.InvalidFloat;
    float tras = CpuIdSdk.InvalidFloat;
    float volts = CpuIdSdk.InvalidFloat;
    for (int i = 0; i < count; ++i)
    {
      sdk.GetSpdEPPBaseTable(index, i, ref trcd, ref trp, ref tras, ref volts, ref maxdivider, ref tckmin);
      for (int j = 0; j < sdk.GetSpdEPPDividersNumber(index, i); ++j)
      {
        // frequency starts at 0, and a row is added only if what the call leaves in it passes
        // floatValid.
        float frequency = 0;
        float cas = CpuIdSdk.InvalidFloat;
        sdk.GetSpdEPPTimingTable(index, i, j, ref frequency, ref cas);
        if (sdk.floatValid(frequency))
        {
          SpdInfo.TimingTable timing = new SpdInfo.TimingTable
          {
            Frequency = (int)frequency,
            CasLatency = j,
            RasToCas = (int)Math.Ceiling((trcd * frequency) / 1000),
            RasPrecharge = (int)Math.Ceiling((trp * frequency) / 1000),
            TRas = (int)Math.Ceiling((tras * frequency) / 1000),
            Voltage = volts,
          };

          timings.Add(timing);
        }
      }
    }

    return timings.ToArray();
  }

  /// <summary>
  /// Builds one GraphicInfo per graphics processor index; optional values are set only when their
  /// SDK call returns true, otherwise they keep their defaults.
  /// </summary>
  private GraphicInfo[] GetGraphics()
  {
    int graphicsNum = sdk.GetGraphicsProcessorCount();
    GraphicInfo[] gpus = new GraphicInfo[graphicsNum];
    for (int i = 0; i < graphicsNum; ++i)
    {
      GraphicInfo gpu = new GraphicInfo();
      gpu.Name = sdk.GetGraphicsProcessorName(i);
      gpu.CodeName = sdk.GetGraphicsProcessorCodeName(i);
      float t = sdk.GetGraphicsProcessorTechnology(i);
      // A process size of zero or less leaves Technology null. Under 0.100 it is scaled to whole
      // nanometres with rounding (0.040 gives 40 + 0.5, which truncates to "40 nm"); otherwise the
      // raw value is labelled um.
      if (t <= 0)
      {
        gpu.Technology = null;
      }
      else if (t < 0.100f)
      {
        float n = t * 1000;
        gpu.Technology = Convert.ToString((int)(n + 0.5f)) + " nm";
      }
      else
      {
        gpu.Technology = Convert.ToString(t) + " um";
      }

      int memorySize = 0;
      if (sdk.GetGraphicsProcessorMemorySize(i, ref memorySize))
      {
        gpu.MemorySize = memorySize;
      }

      gpu.MemoryType = GetMemoryType(i);
      int busWidth = CpuIdSdk.InvalidInt;
      // BusWidth is set only when the call returns true and the returned value also passes
      // intValid.
      if (sdk.GetGraphicsProcessorMemoryBusWidth(i, ref busWidth) && sdk.intValid(busWidth))
      {
        gpu.BusWidth = busWidth;
      }

      gpu.PerformanceLevels = GetPerformanceLevels(i);
      gpu.CurrentPerformanceLevel = sdk.GetGraphicsProcessorCurrentPerformanceLevel(i);

      gpu.CoreTemp = sdk.GetGraphicsProcessorTemperature(i, GpuCore);
      gpu.ShadersTemp = sdk.GetGraphicsProcessorTemperature(i, GpuShaders);
      gpu.MemoryTemp = sdk.GetGraphicsProcessorTemperature(i, GpuMemory);
      gpu.FanSpeed = sdk.GetGraphicsProcessorFanSpeed(i);
      gpu.FanPwm = sdk.GetGraphicsProcessorFanPwm(i);

      // These two calls take no GPU index, so every card gets the same driver and DirectX values.
      gpu.DriverVersion = sdk.GetGraphicsProcessorDriverVersion();
      gpu.DirectXVersion = sdk.GetGraphicsProcessorDirectXVersion();

      // bus and multi start at -1 and are copied only when the call returns true.
      int bus = -1;
      int multi = -1;
      if (sdk.GetGraphicsProcessorBusInfo(i, ref bus, ref multi))
      {
        gpu.BusType = bus;
        gpu.MultiVpu = multi;
      }

      gpus[i] = gpu;
    }

    return gpus;
  }

  /// <summary>
  /// Returns one entry per performance level, each holding the current and stock clocks for core,
  /// shaders and memory; a count of zero gives an empty array.
  /// </summary>
  private GraphicInfo.PerformanceLevel[] GetPerformanceLevels(int i)
  {
    int c = sdk.GetGraphicsProcessorNumberOfPerformanceLevels(i);
    GraphicInfo.PerformanceLevel[] levels = new GraphicInfo.PerformanceLevel[c];
    for (int j = 0; j < c; ++j)
    {
      GraphicInfo.PerformanceLevel level = new GraphicInfo.PerformanceLevel();
      level.Name = sdk.GetGraphicsProcessorPerformanceLevelName(i, j);
      level.Core = sdk.GetGraphicsProcessorPerformanceLevel(i, j, GpuCore);
      level.Shaders = sdk.GetGraphicsProcessorPerformanceLevel(i, j, GpuShaders);
      level.Memory = sdk.GetGraphicsProcessorPerformanceLevel(i, j, GpuMemory);

      level.StockCore = sdk.GetGraphicsProcessorPerformanceLevelStock(i, j, GpuCore);
      level.StockShaders = sdk.GetGraphicsProcessorPerformanceLevelStock(i, j, GpuShaders);
      level.StockMemory = sdk.GetGraphicsProcessorPerformanceLevelStock(i, j, GpuMemory);
      levels[j] = level;
    }

    return levels;
  }

  /// <summary>
  /// Maps the card's memory type code to a name; unmapped codes give "Unknown (n)", and a call that
  /// returns false gives an empty string.
  /// </summary>
  private string GetMemoryType(int i)
  {
    int mem_type = CpuIdSdk.InvalidInt;
    if (sdk.GetGraphicsProcessorMemoryType(i, ref mem_type))
    {
      switch (mem_type)
      {
        case 1:
          return "DDR";
        case 2:
          return "DDR2";
        case 3:
          return "DDR3";
        case 48:
          return "GDDR3";
        case 64:
          return "GDDR4";
        case 80:
          return "GDDR5";
        default:
          return string.Format("Unknown ({0})", mem_type);
      }
    }
    return string.Empty;
  }

  /// <summary>
  /// Re-reads each sensor by monitor ID, its SDK index within its type, and its type. Raw, current,
  /// min and max are overwritten only when the read succeeds, and names are never refreshed here.
  /// </summary>
  private void UpdateSensors(HardwareMonitor[] monitors)
  {
    foreach (HardwareMonitor monitor in monitors)
    {
      foreach (HardwareSensor sensor in monitor.Sensors)
      {
        string name = string.Empty;
        int raw = 0;
        float val = 0;
        float min = 0;
        float max = 0;
        if (sdk.GetMonitorSensor(monitor.ID, sensor.SensorIndex, (int)sensor.Type, ref name, ref raw, ref val, ref min, ref max))
        {
          sensor.RawValue = raw;
          sensor.FloatValue = val;
          sensor.MinValue = min;
          sensor.MaxValue = max;
        }
      }
    }
  }

  /// <summary>
  /// Goes through every SensorType value and asks how many sensors of that type the monitor has, so
  /// the result is grouped by type in enum order. SensorIndex is the SDK index within the type,
  /// which UpdateSensors passes back.
  /// </summary>
  private HardwareSensor[] FillSensors(int parentId)
  {
    List<HardwareSensor> sensors = new List<HardwareSensor>();
    foreach (SensorType type in Enum.GetValues(typeof(SensorType)))
    {
      int count = sdk.GetMonitorNumberOfSensors(parentId, (int)type);
      for (int i = 0; i < count; ++i)
      {
        string name = string.Empty;
        int raw = 0;
        float val = 0;
        float min = 0;
        float max = 0;
        // Sensors whose read fails are left out, so positions within a type can skip SDK indices
        // while SensorIndex keeps the SDK index.
        if (sdk.GetMonitorSensor(parentId, i, (int)type, ref name, ref raw, ref val, ref min, ref max))
        {
          HardwareSensor sensor = new HardwareSensor
          {
            Name = name,
            SensorIndex = i,
            MonitorID = parentId,
            RawValue = raw,
            FloatValue = val,
            MinValue = min,
            MaxValue = max,
            Type = type,
          };

          sensors.Add(sensor);
        }
      }
    }

    return sensors.ToArray();
  }

  /// <summary>
  /// Keeps only monitors that report at least one sensor and stores the SDK index as ID, so ID can
  /// differ from the array position once a monitor has been dropped.
  /// </summary>
  private HardwareMonitor[] GetMonitors()
  {
    List<HardwareMonitor> monitors = new List<HardwareMonitor>();
    int monitorsNum = sdk.GetMonitorCount();
    for (int i = 0; i < monitorsNum; ++i)
    {
      string name = sdk.GetMonitorName(i);
      int type = sdk.GetMonitorType(i);
      int intinternalid = sdk.GetMonitorInternalID(i);
      HardwareSensor[] sensors = FillSensors(i);
      if (sensors.Length > 0)
      {
        monitors.Add(new HardwareMonitor
        {
          Name = name,
          Type = (MonitorType)type,
          ID = i,
          InternalID = intinternalid,
          Sensors = sensors
        });
      }
    }

    HardwareMonitor[] monitorsArray = monitors.ToArray();
    // Each sensor is read a second time right after creation, so the returned values come from
    // this later pass.
    UpdateSensors(monitorsArray);
    return monitorsArray;
  }

  /// <summary>
  /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
  /// </summary>
  public void Dispose()
  {
    // RegistryWrite runs before Close while the handle is still open. Any exception is reported
    // instead of thrown, and because disposed is set only at the end, a failed call leaves it
    // false so that a later Dispose tries again.
    try
    {
      if (disposed)
      {
        return;
      }

      if (sdk != null)
      {
        sdk.RegistryWrite();
        sdk.Close();
        sdk = null;
      }

      disposed = true;
    }
    catch (Exception ex)
    {
      ErrorReporter2.Report(ex);
    }
  }
}
