using System.Diagnostics;
using System.IO;
using System.Threading;
using Updater;
using Xunit;

namespace NetBalancer.Tests
{
    public class UpdaterTests
    {
        // A stand-in nbcmd writes down its arguments and drops a newer Updater.exe, as a real
        // update would; the stand-in UI notes that it was started.
        [Fact]
        public void UpdateRunsNbcmdThenStartsTheUi()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Script(Path.Combine(dir, "nbcmd.exe"), "echo \"$@\" > \"$(dirname \"$0\")/nbcmd.args\"\ntouch \"$(dirname \"$0\")/Updater.exe\"");
            Script(Path.Combine(dir, "BrateNix.NetBalancer.UI.exe"), "touch \"$(dirname \"$0\")/ui.started\"");

            UpdaterForm.Update(new[] { "other", "dir:" + dir + "/" });

            Assert.Equal("au 10 force", File.ReadAllText(Path.Combine(dir, "nbcmd.args")).Trim());
            string started = Path.Combine(dir, "ui.started");
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        private static void Script(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
