/*
 * Provides a base for values kept under a registry key, preferring HKEY_CLASSES_ROOT and falling
 * back to HKEY_CURRENT_USER when the former cannot be written. OpenOrCreateKey picks the hive,
 * records the choice in UsesClassesRoot and returns the key that callers keep in RootKey. The read
 * helpers then decode byte-array values from RootKey, and ClearSubKeys relies on the recorded hive
 * to delete KeyPath again. KeyPath must be set before either key method runs.
 */
using System;
using System.Security;
using System.Runtime.Versioning;
using Microsoft.Win32;

internal class RegistryStorage
{
    public long LifetimeSeconds
    {
        get
        {
            return lifetimeSeconds;
        }
        set
        {
            lifetimeSeconds = value;
        }
    }

    public RegistryKey RootKey
    {
        get
        {
            return rootKey;
        }
        set
        {
            rootKey = value;
        }
    }

    public string KeyPath
    {
        get
        {
            return keyPath;
        }
        set
        {
            keyPath = value;
        }
    }

    /// <summary>
    /// Only subclasses can create instances. Construction fails with PlatformNotSupportedException
    /// unless ConfigFlags.bjl is true, and LifetimeSeconds starts at 3601.
    /// </summary>
    protected RegistryStorage()
    {
        LifetimeSeconds = 3601L;
        if (!ConfigFlags.bjl)
        {
            throw MakeNotSupported(Module.gp<string>(4178876977u));
        }
    }

    public void ClearSubKeys()
    {
        if (RootKey == null)
        {
            RootKey = OpenOrCreateKey();
        }
        // RegistryKey.DeleteSubKey(string) refuses to delete a key that still has subkeys, so
        // these children are removed before KeyPath is deleted below.
        if (GetSubKeyCount(RootKey) > 0)
        {
            DeleteSubKey(RootKey, Module.gl<string>(1444686809u));
        }
        if (GetSubKeyCount(RootKey) > 0)
        {
            DeleteSubKey(RootKey, Module.go<string>(1940757806u));
        }
        // UsesClassesRoot reflects an earlier OpenOrCreateKey call, made just above when RootKey
        // was null. If RootKey was assigned directly, the flag keeps its default of false and the
        // CurrentUser branch is taken.
        if (UsesClassesRoot)
        {
            DeleteSubKey(OpenSubKey(Registry.ClassesRoot, Module.go<string>(1477741087u), true), KeyPath);
        }
        else
        {
            RegistryKey registryKey = OpenSubKey(Registry.CurrentUser, Module.go<string>(2917917974u), true);
            if (registryKey == null)
            {
                registryKey = CreateSubKey(Registry.CurrentUser, Module.gp<string>(2139107965u));
            }
            DeleteSubKey(registryKey, KeyPath);
        }
    }

    public static DateTime CurrentTime()
    {
        return DateTime.Now;
    }

    protected RegistryKey OpenOrCreateKey()
    {
        RegistryKey registryKey = null;
        try
        {
            // Creating and then deleting KeyPath directly under ClassesRoot acts as a write probe:
            // if either step throws, the catch falls back to CurrentUser.
            CreateSubKey(Registry.ClassesRoot, KeyPath);
            DeleteSubKeyChecked(Registry.ClassesRoot, KeyPath, false);
            UsesClassesRoot = true;
            registryKey = CreateSubKey(OpenSubKey(Registry.ClassesRoot, Module.gp<string>(478008266u), true), KeyPath);
        }
        catch
        {
            try
            {
                // The flag is reset because the try block may have set it to true before its final
                // CreateSubKey failed.
                UsesClassesRoot = false;
                RegistryKey parentKey = OpenSubKey(Registry.CurrentUser, Module.go<string>(2917917974u), true);
                if (parentKey == null)
                {
                    parentKey = CreateSubKey(Registry.CurrentUser, Module.gn<string>(2253083462u));
                }
                registryKey = CreateSubKey(parentKey, KeyPath);
            }
            catch (Exception ex)
            {
                // A SecurityException is raised only when the CurrentUser path also fails. The
                // inner message is formatted into its text, but the original exception is not
                // attached.
                throw MakeSecurityException(FormatMessage(Module.gm<string>(2994040692u), Module.gn<string>(274467546u), GetMessage(ex)));
            }
        }
        return registryKey;
    }

    protected DateTime ReadTimestamp(string name, DateTime defaultValue)
    {
        DateTime result;
        try
        {
            // A missing value, a value that is not a byte array, a null RootKey or any decoding
            // error all yield defaultValue, because every exception is caught.
            object value = GetValue(RootKey, name);
            if (value != null)
            {
                result = BlobDecoder.acl((byte[])value);
            }
            else
            {
                result = defaultValue;
            }
        }
        catch
        {
            result = defaultValue;
        }
        return result;
    }

    protected string ReadString(string name, string defaultValue)
    {
        string result;
        try
        {
            // Follows the same fallback rules as ReadTimestamp, except that the bytes are decoded
            // to a string.
            object value = GetValue(RootKey, name);
            if (value != null)
            {
                result = BlobDecoder.ack((byte[])value);
            }
            else
            {
                result = defaultValue;
            }
        }
        catch
        {
            result = defaultValue;
        }
        return result;
    }

    internal static PlatformNotSupportedException MakeNotSupported(string message)
    {
        return new PlatformNotSupportedException(message);
    }

    internal static int GetSubKeyCount(RegistryKey registryKey)
    {
        return registryKey.SubKeyCount;
    }

    internal static void DeleteSubKey(RegistryKey registryKey, string subkey)
    {
        registryKey.DeleteSubKey(subkey);
    }

    internal static RegistryKey OpenSubKey(RegistryKey registryKey, string subkey, bool writable)
    {
        return registryKey.OpenSubKey(subkey, writable);
    }

    internal static RegistryKey CreateSubKey(RegistryKey registryKey, string subkey)
    {
        return registryKey.CreateSubKey(subkey);
    }

    internal static void DeleteSubKeyChecked(RegistryKey registryKey, string subkey, bool throwOnMissingSubKey)
    {
        registryKey.DeleteSubKey(subkey, throwOnMissingSubKey);
    }

    internal static string GetMessage(Exception exception)
    {
        return exception.Message;
    }

    internal static string FormatMessage(string format, object arg0, object arg1)
    {
        return string.Format(format, arg0, arg1);
    }

    internal static SecurityException MakeSecurityException(string message)
    {
        return new SecurityException(message);
    }

    internal static object GetValue(RegistryKey registryKey, string name)
    {
        return registryKey.GetValue(name);
    }

    private long lifetimeSeconds;

    protected bool UsesClassesRoot;

    private RegistryKey rootKey;

    private string keyPath;
}
