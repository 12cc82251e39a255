/*
 * Drives an update from a small status window that stays on top. Update runs its steps on a worker
 * thread through DoInThread, which keeps the UI pumping until that thread ends, so the caller
 * blocks while the form stays responsive. The steps run nbcmd.exe from the dir: folder, poll the
 * disk for the new files, and then start the UI and tray executables. SetStatus reaches the form
 * through statusForm.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.IO.Compression;

namespace Updater
{
    public class UpdaterForm : Form
    {
        /// <summary>
        /// Set by the constructor; SetStatus ignores calls while it is null.
        /// </summary>
        private static UpdaterForm statusForm;

        private System.ComponentModel.IContainer components;
        private ProgressBar progressBar1;
        private Label label1;

        public UpdaterForm()
        {
            InitializeComponent();
            statusForm = this;
        }

        public static void Update(string[] args)
        {
            DoInThread(delegate
            {
                // Without a dir: argument GetDir returns null, so EndsWith throws; the outer
                // DoInThread shows the error and no step runs.
                string dir = GetDir(args);
                if (!dir.EndsWith("\\"))
                    dir += "\\";

                SetStatus("Downloading the new version...");
                // Blocks on its own worker thread; Execute accepts only exit code 0 and tags any
                // error with stage 1.
                DoInThread(() =>
                    {
                        Execute(dir + "nbcmd.exe", "au 10 force", 1, 0);
                    });

                SetStatus("Installing...");
                // This path is relative, so it reads Updater.exe in the working directory; the new
                // file must be newer than this time.
                DateTime oldTime = new FileInfo("Updater.exe").LastWriteTimeUtc;
                DateTime waitUntil = DateTime.UtcNow.AddMinutes(10);
                try
                {
                    // Keeps waiting until the new Updater.exe is in place and drv\CertMgr.exe has
                    // gone, for ten minutes at most: a failed download or install ends the wait
                    // with its message, and the programs are started again.
                    while (!File.Exists(dir + "Updater.exe") ||
                        (new FileInfo(dir + "Updater.exe").LastWriteTimeUtc <= oldTime) ||
                           File.Exists(dir + "drv\\CertMgr.exe"))
                    {
                        if (DateTime.UtcNow > waitUntil)
                            throw new TimeoutException("The new version was not installed.");
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                }

                Thread.Sleep(3000);

                SetStatus("Starting...");
                try
                {
                    string ui = dir + "BrateNix.NetBalancer.UI.exe";
                    string tray = dir + "BrateNix.NetBalancer.Tray.exe";
                    // Each executable starts only if it exists; a missing one is skipped without a
                    // message.
                    if (File.Exists(ui))
                        Process.Start(ui);
                    if (File.Exists(tray))
                        Process.Start(tray);
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                    System.Threading.Thread.Sleep(1000);
                }

                SetStatus("Update done.");
            });
        }

        private static string GetDir(string[] args)
        {
            foreach (string arg in args)
            {
                // Only the first dir: argument counts, so dir:C:\App yields C:\App, and Update
                // then adds the trailing backslash.
                if (arg.StartsWith("dir:"))
                {
                    return arg.Substring(4);
                }
            }
            return null;
        }


        private static void DoInThread(ThreadStart ts)
        {
            // Exceptions from ts are shown here, so they never escape the worker thread.
            Thread t = new Thread(delegate()
            {
                try
                {
                    ts.Invoke();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                }
            });
            t.Start();
            // DoEvents lets the UI thread run the Invoke calls from SetStatus; a plain Join would
            // leave them waiting forever.
            while (t.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static void SetStatus(string str)
        {
            if (statusForm != null)
            {
                // On a worker thread it calls itself again through Invoke on the UI thread and
                // waits for it.
                if (statusForm.InvokeRequired)
                {
                    statusForm.Invoke((MethodInvoker)delegate { SetStatus(str); });
                }
                else if (statusForm.Visible)
                    statusForm.label1.Text = str;
            }
        }

        /// <summary>
        /// Errors, including a rejected exit code, are shown in a box instead of thrown, so the
        /// caller carries on; an empty list accepts any code.
        /// </summary>
        private static void Execute(string exe, string pars, int stage, params int[] acceptableExitCodes)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo(exe, pars);
                psi.CreateNoWindow = true;
                psi.ErrorDialog = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;

                psi.WorkingDirectory = Directory.GetParent(exe).FullName;
                if (Environment.OSVersion.Version.Major >= 6) // vista or higher
                {
                    psi.Verb = "runas";
                }

                Process proc = System.Diagnostics.Process.Start(psi);

                string output = "";
                // Reading all output before waiting keeps the child from blocking on a full pipe.
                using (StreamReader reader = proc.StandardOutput)
                {
                    output += reader.ReadToEnd();
                    Console.WriteLine(output);
                }
                bool hasexited = false;
                while(!hasexited)
                {
                    proc.WaitForExit(100);
                    hasexited = proc.HasExited;
                    Application.DoEvents();
                }

                if (acceptableExitCodes.Length > 0)
                {
                    bool acceptable = false;
                    foreach (int code in acceptableExitCodes)
                        if (code == proc.ExitCode)
                        {
                            acceptable = true;
                            break;
                        }

                    // Index 3 puts the stage first, so stage 1 with exit code 2 gives "Exit code
                    // at stage 1: 2", then the output.
                    if (!acceptable)
                        throw new Exception(string.Format("Exit code at stage {3}: {0}{1}{2}", proc.ExitCode, Environment.NewLine, output, stage));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A marquee bar animates without progress values.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 22);
            this.progressBar1.MarqueeAnimationSpeed = 10;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(257, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Wait...";
            // 
            // UpdaterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(279, 67);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdaterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NetBalancer Updater";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
