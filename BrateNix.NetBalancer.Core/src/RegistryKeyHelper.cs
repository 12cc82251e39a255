/*
 * Opens a registry subkey through a native call on the raw handle of an existing RegistryKey. It
 * then wraps the new handle back into a RegistryKey through reflection on framework internals.
 * GetHandle reads the key's private handle field. GetKeyFromIntPtr builds a SafeRegistryHandle and
 * a RegistryKey around the handle, falling back to the public FromHandle method when the private
 * constructor is absent.
 */
using System;
using System.Linq;
using System.Reflection;

using Microsoft.Win32;

public static class RegistryKeyHelper
{
    private const int KEY_READ = 0x20019;
    private const int KEY_WRITE = 0x20006;

    /// <summary>
    /// Open the specified registry sub-key
    /// </summary>
    public static RegistryKey OpenRegistryKey(RegistryKey regKey, string sSubkey, bool bWrite, en qParams)
    {
        if (regKey == null)
            return null;

        IntPtr zRegKey = regKey.GetHandle();
        if (zRegKey == IntPtr.Zero)
            return null;

        // bWrite picks the write mask instead of the read mask; the two are not combined.
        int nRights = KEY_READ;
        if (bWrite)
            nRights = KEY_WRITE;

        int nKey;
        // A nonzero native result counts as failure and yields null.
        if (NativeRegistry.adr(zRegKey, sSubkey, 0, nRights | (int)qParams, out nKey) != 0)
            return null;

        return GetKeyFromIntPtr((IntPtr)nKey, bWrite, false);
    }

    private static IntPtr GetHandle(this RegistryKey regKey)
    {
        FieldInfo fiHandle = typeof(RegistryKey).GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
        if (fiHandle != null)
            return ((Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid)fiHandle.GetValue(regKey)).DangerousGetHandle();
        return IntPtr.Zero;
    }

    private static RegistryKey GetKeyFromIntPtr(IntPtr p, bool bWritable, bool bOwnsHandle)
    {
        Type tSafeHandle = typeof(Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
        Type[] cArgTypes = new Type[] { typeof(IntPtr), typeof(bool) };
        ConstructorInfo cInfo = tSafeHandle.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, cArgTypes, null);
        if (cInfo == null)
            cInfo = tSafeHandle.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, cArgTypes, null);
        // With ownsHandle false, as OpenRegistryKey passes it, the native handle stays open when
        // the wrapper is disposed.
        object zSafeHandle = cInfo.Invoke(new object[] { p, bOwnsHandle });
        Type tRegKey = typeof(RegistryKey);
        cArgTypes = new Type[] { tSafeHandle, typeof(bool) };
        cInfo = tRegKey.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, cArgTypes, null);
        if (cInfo == null)
        {
            var cMethods = typeof(RegistryKey).GetMethods(BindingFlags.Static | BindingFlags.Public);
            // This fallback takes only the handle, so bWritable is not applied.
            MethodInfo mInfo = cMethods.Where(m => m.Name == "FromHandle" && m.GetParameters().Length == 1).First();
            return mInfo.Invoke(null, new object[] { zSafeHandle }) as RegistryKey; ;
        }
        else
            return cInfo.Invoke(new object[] { zSafeHandle, bWritable }) as RegistryKey;
    }
}
