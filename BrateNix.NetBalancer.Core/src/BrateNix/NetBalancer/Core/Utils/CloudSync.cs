/*
 * Holds cloud synchronization settings: which kinds of data to report, the reporting interval, the
 * event limit, account credentials and a machine identifier. The constructor switches every report
 * flag on. The password is kept only as a salted SHA-512 hash plus its length, both produced
 * through GenerateSaltedSha2. SetPassword and GeneratePasswordHash share that hash, so a stored
 * hash and a freshly computed one match. IsSyncTimedOut is a static check that callers run
 * repeatedly. They pass their online flag by reference, so it can flip between online and offline
 * across calls.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
namespace BrateNix.NetBalancer.Core.Utils
{
  [Serializable]
  [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
  public class CloudSync
  {
    /// <summary>
    /// Upper bound on events, one million until set otherwise.
    /// </summary>
    private int maxEvents = 1000000;
    public int MaxEvents
    {
      get
      {
        return maxEvents;
      }
      set
      {
        maxEvents = value;
      }
    }    
    public bool AcceptCommands { get; set; }    
    public bool ReportIcons { get; set; }    
    public bool ReportUrls { get; set; }    
    public bool ReportFilters { get; set; }    
    public bool ReportFiltersTraf { get; set; }    
    public bool ReportRules { get; set; }    
    public bool ReportRulesTraf { get; set; }    
    public bool ReportPriorities { get; set; }    
    public bool ReportCpuLoads { get; set; }    
    public bool ReportProcesses { get; set; }    
    public bool ReportProcessTrafByPid { get; set; }    
    public bool ReportConnections { get; set; }    
    public bool ReportConnectionsTraffic { get; set; }    
    public bool ReportLoopbackConnections { get; set; }
    public bool ReportProtocolsTraf { get; set; }
    public bool ReportSystemInfo { get; set; }
    public bool ReportInternalIp { get; set; }
    public bool ReportExternalIp { get; set; }

    /// <summary>
    /// Backing field for EventsReportingFrequency; it defaults to 900 and stores any assigned value
    /// as given, with no range check.
    /// </summary>
    private int eventsReportingInterval = 900;
    public int EventsReportingFrequency
    {
      get
      {
        return eventsReportingInterval;
      }
      set
      {
        eventsReportingInterval = value;
      }
    }    
    public bool Enabled { get; set; }
    public string Username { get; set; }    
    public string PasswordHash { get; set; }   
    public int PasswordLength { get; set; }    
    public bool AlertWhenSyncIsOffline { get; set; }
    public DateTime? PausedUntil { get; set; }
    public string Reason { get; set; }
    /// <summary>
    /// Stays Guid.Empty until MachineId is first read.
    /// </summary>
    private Guid machineId;
    public Guid MachineId
    {
      // On the first read while the field is empty, a new GUID is generated and kept, so later
      // reads return the same identifier. Assigning Guid.Empty makes the next read create a
      // different one.
      get
      {
        if (machineId == Guid.Empty)
        {
          machineId = Guid.NewGuid();
        }
        return machineId;
      }
      set
      {
        machineId = value;
      }
    }
    /// <summary>
    /// Starts with commands accepted and every Report flag on. Enabled, AlertWhenSyncIsOffline and
    /// the credentials keep their defaults of false or null.
    /// </summary>
    public CloudSync()
    {
      AcceptCommands = true;
      machineId = Guid.Empty;
      ReportIcons = true;
      ReportUrls = true;
      ReportFilters = true;
      ReportFiltersTraf = true;
      ReportRules = true;
      ReportRulesTraf = true;
      ReportPriorities = true;
      ReportCpuLoads = true;
      ReportProcesses = true;
      ReportProcessTrafByPid = true;
      ReportConnections = true;
      ReportConnectionsTraffic = true;
      ReportLoopbackConnections = true;
      ReportProtocolsTraf = true;
      ReportSystemInfo = true;
      ReportInternalIp = true;
      ReportExternalIp = true;
    }    
    /// <summary>
    /// Hashing runs before the length is recorded, so a null password throws inside hashing and
    /// neither property changes.
    /// </summary>
    public void SetPassword(string password)
    {
      PasswordHash = GenerateSaltedSha2(password);
      PasswordLength = password.Length;
    }    
    /// <summary>
    /// Uses a doubled interval with hysteresis. With 900 passed in, going offline needs at least
    /// 1800 seconds since countingFrom, and coming back needs under 900, so an age between the two
    /// keeps the current status. The returned SyncState carries the doubled value as
    /// ReportingInterval.
    /// </summary>
    public static SyncState IsSyncTimedOut(DateTime? countingFrom, ref bool isServiceOnline, DateTime startedAt, double eventsReportingInterval)
    {
      eventsReportingInterval = 2 * eventsReportingInterval;
      SyncState state = new SyncState() { MachineState = SyncStates.Ok, CountingFrom = countingFrom, ReportingInterval = eventsReportingInterval };
      // With no last-sync time, age is measured from startedAt and the only possible change is to
      // Timeout; this branch never brings the service back online.
      if (!countingFrom.HasValue)
      {
        if ((DateTime.UtcNow - startedAt).TotalSeconds >= eventsReportingInterval)
        {
          if (isServiceOnline)
          {
            isServiceOnline = false;
            state.MachineState = SyncStates.Timeout;
          }
        }
        return state;
      }
      double timedOutBy = (DateTime.UtcNow - countingFrom.Value).TotalSeconds;
      // Timeout is reported only on the transition from online. Later calls return Ok while still
      // offline, until the age drops below half the doubled interval.
      if (isServiceOnline && timedOutBy >= eventsReportingInterval)
      {
        isServiceOnline = false;
        state.MachineState = SyncStates.Timeout;
      }
      else if (!isServiceOnline && timedOutBy < (eventsReportingInterval / 2))
      {
        isServiceOnline = true;
        state.MachineState = SyncStates.OkAfterTimeout;
      }
      return state;
    }
    /// <summary>
    /// Encodes both strings as UTF-16 (Encoding.Unicode) and appends the salt bytes after the text
    /// bytes. It then hashes them with SHA-512 and returns the 64-byte digest as an 88-character
    /// Base64 string. A null salt selects the built-in default.
    /// </summary>
    public static string GenerateSaltedSha2(string plainTextString, string salt = null)
    {
      if (salt == null)
      { //default salt
        salt = "��w�s�q��܄�|�`�";
      }
      HashAlgorithm algorithm = new SHA512Managed();
      byte[] saltBytes = Encoding.Unicode.GetBytes(salt);
      byte[] plainTextBytes = Encoding.Unicode.GetBytes(plainTextString);
      byte[] plainTextWithSaltBytes = AppendByteArray(plainTextBytes, saltBytes);
      byte[] saltedSHA512 = algorithm.ComputeHash(plainTextWithSaltBytes);
      return Convert.ToBase64String(saltedSHA512);
    }    
    /// <summary>
    /// Concatenates into a new array: inputs of lengths 4 and 2 give 6 bytes, with the second array
    /// copied starting at index 4.
    /// </summary>
    private static byte[] AppendByteArray(byte[] byteArray1, byte[] byteArray2)
    {
      byte[] byteArrayReturned = new byte[byteArray1.Length + byteArray2.Length];
      Array.Copy(byteArray1, byteArrayReturned, byteArray1.Length);
      Array.Copy(byteArray2, 0, byteArrayReturned, byteArray1.Length, byteArray2.Length);
      return byteArrayReturned;
    }
    /// <summary>
    /// Produces the same hash SetPassword stores, so the result can be compared with PasswordHash.
    /// </summary>
    public static string GeneratePasswordHash(string passwordText)
    {
      return GenerateSaltedSha2(passwordText);
    }
  }
}
