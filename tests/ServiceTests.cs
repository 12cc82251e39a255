using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using BrateNix.NetBalancer.DeskBand.Ipc;
using Xunit;

namespace NetBalancer.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Runs the service program under mono-service, as the README says, until disposed; disposing
        /// stops it with SIGTERM, which runs OnStop.
        /// </summary>
        private sealed class RunningService : IDisposable
        {
            private readonly Process process;

            public RunningService()
            {
                var exe = typeof(NetBalancerService).Assembly.Location;
                var info = new ProcessStartInfo("mono-service", "--debug -l:" + Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + " -d:" + Path.GetDirectoryName(exe) + " \"" + exe + "\"")
                {
                    UseShellExecute = false
                };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                process = Process.Start(info);
            }

            public bool Stop()
            {
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                return process.WaitForExit(20000);
            }

            public void Dispose()
            {
                if (!process.HasExited && !Stop())
                    process.Kill();
            }
        }

        private static void Connect()
        {
            IpcClient.Connect();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    IpcClient.Settings.ToString();
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void ClientsReadAndChangeTheRunningServiceOverIpc()
        {
            using (var service = new RunningService())
            {
                Connect();
                Assert.NotEmpty(IpcClient.GetAdapters());
                Assert.True(IpcClient.BalancingEnabled);
                IpcClient.GetController().BalancingEnabled = false;
                Assert.False(IpcClient.BalancingEnabled);
                IpcClient.GetController().BalancingEnabled = true;
                var link = (IpcLink)Activator.GetObject(typeof(IpcLink), "ipc://NetBalancer/IPCLink");
                Assert.Throws<SecurityException>(() => link.GetController(12345));

                DeskLinkClient.Connect();
                InfoHolder holder = null;
                for (var i = 0; i < 50 && holder == null; i++)
                {
                    holder = DeskLinkClient.GetLink().AcquireInfo();
                    Thread.Sleep(100);
                }
                Assert.Equal(AppConstants.ServiceName, holder.WindowsServerName);

                Assert.True(service.Stop());
            }
        }
    }
}
