/*
 * Lets only one updater run at a time: a second launch finds the named mutex already owned and
 * returns at once, while the first shows the status form, runs the update and then closes the
 * form.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO.Compression;

namespace Updater
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool created;
            using (Mutex mutex = new Mutex(true, "BrateNix.NetBalancer.Updater.Mutex", out created))
            {
                if (!created)
                    return;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                UpdaterForm updaterForm = new UpdaterForm();
                updaterForm.Show();
                UpdaterForm.Update(args);
                updaterForm.Close();
            }
        }
    }
}
