// Stand-in for the product's installer (NetBalancerSetup.exe, which the update server hands out and
// nbcmd's `au` runs in the install folder): it keeps the arguments it was given in setup.args and renews
// the installed files of its working folder, as an installer would; nothing more.
using System;
using System.IO;
using System.Linq;

internal static class NetBalancerSetup
{
    private static void Main(string[] args)
    {
        File.WriteAllText("setup.args", string.Join(" ", args));
        foreach (var file in Directory.GetFiles(".", "BrateNix.*").Concat(new[] { "nbcmd.exe", "Updater.exe" }).Where(File.Exists))
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
    }
}
