using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Updater;
using Xunit;

namespace NetBalancer.Tests
{
    public class UpdaterTests
    {
        // The install folder's nbcmd downloads the setup from the stand-in update server and runs it;
        // the setup renews Updater.exe, as a real update would; the stand-in UI notes that it was started.
        [Fact]
        public void UpdateRunsNbcmdThenStartsTheUi()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // GetFiles gives full paths and the two names are bare. Path.Combine keeps a full path
            // as it is, so both kinds copy correctly.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Concat(new[] { "nbcmd.exe", "Updater.exe" }))
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(dir, Path.GetFileName(file)));
            File.SetLastWriteTimeUtc(Path.Combine(dir, "Updater.exe"), new DateTime(2020, 1, 1));
            Script(Path.Combine(dir, "BrateNix.NetBalancer.UI.exe"), "touch \"$(dirname \"$0\")/ui.started\"");
            var server = StandInServers.Start("http://localhost:8093/", dir, "9.12.5.0");
            RegistrySettings.SetValue("UpdateServer", "http://localhost:8093");
            try
            {
                UpdaterForm.Update(new[] { "other", "dir:" + dir + "/" });
            }
            finally
            {
                // Stopped even when Update throws, so the port is freed.
                server.Stop();
            }

            // setup.args holds the arguments the setup was run with.
            Assert.Equal("/sp- /verysilent /norestart /SUPPRESSMSGBOXES /COMPONENTS=agent,ui", File.ReadAllText(Path.Combine(dir, "setup.args")));
            string started = Path.Combine(dir, "ui.started");
            // The UI is started without waiting for it, so allow up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        private static void Script(string path, string body)
        {
            // Needs the shebang and the execute bit to be started as a program.
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
