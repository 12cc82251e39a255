/*
 * Wraps the native nDPI library so that a missing library or a failing native call does not throw
 * into managed callers. Protocol names are read once, on first use of the class. TrySetupDetection
 * yields a handle or IntPtr.Zero, InspectManySafe inspects packet buffers with that handle, and
 * TerminateSafely releases it. Inspection failures gather in one shared bag, and once it holds
 * MaxErrors of them, inspection is skipped until TerminateSafely empties the bag.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

internal static class DpiDetection
{
    /// <summary>
    /// Number of collected inspection failures after which InspectManySafe stops calling native
    /// code.
    /// </summary>
    private const int MaxErrors = 5;

    private static string[] allProtocols;

    private static readonly ConcurrentBag<Exception> Errors = new ConcurrentBag<Exception>();

    [DllImport("nDPI.dll", EntryPoint = "GetAllProtocols")]
    private static extern unsafe char** GetAllProtocols();

    [DllImport("nDPI.dll", EntryPoint = "GetProtocolsCount")]
    private static extern uint GetProtocolsCount();

    [DllImport("nDPI.dll", EntryPoint = "SetupDetection")]
    private static extern IntPtr SetupDetection();

    [DllImport("nDPI.dll", EntryPoint = "TerminateDetection")]
    private static extern void TerminateDetection(IntPtr detection);

    [DllImport("nDPI.dll", EntryPoint = "InspectMany")]
    private static extern unsafe ushort* InspectMany(void* data, ulong dataLength, uint* packetOffsets, uint packetCount, IntPtr detection);

    [DllImport("nDPI.dll", EntryPoint = "Free")]
    public static extern unsafe void Free(void* pointer);

    public static string[] ProtocolNames { get; }

    /// <summary>
    /// The library's protocol names, indexed by protocol id; none where the library is missing.
    /// </summary>
    static unsafe DpiDetection()
    {
        try
        {
            var count = GetProtocolsCount();
            // Returns count pointers to ANSI strings, and each one is copied into a managed
            // string.
            var names = GetAllProtocols();
            var result = new string[count];
            for (var i = 0; i < count; i++)
                result[i] = Marshal.PtrToStringAnsi(new IntPtr(names[i]));
            ProtocolNames = result;
        }
        catch (Exception)
        {
            ProtocolNames = new string[0];
        }
    }

    public static IntPtr TrySetupDetection()
    {
        try
        {
            return SetupDetection();
        }
        catch (Exception)
        {
            return IntPtr.Zero;
        }
    }

    public static void TerminateSafely(IntPtr detection)
    {
        try
        {
            if (detection != IntPtr.Zero)
            {
                TerminateDetection(detection);
                ErrorReporter2.Info("nDPI terminated.", new object[0]);
            }
            // Draining the bag re-enables inspection for the next handle; any exception raised
            // here is ignored.
            while (Errors.Count > 0)
            {
                Exception error;
                Errors.TryTake(out error);
            }
        }
        catch (Exception)
        {
        }
    }

    public static unsafe ushort* InspectManySafe(void* data, ulong dataLength, uint* packetOffsets, uint packetCount, IntPtr detection)
    {
        if (detection != IntPtr.Zero && Errors.Count < MaxErrors)
        {
            try
            {
                return InspectMany(data, dataLength, packetOffsets, packetCount, detection);
            }
            catch (Exception ex)
            {
                Errors.Add(ex);
                // Telemetry goes out when the count reaches exactly MaxErrors, not on the earlier
                // failures.
                if (Errors.Count == MaxErrors)
                {
                    ErrorReporter.SendTelemetry(TimeUtil.TelemetryType.ServiceEvent, "nDPI parsing error", ex.Message);
                }
            }
        }
        // Null covers a zero handle, a full error bag and a failed call, so callers must check for
        // it.
        return null;
    }
}
