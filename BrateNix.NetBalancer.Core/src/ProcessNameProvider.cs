using System.Collections.Generic;
using System.Diagnostics;
using BrateNix.NetBalancer.Core.ProcessManaging;

/// <summary>
/// The names a process goes by: its process name, its executable's product name and description.
/// </summary>
public static class ProcessNameProvider
{
    public static IEnumerable<NameDerscriptionPair> GetNames(long pid)
    {
        // Names are produced lazily, so the process is looked up only when the result is
        // enumerated.
        var process = ProcessDefaults.GetProcess(pid);
        if (process == null)
            yield break;
        // The process name always comes first, even without a readable executable.
        yield return new NameDerscriptionPair { Name = process.name, Description = "Process" };
        if (process.ExecutablePath == null || !System.IO.File.Exists(process.ExecutablePath))
            yield break;
        var info = FileVersionInfo.GetVersionInfo(process.ExecutablePath);
        // Empty product names and descriptions are left out, so a process can give one, two or
        // three names.
        if (!string.IsNullOrEmpty(info.ProductName))
            yield return new NameDerscriptionPair { Name = info.ProductName, Description = "Product" };
        if (!string.IsNullOrEmpty(info.FileDescription))
            yield return new NameDerscriptionPair { Name = info.FileDescription, Description = "Description" };
    }
}
