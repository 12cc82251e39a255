using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrateNix.NetBalancer.Core.Processes;

/// <summary>
/// The running processes, as the engine and the clients see them, refreshed on request, and the
/// process that owns a local port.
/// </summary>
public static class ProcessDefaults
{
    /// <summary>Stands for traffic whose process isn't known</summary>
    public static readonly ProcessInfo Unknown = new ProcessInfo { pid = 0, name = AppConstants.ServiceTrafficName, ExecutablePath = AppConstants.ServiceTrafficName };

    /// <summary>
    /// The list is replaced on refresh, never changed in place, so a caller holding the old list
    /// isn't disturbed.
    /// </summary>
    private static List<ProcessInfo> processes = new List<ProcessInfo>();

    public static void Refresh(bool force)
    {
        // Without force the list is read only once, while it is still empty.
        if (!force && processes.Count > 0)
            return;
        // a process that ends while the list is read is left out
        processes = System.Diagnostics.Process.GetProcesses().Select(FromProcess).Where(p => p != null).ToList();
    }

    public static List<ProcessInfo> GetProcesses()
    {
        Refresh(false);
        return processes;
    }

    public static IEnumerable<ProcessInfo> GetRunningProcesses()
    {
        Refresh(true);
        return processes;
    }

    public static int GetProcessesCount()
    {
        return GetProcesses().Count;
    }

    public static ProcessInfo GetProcess(long pid)
    {
        // Pid 0 never reaches the process list.
        if (pid == Unknown.pid)
            return Unknown;
        // A pid missing from the list, such as a process started after it was read, makes the
        // whole list be read again.
        return GetProcesses().FirstOrDefault(p => p.pid == pid) ?? GetRunningProcesses().FirstOrDefault(p => p.pid == pid);
    }

    /// <summary>The process's path, or what stands for it: its name, or the service traffic</summary>
    public static string GetExecutablePath(int pid)
    {
        var process = GetProcess(pid) ?? Unknown;
        // The path is null where MainModule couldn't be read, and then the name stands for it.
        return process.ExecutablePath ?? process.name;
    }

    /// <summary>
    /// The process with a socket on the local port, from the system's socket tables (/proc);
    /// Unknown where they can't tell.
    /// </summary>
    public static ProcessInfo FindOwner(ushort protocol, ushort localPort)
    {
        try
        {
            // Protocol numbers follow the IP standard: 6 is TCP and 17 is UDP. Any other protocol
            // has no table here.
            var table = protocol == 6 ? "tcp" : protocol == 17 ? "udp" : null;
            if (table == null || !Directory.Exists("/proc/net"))
                return Unknown;
            // Both the IPv4 and IPv6 tables count. Skip(1) drops the header line. Field 1 is the
            // local address with a hex port, so "0100007F:1F90" gives 8080. Field 9 is the
            // socket's inode, which fd links name as "socket:[inode]".
            var inodes = new[] { table, table + "6" }
                .Select(t => "/proc/net/" + t).Where(File.Exists)
                .SelectMany(f => File.ReadAllLines(f).Skip(1))
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 9 && Convert.ToUInt16(f[1].Split(':')[1], 16) == localPort)
                .Select(f => "socket:[" + f[9] + "]")
                .ToList();
            // Only numeric folder names in /proc are processes.
            foreach (var dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
            {
                string[] links;
                try
                {
                    // The fd folder of another user's process, or of one that has just ended,
                    // can't be read. That process is passed over.
                    links = Directory.GetFiles(Path.Combine(dir, "fd")).Select(ReadLink).ToArray();
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                catch (IOException)
                {
                    continue;
                }
                if (links.Any(inodes.Contains))
                    return GetProcess(long.Parse(Path.GetFileName(dir))) ?? Unknown;
            }
        }
        catch (Exception ex)
        {
            ex.Report("FindOwner");
        }
        return Unknown;
    }

    [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
    private static extern int readlink(string path, byte[] buffer, int size);

    private static string ReadLink(string path)
    {
        // A link longer than 256 bytes is cut off, so it can't match a socket name.
        var buffer = new byte[256];
        var length = readlink(path, buffer, buffer.Length);
        // readlink doesn't end the text with a NUL, so only the bytes it returns are decoded.
        return length > 0 ? System.Text.Encoding.UTF8.GetString(buffer, 0, length) : null;
    }

    private static ProcessInfo FromProcess(System.Diagnostics.Process process)
    {
        ProcessInfo info;
        try
        {
            // Id and ProcessName throw once the process has ended. Such a process gives null and
            // is filtered out.
            info = new ProcessInfo { pid = process.Id, name = process.ProcessName };
        }
        catch (InvalidOperationException)
        {
            return null;
        }
        try
        {
            // MainModule can fail for another user's process. The path then stays null.
            info.ExecutablePath = process.MainModule.FileName;
        }
        catch (Exception)
        {
        }
        var cmdline = "/proc/" + process.Id + "/cmdline";
        try
        {
            if (File.Exists(cmdline))
                info.commandLine = File.ReadAllText(cmdline).Replace('\0', ' ').Trim();
        }
        catch (Exception)
        {
        }
        return info;
    }
}
