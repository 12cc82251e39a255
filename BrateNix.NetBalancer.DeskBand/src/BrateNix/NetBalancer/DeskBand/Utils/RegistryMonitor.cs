using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// Tells when a value under a registry key changes; the key is read once a second.
    /// </summary>
    public class RegistryMonitor
    {
        private readonly RegistryHive hive;
        private readonly string path;
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive hive, string path)
        {
            this.hive = hive;
            this.path = path;
        }

        public void Start()
        {
            new Thread(Watch) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopped.Set();
        }

        private void Watch()
        {
            var last = Read();
            while (!stopped.WaitOne(1000))
            {
                var now = Read();
                if (now == last) continue;
                last = now;
                RegChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private string Read()
        {
            // as the settings' own uses do, so that a change of another process is never read half-written
            return (string)RegistrySettings.Use(() => RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(path),
                key => key == null ? string.Empty : string.Join("\n", key.GetValueNames().Select(name => name + "=" + key.GetValue(name))));
        }
    }
}
