/*
 * Reads and writes settings values in the registry, turning types the registry cannot hold into
 * ones it can and caching each value read or written in RegValues. Every registry access goes
 * through Use, which lets one thread and one process in at a time and closes the key after each
 * call. Values live under the current user's key, the .DEFAULT user's key, or a classes-root key
 * where names are replaced by their hash code. Reads use the cache by default, so a change made by
 * another process is seen only after ClearCache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;

public static class RegistrySettings
{
    /// <summary>
    /// Keyed by value name alone, whatever key the value came from, so a name under both the home
    /// and .DEFAULT keys shares one entry; guarded by OpLock.
    /// </summary>
    private static readonly Dictionary<string, object> RegValues = new Dictionary<string, object>();
    private static readonly object OpLock = new object();
    /// <summary>
    /// Lets one thread of this process at a time into Use; other processes are held off by the lock
    /// file.
    /// </summary>
    private static readonly object KeyUse = new object();

    /// <summary>
    /// Value under LastDxDiagSyncReport in the home key, read through the cache, and
    /// DateTime.MinValue when absent.
    /// </summary>
    public static readonly RegistryValue<DateTime> LastDxDiagSyncReport = new RegistryValue<DateTime>("LastDxDiagSyncReport", DateTime.MinValue);

    /// <summary>
    /// Opened for each use and closed after it, which writes a change at once: Mono's registry keeps a
    /// process's own copy of an open key and writes all of it back, over what other processes wrote.
    /// </summary>
    private static RegistryKey HomeKey
    {
        get
        {
            try
            {
                return Registry.CurrentUser.CreateSubKey("Software\\BrateNix\\NetBalancer");
            }
            catch (Exception ex)
            {
                ErrorReporter2.Report(ex);
                // A null key makes the caller's first call on it throw; GetValue and SetValue each
                // catch that, report it, and return the default or write nothing.
                return null;
            }
        }
    }

    /// <summary>The machine's key, opened for each use as HomeKey is</summary>
    private static RegistryKey GlobalRegKey => Registry.ClassesRoot.CreateSubKey("CLSID\\{12275AF4-E724-470c-8B28-9121FBD34B89}\\InprocServer32");

    /// <summary>
    /// A key's use while no other process uses one: Mono's registry loads a key's whole file when the key is opened
    /// and writes all of it in place when it is closed, so another process would read it half-written, or write back
    /// over it what it had loaded before.
    /// </summary>
    public static object Use(Func<RegistryKey> openKey, Func<RegistryKey, object> use)
    {
        // The lock file sits in the temp directory and FileShare.ReadWrite lets every process open
        // it at once; only the byte lock below keeps them apart.
        lock (KeyUse)
        using (var others = new FileStream(Path.Combine(Path.GetTempPath(), "BrateNix.NetBalancer.registry.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
        {
            while (true)
            {
                try
                {
                    // Locks the file's first byte; while another process holds it, Lock throws
                    // IOException and the loop retries every 10 ms with no time limit.
                    others.Lock(0, 1);
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }

            // The key is closed before the lock file, so the byte lock is still held while the key
            // is being closed.
            using (var key = openKey())
                return use(key);
        }
    }

    /// <summary>
    /// Reads from the current user's key, through the cache unless cached is false.
    /// </summary>
    public static T GetValue<T>(string name, T defaultVal, bool cached = true)
    {
        return GetValue(() => HomeKey, name, defaultVal, cached);
    }

    public static void SetValue<T>(string name, T val)
    {
        Use(() => HomeKey, key => SetValue(key, name, val));
    }

    public static void SetDefaultUserValue<T>(string name, T val)
    {
        Use(() => Registry.Users.CreateSubKey(".DEFAULT").CreateSubKey("Software\\BrateNix\\NetBalancer"), key => SetValue(key, name, val));
    }

    public static T GetDefaultUserValue<T>(string name, T defaultVal, bool cached = true)
    {
        return GetValue(() => Registry.Users.CreateSubKey(".DEFAULT").CreateSubKey("Software\\BrateNix\\NetBalancer"), name, defaultVal, cached);
    }

    /// <summary>
    /// The value name is the name's hash code in invariant digits, so a hash of -123 gives the
    /// value name "-123".
    /// </summary>
    public static void SetClassesValue<T>(string name, T val)
    {
        try
        {
            Use(() => GlobalRegKey, globalRegKey => SetValue(globalRegKey, name.GetHashCode().ToString(CultureInfo.InvariantCulture), val));
        }
        catch
        {
            // Reached only when opening the key or taking the lock throws, since SetValue catches
            // its own write errors; the value then goes to the home key under its plain name.
            SetValue(name, val);
        }
    }

    public static T GetClassesValue<T>(string name, T defaultVal, bool cached = true)
    {
        try
        {
            return GetValue(() => GlobalRegKey, name.GetHashCode().ToString(CultureInfo.InvariantCulture), defaultVal, cached);
        }
        catch
        {
            GetValue(name, defaultVal);
            return defaultVal;
        }
    }

    /// <summary>
    /// DeleteValue throws when the value is absent, and the empty catch turns that, like a failure
    /// to open the key, into nothing. Any cache entry for the hashed name is left as it was.
    /// </summary>
    public static void DeleteClassesValue(string name)
    {
        try
        {
            Use(() => GlobalRegKey, globalRegKey =>
            {
                globalRegKey.DeleteValue(name.GetHashCode().ToString(CultureInfo.InvariantCulture));
                return null;
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// The next cached read of each name goes to the registry again.
    /// </summary>
    public static void ClearCache()
    {
        lock (OpLock)
        {
            RegValues.Clear();
        }
    }

    /// <summary>
    /// Returns null only to fit Use's callback type.
    /// </summary>
    private static object SetValue<T>(RegistryKey regKey, string name, T val)
    {
        try
        {
            // The cache takes the new value before the write, and keeps it even when the write
            // below fails.
            lock (OpLock)
            {
                RegValues[name] = val;
            }

            if (val is Enum)
            {
                // Enums are stored as their Int32 value.
                regKey.SetValue(name, Convert.ToInt32(val));
            } else if (val is Color)
            {
                // Stored as an ARGB integer, which GetValue turns back with Color.FromArgb when
                // its default is a Color.
                regKey.SetValue(name, ((Color)Convert.ChangeType(val, typeof(Color))).ToArgb());
            }
            else if (val is int[])
            {
                // For example, [1, 2, 3] is stored as "int[]1|2|3" and an empty array as "int[]";
                // GetValue strips the five-character prefix.
                var arr = val as int[];
                var list = new string[arr.Length];
                for (var i = 0; i < arr.Length; i++)
                {
                    list[i] = arr[i].ToString(CultureInfo.InvariantCulture);
                }

                var str = string.Join("|", list);
                regKey.SetValue(name, "int[]" + str);
            }
            else if (val is SyncSettings)
            {
                // JSON with $type entries, read back by FromJson<SyncSettings>.
                regKey.SetValue(name, JsonExtensions.ToJson(val));
            }
            else
            {
                // RegistryKey.SetValue stores an Int32 as a DWORD, and a type the registry has no
                // kind for as its text.
                regKey.SetValue(name, val);
            }
        }
        catch(Exception ex)
        {
            ErrorReporter2.Report(ex);
        }

        return null;
    }
    
    /// <summary>The key is opened only when the cache doesn't answer</summary>
    private static T GetValue<T>(Func<RegistryKey> openKey, string name, T defaultVal, bool cached)
    {
        try
        {
            object value = null;

            if (cached)
            {
                lock (OpLock)
                {
                    // a value stored in another form (nbcmd stores text) is read again from the registry
                    if (RegValues.TryGetValue(name, out value) && value is T)
                    return (T)value;
                }
            }

            // Only the registry read runs under Use; the conversion below runs after the lock is
            // released.
            var regVal = Use(openKey, regKey => regKey.GetValue(name, null));

            // A missing value caches the default, so later cached reads return it without opening
            // the key.
            if (regVal == null)
            {
                if (cached)
                {
                    lock (OpLock)
                    {
                        RegValues[name] = defaultVal;
                    }
                }

                return defaultVal;
            }

            // The branch is chosen by the default's type for SyncSettings, int[] and Color, but by
            // the stored string's prefix for Size and Point.
            if (defaultVal is SyncSettings)
            {
                value = JsonExtensions.FromJson<SyncSettings>(regVal as string);
            }
            else if (defaultVal is int[])
            {
                // A stored value that is not a string, such as a DWORD, gives the default.
                var asStr = regVal as string;

                if (asStr == null)
                {
                    value = defaultVal;
                }
                else
                {
                    // Drops the "int[]" prefix; "int[]4|8" gives [4, 8], and "int[]" gives an
                    // empty array because empty entries are removed.
                    var list = asStr.Substring(5).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    var int32s = new int[list.Length];
                    for (var i = 0; i < list.Length; i++)
                    {
                        int32s[i] = Convert.ToInt32(list[i]);
                    }

                    value = int32s;
                }

            } else if ((regVal is string) && ((string)regVal).StartsWith("{Width="))
            {
                // Matches the text Size.ToString and Point.ToString write, such as "{Width=640,
                // Height=480}" and "{X=12,Y=-5}". T must then be that type, because
                // Convert.ChangeType passes a value that is not IConvertible through only when its
                // type already matches.
                value = ToSize((string)regVal);
            }
            else if ((regVal is string) && ((string)regVal).StartsWith("{X="))
            {
                value = ToPoint((string)regVal);
            }
            else if (defaultVal is Color)
            {
                value = Color.FromArgb(Convert.ToInt32(regVal));
            }
            else if (regVal is Int32)
            {
                // A DWORD is cached as the raw Int32; a uint is converted from it, and any other T
                // is unboxed from it as it is.
                if (cached)
                {
                    lock (OpLock)
                    {
                        RegValues[name] = regVal;
                    }                    
                }

                if (typeof (T) == typeof (uint))
                    return (T) Convert.ChangeType(regVal, typeof (uint));

                return (T) regVal;
            }

            if (value != null)
            {
                if (cached)
                {
                    lock (OpLock)
                    {
                        RegValues[name] = value;
                    }
                }

                return (T)Convert.ChangeType(value, typeof(T));
            }
            
            // Otherwise the stored value is converted to T; for example, the text "True" written
            // for a bool gives true.
            if (cached)
            {
                lock (OpLock)
                {
                    RegValues[name] = Convert.ChangeType(regVal, typeof(T));
                }
            }

            return (T)Convert.ChangeType(regVal, typeof(T));
        }
        catch (Exception ex)
        {
            // Any failure, a throwing conversion included, caches the default, so cached reads
            // return the default instead of the stored value until ClearCache.
            ErrorReporter2.Report(ex);
            
            // A null name is not cached, because a Dictionary rejects null keys.
            if (name != null)
            {
                if (cached)
                {
                    lock (OpLock)
                    {
                        RegValues[name] = defaultVal;
                    }
                }
            }

            return defaultVal;
        }
    }

    /// <summary>
    /// X is the text between "{X=" and the first comma, and Y the text after the last '=' without
    /// the closing brace, so "{X=12,Y=-5}" gives (12, -5).
    /// </summary>
    private static Point ToPoint(string str)
    {
        var x = Convert.ToInt32(str.Substring(3, str.IndexOf(',') - 3));
        var y = Convert.ToInt32(str.Substring(str.LastIndexOf('=') + 1, str.Length - str.LastIndexOf('=') - 2));
        return new Point (x, y);
    }

    /// <summary>
    /// Width is the text between "{Width=" and the first comma, and Height the text after the last
    /// '=' without the brace, so "{Width=640, Height=480}" gives 640 by 480.
    /// </summary>
    private static Size ToSize(string str)
    {
        var x = Convert.ToInt32(str.Substring(7, str.IndexOf(',') - 7));
        var y = Convert.ToInt32(str.Substring(str.LastIndexOf('=') + 1, str.Length - str.LastIndexOf('=') - 2));
        return new Size(x, y);
    }

    /// <summary>
    /// Reads twelve values named by name plus a suffix, such as "DefaultPriorityDownloadLimit",
    /// each defaulting to the matching member of defaultVal; members not listed keep what a new
    /// Priority has.
    /// </summary>
    public static Priority GetPriority(string name, Priority defaultVal)
    {
        var pri = new Priority
        {
           DownloadPriority = GetValue(name + "Download", defaultVal.DownloadPriority),
           UploadPriority = GetValue(name + "Upload", defaultVal.UploadPriority),
           DownloadLimit = GetValue(name + "DownloadLimit",  defaultVal.DownloadLimit),
           DownloadPacketLimit = GetValue(name + "DownloadPacketLimit", defaultVal.DownloadPacketLimit),
           UploadLimit = GetValue(name + "UploadLimit", defaultVal.UploadLimit),
           UploadPacketLimit = GetValue(name + "UploadPacketLimit", defaultVal.UploadPacketLimit),
           DownloadDelay = GetValue(name + "DownloadDelay", defaultVal.DownloadDelay),
           UploadDelay = GetValue(name + "UploadDelay", defaultVal.UploadDelay),
           DownloadDropRate = GetValue(name + "DownloadDropRate", defaultVal.DownloadDropRate),
           UploadDropRate = GetValue(name + "UploadDropRate", defaultVal.UploadDropRate),
           DownloadDelayJitter = GetValue(name + "DownloadDelayJitter", defaultVal.DownloadDelayJitter),
           UploadDelayJitter = GetValue(name + "UploadDelayJitter", defaultVal.UploadDelayJitter)
        };

        return pri;
    }

    /// <summary>
    /// Writes the same twelve names GetPriority reads, each in its own Use call.
    /// </summary>
    public static void SetPriority(string name, Priority defaultVal)
    {
        SetValue(name + "Download", defaultVal.DownloadPriority);
        SetValue(name + "Upload", defaultVal.UploadPriority);
        SetValue(name + "DownloadLimit", defaultVal.DownloadLimit);
        SetValue(name + "DownloadPacketLimit", defaultVal.DownloadPacketLimit);
        SetValue(name + "UploadLimit", defaultVal.UploadLimit);
        SetValue(name + "UploadPacketLimit", defaultVal.UploadPacketLimit);

        SetValue(name + "DownloadDelay", defaultVal.DownloadDelay);
        SetValue(name + "UploadDelay", defaultVal.UploadDelay);
        SetValue(name + "DownloadDropRate", defaultVal.DownloadDropRate);
        SetValue(name + "UploadDropRate", defaultVal.UploadDropRate);
        SetValue(name + "DownloadDelayJitter", defaultVal.DownloadDelayJitter);
        SetValue(name + "UploadDelayJitter", defaultVal.UploadDelayJitter);
    }

    /// <summary>
    /// One home-key value with its default: each get of Value goes through the cached GetValue and
    /// each set through SetValue.
    /// </summary>
    public class RegistryValue<T>
    {
        private readonly string regName;
        private readonly T defaultValue;

        public RegistryValue(string regName, T defaultValue)
        {
            this.regName = regName;
            this.defaultValue = defaultValue;
        }

        public T Value
        {
            get
            {
                return GetValue(regName, defaultValue);
            }
            set
            {
                SetValue(regName, value);
            }
        }
    }
}
