/*
 * Implements a taskbar band control that shows live download and upload rates and is registered as
 * a COM class. When the band becomes visible, StartStop starts a worker thread. Run connects, then
 * every 500 ms fetches a fresh holder of traffic data, sends and clears any queued commands,
 * refreshes the pop-up form and invalidates the control. The repaint goes through
 * OnPaintBackground, DrawTraffic, DrawValue and DrawVpn. Appearance and behaviour are read from
 * BandSM settings on each paint or menu build, and the right-click menu, rebuilt on every click,
 * writes them back. The shared closedEvent stops the worker, and ShutdownDeskband sets it and
 * hides the band.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Drawing;
using System.Threading;
using BrateNix.NetBalancer.DeskBand.Ipc;
using BrateNix.NetBalancer.DeskBand.Utils;
using BrateNix.NetBalancer.DeskBand.Properties;
using System.Security.Permissions;
using System.Runtime.Remoting;

namespace BrateNix.NetBalancer.DeskBand
{
    /// <summary>
    /// DeskBand object
    /// </summary>
    [Guid("776C70C9-8C1B-4B50-AF4A-D2D21D712380")]
    [ComVisible(true)]
    public sealed class DeskBand : BandObject
    {
        #region fields
        /// <summary>
        /// The band name.
        /// </summary>
        private const string BandName = "NetBalancer";
        /// <summary>
        /// WM_CONTEXTMENU constant.
        /// </summary>
        private const int WmContextMenu = 123;

        /// <summary>
        /// Filled by EnableAeroVisualStyle with the composition flag from the native call; it stays
        /// 0 on OS major versions below 6, where that call is skipped.
        /// </summary>
        private int dwmIsCompositionEnabled = 0;

        /// <summary>
        /// Traffic form instance.
        /// </summary>
        private readonly BandForm bandForm;

        /// <summary>
        /// The is running flag.
        /// </summary>
        private volatile bool isRunning;
        /// <summary>
        /// Set by Connect once the first poll succeeds and cleared when a poll fails in Run. It
        /// chooses between the full menu and the start-service menu, and between traffic text and
        /// the connecting message when painting.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Update thread. This thread is started when the band is visible.
        /// </summary>
        private System.Threading.Thread thread;

        /// <summary>
        /// The closed event.
        /// </summary>
        private readonly ManualResetEvent closedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Standard arrows are drawn as stored; their width also reserves the arrow column when the
        /// None style is chosen.
        /// </summary>
        private readonly Bitmap downArrow = (Bitmap)Resources.down;
        private readonly Bitmap upArrow = (Bitmap)Resources.up;

        /// <summary>
        /// Commands queued by menu actions on the UI thread. Each successful GetHolder call in
        /// Connect or Run sends them and then clears the list, so a queued command goes out with
        /// the next poll, about one 500 ms tick later.
        /// </summary>
        private readonly List<DeskCommand> commands = new List<DeskCommand>();

        /// <summary>
        /// Copies of the slim arrow images tinted to the text color, rebuilt by the Textcolor
        /// setter.
        /// </summary>
        private Bitmap downArrowSlim, upArrowSlim;

        /// <summary>
        /// Both VPN icons are scaled to 16 by 16 once; DrawVpn centres them using the height of
        /// vpn.
        /// </summary>
        private Bitmap vpn = BitmapResizer.ResizeImage(Resources.vpn, 16, 16);
        private Bitmap vpn_connecting = BitmapResizer.ResizeImage(Resources.vpn_connecting, 16, 16);

        /// <summary>
        /// Created lazily on the first dark-background paint and reused afterwards.
        /// </summary>
        private System.Windows.Forms.VisualStyles.VisualStyleRenderer visualStyleRender;

        /// <summary>
        /// The name of the program's executable.
        /// </summary>
        private const string ExeName = @"\BrateNix.NetBalancer.UI.exe";

        /// <summary>
        /// The full path to the program's directory.
        /// </summary>
        private readonly string installPath;

        /// <summary>
        /// backcolor is assigned directly, but textcolor only through Textcolor so that the tinted
        /// arrows follow it; both are loaded from and saved to BandSM.
        /// </summary>
        private Color backcolor, textcolor;
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the DeskBand class.
        /// </summary>
        public DeskBand()
        {
            // Any failure during setup is logged and the band shuts itself down rather than
            // letting the exception leave the constructor.
            try
            {
                Application.EnableVisualStyles();
                InitializeComponent();
                EnableAeroVisualStyle();
                DoubleBuffered = true;

                // installPath is read before anything that uses it: the localization folder below,
                // and the UI executable path in StartUi and CreateMenu.
                installPath = BandSM.Get("ProgramLocation", @"C:\Program Files\NetBalancer", true);

                // A client registration left by an earlier instance is dropped first, so Init
                // starts from an unregistered state.
                if (Ipc.DeskClient.IsInited) Ipc.DeskClient.Unregister();
                Ipc.DeskClient.Init("Band");
            
                Utils.LocalizatorBand.InitFromFile(installPath + "\\Localization");

                bandForm = new BandForm();
                
                // The defaults are a black background and white text. Black falls under the dark
                // threshold in OnPaintBackground, so the parent background shows through.
                backcolor = BandSM.Get("BandBackColor", Color.Black, true);
                Textcolor = BandSM.Get("BandTextColor", Color.White, true);

                downArrowSlim = RemapColor(Resources.downSlim, Color.White, Textcolor);
                upArrowSlim = RemapColor(Resources.upSlim, Color.White, Textcolor);
            }
            catch (System.Exception x)
            {
                LogException(x);
                ShutdownDeskband();
            }
        }

        public DeskBand(bool isDebug)
            : this()
        {
            // debug is read in StartStop: when true, the update thread stays a foreground thread.
            debug = isDebug;
        }
        #endregion

        /// <summary>
        /// The setter re-tints both slim arrows from the white source images, so setting the color
        /// is enough for the next paint to use it.
        /// </summary>
        public Color Textcolor
        {
            get => textcolor;
            set
            {
                textcolor = value;
                downArrowSlim = RemapColor(Resources.downSlim, Color.White, Textcolor);
                upArrowSlim = RemapColor(Resources.upSlim, Color.White, Textcolor);
            }
        }

        #region event handlers
        /// <summary>
        /// Catches mouse clicks.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Only the right button opens the menu; left double clicks are handled in
            // DeskBand_MouseDoubleClick.
            if (e.Button != MouseButtons.Right) return;

            var cursorPosition = GetCursorPosition();

            // The menu is rebuilt on each right click, so check marks and the block/unblock label
            // reflect the settings and the holder at that moment.
            ContextMenuStrip = CreateMenu(Handle);
            ContextMenuStrip.Show(cursorPosition.X, cursorPosition.Y);

            base.OnMouseClick(e);
        }


        /// <summary>
        /// Starts the user interface.
        /// </summary>
        private void StartUi(bool showAbout)
        {
            try
            {
                var uiPath = installPath + ExeName;
                // A missing executable is reported in a message box and nothing is started.
                if (!File.Exists(uiPath))
                {
                    MessageBox.Show(LocalizatorBand.Tr("NetBalancer UI component is not installed, please reinstall NetBalancer.", 2731), BandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

              // The UI runs from the install directory. The about argument is passed only when
              // showAbout is true; otherwise the arguments are empty.
              Process.Start(new ProcessStartInfo(uiPath)
              {
                  WorkingDirectory = installPath,
                  Arguments = showAbout ? "about" : ""
              });
            }
            catch (Exception x)
            {
                LogException(x);
            }
        }

        /// <summary>
        /// Starts the user interface when menu item is selected.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void StartUi(object sender, EventArgs e)
        {
            try
            {
                StartUi(false);
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void HideToolbar()
        {
            try
            {
                ShutdownDeskband();
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void ShowAbout(object sender, EventArgs e)
        {
            try
            {
                StartUi(true);
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void StopService(object sender, EventArgs e)
        {
            try
            {
                // The delegate stops the service with the password it is given and, on success,
                // hides the band and returns true. On failure it logs and returns false.
                Func<string, bool> func = (string password) =>
                {
                    try
                    {
                        Ipc.DeskClient.GetLink().StopService(password);
                        HideToolbar();
                        return true;
                    }
                    catch (System.Exception x)
                    {
                        LogException(x);
                        return false;
                    }
                };

                // The same link is asked first whether a password is needed. A null password is
                // passed directly only when none is required; otherwise the delegate is handed to
                // PasswordForm.
                if (!Ipc.DeskClient.GetLink().IsPasswordProtected()) func(null);
                else new PasswordForm(func).ShowDialog();
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void StartService(object sender, EventArgs e)
        {
            try
            {
                // The service is started through the net command with the runas verb, which asks
                // for elevation. Verb only takes effect because UseShellExecute is true.
                var startInfo = new ProcessStartInfo("net", "start NetBalancerService")
                {
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas",
                };

                Process.Start(startInfo);
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void CancelApplication(object sender, EventArgs e)
        {
            // Setting closedEvent first ends the one-second wait in Connect, so a worker still
            // trying to connect stops before the application exits.
            closedEvent.Set();
            Application.Exit();
        }

        private ContextMenuStrip CreateMenu(IntPtr handle)
        {
            var contextMenu = new ContextMenuStrip();

            // Checked on each menu build, so the Show main window item appears only while the
            // executable is present.
            var uiExists = File.Exists(installPath + ExeName);

            // Without a connection, only two items are offered: start the service or cancel.
            if (isConnected)
            {
                if (uiExists)
                    contextMenu.Items.Add(LocalizatorBand.Tr("Show main window", 2703), Resources.App, StartUi);

                var form = CreateBandFormMenu(handle);
                var bandMenu = new ToolStripMenuItem(LocalizatorBand.Tr("Traffic window", 2732));

                // Each item is taken out of the old menu before it goes into the new one (Mono's Add
                // leaves it in both), so the count drops each pass and item 0 is always the next one.
                while (form.Items.Count > 0)
                {
                    var item = form.Items[0];
                    form.Items.RemoveAt(0);
                    bandMenu.DropDownItems.Add(item);
                }

                contextMenu.Items.Add(bandMenu);

                contextMenu.Items.Add(LocalizatorBand.Tr("Background color...", 2733), null, (obj, args) => ChangeColor(false));
                contextMenu.Items.Add(LocalizatorBand.Tr("Text color...", 2734), null, (obj, args) => ChangeColor(true));
                contextMenu.Items.Add(LocalizatorBand.Tr("Toolbar font...", 2735), null, (obj, args) => ChangeToolbarFont());

                var unitsMenu = new ToolStripMenuItem(LocalizatorBand.Tr("Traffic units", 2736));
                // Builds one checked item per known unit. The unit read back from BandSM decides
                // the check and defaults to the first entry of trafficUnits.
                foreach (var unit in Convertor.trafficUnits)
                {
                    // A per-iteration copy is captured by the click handler so that each item
                    // stores its own unit.
                    var unit1 = unit;
                    var item = new ToolStripMenuItem(unit, null, (obj, args) =>
                    {
                        BandSM.Set("BandTrafficUnits", unit1);
                    })
                    {
                        Checked = BandSM.Get("BandTrafficUnits", Convertor.trafficUnits[0], true) == unit
                    };
                    unitsMenu.DropDownItems.Add(item);
                }
                contextMenu.Items.Add(unitsMenu);

                // Boolean options follow one pattern: the handler flips the stored value, and the
                // check mark is read from the same key and default when the menu is built. The two
                // defaults must stay equal or the check will disagree with the value in use.
                var showDecimals = new ToolStripMenuItem(LocalizatorBand.Tr("Show decimals", 2737), null, (o, e) =>
                {
                    BandSM.Set("BandShowDecimals", !BandSM.Get("BandShowDecimals", true, true));
                })
                { Checked = BandSM.Get("BandShowDecimals", true, true) };

                contextMenu.Items.Add(showDecimals);

                var reverseOrder = new ToolStripMenuItem(LocalizatorBand.Tr("Reverse down/up", 2738), null, (o, e) =>
                {
                    BandSM.Set("BandReverseOrder", !BandSM.Get("BandReverseOrder", false, true));
                })
                { Checked = BandSM.Get("BandReverseOrder", false, true) };

                contextMenu.Items.Add(reverseOrder);

                // The arrow style defaults to Slim on OS major version 6 or later and to Standard
                // before that. DrawValue uses the same default, so the two must change together.
                string value = BandSM.Get<string>(@"BandArrows", Environment.OSVersion.Version.Major >= 6 ? "Slim" : "Standard", true);

                var arrowsItem = new ToolStripMenuItem(LocalizatorBand.Tr("Arrows", 2739));
                arrowsItem.DropDownItems.Add(new ToolStripMenuItem(LocalizatorBand.Tr("Standard", 2740), null, (o, e) =>
                {
                    BandSM.Set("BandArrows", "Standard");
                })
                { Checked = (value == "Standard") });
                arrowsItem.DropDownItems.Add(new ToolStripMenuItem(LocalizatorBand.Tr("Slim", 2741), null, (o, e) =>
                {
                    BandSM.Set("BandArrows", "Slim");
                })
                { Checked = (value == "Slim") });
                arrowsItem.DropDownItems.Add(new ToolStripMenuItem(LocalizatorBand.Tr("None", 2742), null, (o, e) =>
                {
                    BandSM.Set("BandArrows", "None");
                })
                { Checked = (value == "None") });
                contextMenu.Items.Add(arrowsItem);

                // The label follows the last holder received. Clicking only queues a toggle
                // command, which the worker sends with its next poll.
                contextMenu.Items.Add(holder.IsTrafficBlocked ? LocalizatorBand.Tr("Un-block traffic", 2744) : LocalizatorBand.Tr("Block all traffic", 2743), null, (sender, args) =>
                {
                    ToogleBlockTraffic();
                });

                contextMenu.Items.Add(LocalizatorBand.Tr("Hide toolbar", 2745), null, (obj, args) => HideToolbar());
                contextMenu.Items.Add(LocalizatorBand.Tr("Uninstall toolbar", 2746), null, (obj, args) =>
                {
                    try
                    {
                        // The install folder is read again from the same setting as installPath,
                        // and the helper runs elevated with the unregband argument. Any launch
                        // error, including a refused elevation prompt, is shown to the user
                        // instead of logged.
                        var installDir = BandSM.Get("ProgramLocation", @"C:\Program Files\NetBalancer", true);

                        var startInfo = new ProcessStartInfo($"{installDir}\\NetHelper.exe", "unregband")
                        {
                            CreateNoWindow = true,
                            UseShellExecute = true,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Verb = "runas",
                        };

                        Process.Start(startInfo);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error - NetBalancer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                });
                contextMenu.Items.Add(new ToolStripSeparator());
                contextMenu.Items.Add(LocalizatorBand.Tr("Exit and stop service...", 2713), Resources.Exit, StopService);
            }
            else
            {
                contextMenu.Items.Add(LocalizatorBand.Tr("Start service...", 2702), Resources.App, StartService);
                contextMenu.Items.Add(LocalizatorBand.Tr("Cancel", 2), Resources.Exit, CancelApplication);
            }

            return contextMenu;
        }

        private void ToogleBlockTraffic()
        {
            commands.Add(DeskCommand.ToggleBlockAllTraffic);
        }

        private void ChangeColor(bool ofText)
        {
            // One dialog serves both colors: ofText selects the starting color and which field and
            // setting receive the choice. Cancel changes nothing.
            var colorDialog = new ColorDialog();
            colorDialog.FullOpen = true;
            colorDialog.AnyColor = true;
            colorDialog.Color = ofText ? Textcolor : backcolor;
            colorDialog.AllowFullOpen = true;
            // The custom color slots are seeded with the current band colors and some system
            // colors.
            colorDialog.CustomColors = new int[] { ColorTranslator.ToWin32(backcolor),
                                                      ColorTranslator.ToWin32(Textcolor),
                                                      ColorTranslator.ToWin32(SystemColors.Control),
                                                      ColorTranslator.ToWin32(SystemColors.MenuBar),
                                                      ColorTranslator.ToOle(SystemColors.Menu) };

            var result = colorDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                if (ofText)
                {
                    // Assigning through Textcolor re-tints the slim arrows as well.
                    Textcolor = colorDialog.Color;
                    BandSM.Set("BandTextColor", Textcolor);
                }
                else
                {
                    backcolor = colorDialog.Color;
                    BandSM.Set("BandBackColor", backcolor);
                }
            }
        }

        private static void ChangeToolbarFont()
        {
            var fontDialog = new FontDialog();
            // The dialog opens on the stored font at the stored size, which defaults to 9 points.
            fontDialog.Font = GetCurrentFont(BandSM.Get<float>("BandFontSize", 9f, true));

            var result = fontDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                BandSM.Set("BandFontName", fontDialog.Font.Name);
                BandSM.Set("BandFontSize", fontDialog.Font.Size);
                // For names ending in a weight or style word, the style is saved as Regular; see
                // IsIrregularFont.
                BandSM.Set("BandFontStyle", IsIrregularFont(fontDialog.Font.Name) ? FontStyle.Regular : fontDialog.Font.Style);
            }
        }



        private static Font GetCurrentFont(float fontSize)
        {
            try
            {
                // On OS major version 6 or later the defaults are Segoe UI Semibold with Regular
                // style; before that, the system default font's name and style. If building the
                // font throws, the system default name at 9 points is used.
                if (Environment.OSVersion.Version.Major >= 6) return new Font(BandSM.Get("BandFontName", "Segoe UI Semibold", true), fontSize, BandSM.Get("BandFontStyle", FontStyle.Regular, true));
                return new Font(BandSM.Get("BandFontName", SystemFonts.DefaultFont.Name, true), fontSize, BandSM.Get("BandFontStyle", SystemFonts.DefaultFont.Style, true));
            }
            catch
            {
                return new Font(SystemFonts.DefaultFont.Name, 9);
            }
        }

        /// <summary>
        /// There are fonts where, if the style is set BOLD, second part of the name is wrong and silently ingnored, resulting only FontSize reflected.. 
        /// For this type of fonts (name has 2 or more words) we will ignore the style (BOLD) and accept the name.
        /// </summary>
        /// <param name="fontName">The font name to be tested.</param>
        /// <returns></returns>
        private static bool IsIrregularFont(string fontName)
        {
            // Only the last space-separated word counts, and the match is exact and
            // case-sensitive. For example, Segoe UI Semibold ends in Semibold and yields true,
            // while Segoe UI yields false.
            string[] splitNames = fontName.Split(' ');
            string lastWord = splitNames[splitNames.Length - 1];
            return "Light Semilight Italic Semibold Bold Black".Split(' ').Any(name => name == lastWord);
        }

        private ContextMenuStrip CreateBandFormMenu(IntPtr handle)
        {
            var contextMenu = new ContextMenuStrip();

            // Each handler flips a BandSM setting. Check states come from bandForm properties or
            // from the same settings at build time.
            var popup = new ToolStripMenuItem(LocalizatorBand.Tr("Show on mouse-over", 2747), null, (a, e) =>
            {
                BandSM.Set("PopupBandForm", !BandSM.Get("PopupBandForm", true, true));
            })
            { Checked = bandForm.Popup };

            var syncs = new ToolStripMenuItem(LocalizatorBand.Tr("Show syncs", 815), null, (a, e) =>
            {
                BandSM.Set("TrafficChartSyncs", !BandSM.Get("TrafficChartSyncs", true, true));
            })
            { Checked = bandForm.ShowSyncs };

            var autoScale = new ToolStripMenuItem(LocalizatorBand.Tr("DPI auto-scale", 2722), null, (a, e) =>
            {
                BandSM.Set("AutoScale", !BandSM.Get("AutoScale", true, true));
            })
            { Checked = BandSM.Get("AutoScale", true, true) };

            var showPings = new ToolStripMenuItem(LocalizatorBand.Tr("Show pings", 2728), null, (a, e) =>
            {
                BandSM.Set("ShowPings", !BandSM.Get("ShowPings", true, true));
            })
            { Checked = BandSM.Get("ShowPings", true, true) };

            // Normalizing is disabled while bars are shown, read from bandForm.MiniGraphBars when
            // the menu is built.
            var normalize = new ToolStripMenuItem(LocalizatorBand.Tr("Normalize graph", 2729), null, (a, e) =>
            {
                BandSM.Set("NormalizeMiniGraph", !BandSM.Get("NormalizeMiniGraph", false, true));
            })
            {
                Checked = bandForm.NormalizeMiniGraph,
                Enabled = !bandForm.MiniGraphBars
            };

            var barGraph = new ToolStripMenuItem(LocalizatorBand.Tr("Bar Graph", 2730), null, (a, e) =>
            {
                BandSM.Set("MiniGraphBars", !BandSM.Get("MiniGraphBars", true, true));
            })
            { Checked = BandSM.Get("MiniGraphBars", true, true) };


            var keepForm = new ToolStripMenuItem(LocalizatorBand.Tr("Keep visible", 2748), null, (a, e) =>
            {
                // Turning Keep visible on shows the form at once. Turning it off leaves the form
                // up until the next mouse leave hides it.
                var val = !BandSM.Get("KeepVisible", false, true);
                BandSM.Set("KeepVisible", val);
                if (val == true) bandForm.Show();
            })
            { Checked = BandSM.Get("KeepVisible", false, true) };

            contextMenu.Items.Add(popup);
            contextMenu.Items.Add(syncs);
            contextMenu.Items.Add(autoScale);
            contextMenu.Items.Add(showPings);
            contextMenu.Items.Add(barGraph);
            contextMenu.Items.Add(normalize);
            contextMenu.Items.Add(keepForm);

            return contextMenu;
        }

        /// <summary>
        /// Starts/Stops the thread that generates events.
        /// </summary>
        /// <param name="start">A value indicating whether to start.</param>
        public void StartStop(bool start)
        {
            //prevent unnecessary calls
            if (isRunning == start) return;

            //execute the start/stop
            isRunning = start;
            // isRunning is set before the thread starts, so Connect and Run see it true from their
            // first check.
            if (isRunning)
            {
                thread = new Thread(Run);
                // Outside debug mode the thread is a background thread, so it does not keep the
                // process alive.
                if (!debug)
                {
                    thread.IsBackground = true;
                }
                thread.Start();
            }
            else
            {
                //stop event
                closedEvent.Set();
                // Join waits at most 100 ms. A worker still inside a link call keeps running and
                // exits at its next wait on the already set event.
                thread.Join(100);
            }
        }

        #endregion

        /// <summary>
        /// The run.
        /// </summary>
        private void Run()
        {
            try
            {
                // first makes the failure branch run only once per Run, so only the first error is
                // logged.
                var first = false;
                // The event is cleared at the start of each run, because a previous stop or
                // failure leaves it set.
                closedEvent.Reset();

                // Connect blocks, retrying each second, until a poll succeeds or a stop is
                // signalled. Returning here still goes through finally and shuts the band down.
                Connect();
                if (!isConnected || !isRunning)
                {
                    return;
                }

                var displayingForm = false;

                do
                {
                    try
                    {
                        // Each tick fetches a new holder while sending the queued commands, then
                        // clears them. It then refreshes the pop-up form and invalidates the band
                        // so that it repaints with the new data.
                        holder = DeskClient.GetLink().GetHolder(commands);
                        commands.Clear();

                        bandForm.UpdateData();
                        Invalidate();

                        // displayingForm limits this to one Show per run, and Invoke moves the
                        // call onto the control's UI thread.
                        if (!displayingForm && BandSM.Get("KeepVisible", false, true))
                        {
                            displayingForm = true;
                            Invoke(new MethodInvoker(bandForm.Show));
                        }
                    }
                    catch (System.Exception x)
                    {
                        // A failed poll sets closedEvent, so the following WaitOne returns at once
                        // and the loop ends; the band then shuts down in finally.
                        if(!first)
                        {
                            first = true;
                            closedEvent.Set();
                            isRunning = false;
                            isConnected = false;

                            LogException(x);
                        }
                    }
                } while (!closedEvent.WaitOne(500, false));
            }
            catch (System.Exception x)
            {
                // A RemotingException that leaves the loop is not logged; shutdown still happens
                // in finally.
                if (x is RemotingException) return;
                LogException(x);
            }
            finally
            {
                isRunning = false;
                ShutdownDeskband();
            }
        }

        private void Connect()
        {
            // Loops while not connected and still running. A failed attempt waits up to one second
            // on closedEvent, and a signal during that wait clears isRunning and ends the loop.
            while (!isConnected && isRunning)
            {
                try
                {
                    holder = DeskClient.GetLink().GetHolder(commands);
                    commands.Clear();
                    isConnected = true;
                }
                catch (System.Exception)
                {
                    isConnected = false;
                    if (closedEvent.WaitOne(1000, false))
                    {
                        isRunning = false;
                        break;
                    }
                }
            }
        }

        private void EnableAeroVisualStyle()
        {
            // The composition query is made only on OS major version 6 or later.
            if (Environment.OSVersion.Version.Major < 6) return;
            NativeMethods.DwmIsCompositionEnabled(ref dwmIsCompositionEnabled);
        }

        private void ShutdownDeskband()
        {
            // Stops the worker through closedEvent and isRunning, then hides the band only if its
            // object is registered and currently visible.
            bandForm.Hide();
            closedEvent.Set();
            isRunning = false;
            if (!TrayDeskband.BandObjectIsRegistered())
            {
                return;
            }

            if (TrayDeskband.BandObjectIsVisible())
            {
                TrayDeskband.HideBandObject();
            }
        }

        /// <summary>
        /// Mouse enter event handler.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event args.</param>
        private async void DeskBand_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                // isMouseOver is set first so that the hover overlay is painted and the delayed
                // check below can see a later mouse leave.
                isMouseOver = true;
                Invalidate();

                if (!isConnected)
                {
                    return;
                }

                if (bandForm.Popup)
                {
                    // After 300 ms, the form is shown only if the pointer has not left in the
                    // meantime; MouseLeave clears isMouseOver.
                    await System.Threading.Tasks.Task.Delay(300);
                    if (isMouseOver)
                    {
                        bandForm.UpdateData();
                        bandForm.Show();
                    }
               }
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        /// <summary>
        /// Mouse leave event handler.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event args.</param>
        private void DeskBand_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                isMouseOver = false;
                Invalidate();
                // The form stays up while Keep visible is set; otherwise leaving the band hides
                // it.
                if (!BandSM.Get("KeepVisible", false, true)) if (!isMouseOver) bandForm.Hide();
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        /// <summary>
        /// Mouse double click event handler.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event args.</param>
        private void DeskBand_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    StartUi(false);
                }
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        /// <summary>
        /// Visible changed event handler. Starts the toolbar when it is visible and stops it when it is hidden.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event args.</param>
        private void DeskBand_VisibleChanged(object sender, EventArgs e)
        {
            // Showing the band starts the worker and hiding it stops it; StartStop ignores
            // repeated calls with the same value.
            StartStop(Visible);
        }


        /// <summary>
        /// Draws one traffic value with its optional arrow.
        /// </summary>
        private void DrawValue(Graphics g, float x, float y, Brush brush, bool? isDownload, ulong bytes, float fontSize)
        {
            // A font is created for each value at the given size and disposed after drawing.
            using (var font = GetCurrentFont(fontSize))
            {
                string style = BandSM.Get<string>(@"BandArrows", Environment.OSVersion.Version.Major >= 6 ? "Slim" : "Standard", true);
                int arrowWidth = 0;
                // A stored value of true, in any letter case, is drawn like Standard; any other
                // unknown style falls through to the None branch.
                if (style == "Standard" || style.ToLowerInvariant() == "true")
                {
                    // When isDownload is null, no arrow is drawn and arrowWidth stays 0, so the
                    // text columns start further left.
                    if (isDownload != null)
                    {
                        g.DrawImage((bool)isDownload ? downArrow : upArrow, x, y);
                        arrowWidth = downArrow.Width;
                    }
                }
                else if (style == "Slim")
                {
                    if (isDownload != null)
                    {
                        g.DrawImage((bool)isDownload ? downArrowSlim : upArrowSlim, x, y);
                        arrowWidth = downArrowSlim.Width;
                    }
                }
                else
                {
                    // None
                    arrowWidth = downArrow.Width;
                }

                // The number is right-aligned to end at x plus the arrow width plus the width of
                // 999.9 in this font, and the unit with /s starts 2 pixels before that point.
                // ToReadable's text is split at spaces: the first part is the number and the
                // second the unit.
                var xOffset = g.MeasureString(@"999.9", font).Width + arrowWidth;
                var arr = Convertor.ToReadable(bytes, BandSM.Get<bool>("BandShowDecimals", true, true), false).Split(' ');

                g.DrawString(arr[0], font, brush, x + xOffset - g.MeasureString(arr[0], font).Width, y);
                g.DrawString(arr[1] + "/s", font, brush, x + xOffset - 2, y);
            }
        }

        private static Bitmap RemapColor(Bitmap inputImage, Color oldColor, Color newColor)
        {
            // Adds a per-channel difference and clamps the result to the range 0 to 255.
            int ToNewColor(int oldp, int expectedDif)
            {
                int val = (oldp + expectedDif);
                if (val < 0)
                    val = 0;
                if (val > 255)
                    val = 255;
                return val;
            }

            // Each channel of every pixel is shifted by the gap between the two colors and
            // clamped. With old white and new red (255, 255, 0, 0), the differences are 0, 0, -255
            // and -255. A white pixel becomes red, and a gray pixel (255, 128, 128, 128) becomes
            // (255, 128, 0, 0). Alpha is unchanged because its difference is 0.
            var difA = newColor.A - oldColor.A;
            var difR = newColor.R - oldColor.R;
            var difG = newColor.G - oldColor.G;
            var difB = newColor.B - oldColor.B;

            // The new bitmap matches the source size, and the loop below writes every pixel from
            // the source values.
            var noBStreamRemapped = new Bitmap(inputImage.Width, inputImage.Height);
            using (Graphics gRmap = Graphics.FromImage(noBStreamRemapped))
            {
                gRmap.DrawImage(inputImage, 0, 0);
            }

            for (int y = 0; y < noBStreamRemapped.Height; y++)
            {
                for (int x = 0; x < noBStreamRemapped.Width; x++)
                {
                    var pixel = inputImage.GetPixel(x, y);
                    var nA = ToNewColor(pixel.A, difA);
                    var nR = ToNewColor(pixel.R, difR);
                    var nG = ToNewColor(pixel.G, difG);
                    var nB = ToNewColor(pixel.B, difB);
                    noBStreamRemapped.SetPixel(x, y, Color.FromArgb(nA, nR, nG, nB));
                }
            }
            return noBStreamRemapped;
        }

        private void DrawTraffic(Graphics g, Color color)
        {
            // With AutoScale on, the row height is multiplied by the ratio of the screen DPI to
            // 96.
            var autoScale = BandSM.Get("AutoScale", true, true);

            var size = Size;
            var scale = g.DpiX / 96f;

            float fontSize = BandSM.Get("BandFontSize", 9f, true);
            // Bands narrower than 80 pixels use a font one point smaller, and bands narrower than
            // 82 drop the arrows. At 80 or 81 pixels the font is full size but no arrows are
            // drawn.
            if (size.Width < 80) fontSize--;

            var drawArrows = size.Width >= 82;

            bool? arrows = true;
            if (!drawArrows) arrows = (bool?)null;

            // Rows are 15 pixels high on bands taller than 30, otherwise 10 with a 3 pixel upward
            // shift. For a 40 pixel band at 120 DPI with AutoScale: size_ = 18.75, y1 = 20 - 18.75
            // - 0 - 1 = 0.25 and y2 = 20. For a 28 pixel band at 96 DPI: size_ = 10, y1 = 14 - 10
            // - 3 - 1 = 0 and y2 = 11.
            float size_ = size.Height > 30 ? 15 : 10;
            if (autoScale) size_ *= scale;
            var offset = size.Height > 30 ? 0 : 3;

            int padding = 1;

            int x1 = padding;
            float y1 = size.Height / 2f - size_ - offset - 1;

            int x2 = padding;
            float y2 = size.Height / 2f - offset;

            using (var brush = new SolidBrush(color))
            {
                if (!isConnected)
                {
                    using (var fontShadow = new Font(SystemFonts.DefaultFont.Name, fontSize))
                    {
                        g.DrawString(LocalizatorBand.Tr("Connecting...", 2749), fontShadow, brush, Width / 2 - 40, Height / 2 - 7);
                    }
                }
                else if(BandSM.Get("BandReverseOrder", false, true))
                {
                    DrawValue(g, x1, y1, brush, arrows, holder.TrafficDown, fontSize);
                    // Download gets the true arrow flag and upload gets false, or both get null
                    // when arrows are off. Reverse order puts download in the upper row; the
                    // default puts it in the lower one.
                    DrawValue(g, x2, y2, brush, arrows != null ? false : (bool?)null, holder.TrafficUp, fontSize);
                }
                else
                {
                    DrawValue(g, x2, y2, brush, arrows, holder.TrafficDown, fontSize);
                    DrawValue(g, x1, y1, brush, arrows != null ? false : (bool?)null, holder.TrafficUp, fontSize);
                }
            }

            // The VPN icon is placed from the two row positions. In the 40 pixel example, (int)(20
            // + 19.75 / 2) = 29, so DrawVpn gets 14.
            var graphCenter = (int)(y2 + (y2 - y1) / 2);
            DrawVpn(g, graphCenter - 15);
        }

        #region register functions
        /// <summary>
        /// Registers the band object.
        /// </summary>
        /// <param name="t">The type to register.</param>
        [ComRegisterFunction]
        private static void Register(Type t)
        {
            try
            {
                // The key is named by the class GUID in brace form.
                var guidB = t.GUID.ToString("B");
                using (RegistryKey rKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + guidB))
                {
                    // If the key cannot be created, registration stops without writing anything.
                    if (rKey == null) return;
                    //Friendly name of the band object class
                    rKey.SetValue(null, BandName);

                    //Menu Text registry entry
                    rKey.SetValue("MenuText", BandName);

                    //Help Text registry value
                    rKey.SetValue("HelpText", BandName);

                    // Specifies this BandObject is compatible with
                    // Internet Explorer and the Active Desktop
                    var bandSubKey = rKey.CreateSubKey(@"Implemented Categories\{00021492-0000-0000-C000-000000000046}");
                }
            }
            catch (Exception x)
            {
                LogException(x);
            }
        }

        /// <summary>
        /// Unregisters the band object.
        /// </summary>
        /// <param name="t">The type to unregister.</param>
        [ComUnregisterFunction]
        private static void Unregister(Type t)
        {
            try
            {
                var guidB = t.GUID.ToString("B");
                // Deletes the class key tree under CLSID. A missing key throws ArgumentException,
                // which is treated as already unregistered and not logged.
                using (RegistryKey rKey = Registry.ClassesRoot.CreateSubKey(@"CLSID"))
                {
                    rKey?.DeleteSubKeyTree(guidB);
                }
            }
            catch (Exception x)
            {
                if (x is ArgumentException) return;
                LogException(x);
            }
        }
        #endregion

        /// <summary>
        /// WndProc m.
        /// </summary>
        /// <param name="m">Window message.</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // The context-menu message is not passed to the base class; right clicks open the menu
            // through OnMouseClick instead.
            if (m.Msg == WmContextMenu) return;
            base.WndProc(ref m);
        }

        public enum TaskBarEdge
        {
            Bottom,
            Top,
            Left,
            Right
        }

        /// <summary>
        /// Passed by reference to SHAppBarMessage, so the field order and types define the layout
        /// the shell reads and fills and must not be rearranged.
        /// </summary>
        private struct AppBarData
        {
            public readonly int cbSize;
            public readonly IntPtr hWnd;
            public readonly int uCallbackMessage;
            public readonly int uEdge;
            public Rect rc;
            public readonly IntPtr lParam;
        };

        /// <summary>
        /// Screen rectangle filled by the shell; GetTaskBarInfo derives the taskbar thickness from
        /// it.
        /// </summary>
        private struct Rect
        {
            public readonly int left;
            public readonly int top;
            public readonly int right;
            public readonly int bottom;
        };

        /// <summary>
        /// The numeric values come from declaration order, 0 to 3, and are compared with the state
        /// the shell returns.
        /// </summary>
        private enum AbState
        {
            AbsManual,
            AbsAutohide,
            AbsAlwaysontop,
            AbsAutohideandontop
        }

        /// <summary>
        /// Declaration order gives 0 to 3, which are compared with uEdge; reordering would mismatch
        /// the edges.
        /// </summary>
        private enum AbEdge
        {
            AbeLeft,
            AbeTop,
            AbeRight,
            AbeBottom
        }

        /// <summary>
        /// Declaration order gives the message codes sent to the shell: AbmGetstate is 4 and
        /// AbmGettaskbarpos is 5. Reordering changes the codes.
        /// </summary>
        private enum AbMsg
        {
            AbmNew,
            AbmRemove,
            AbmQuerypos,
            AbmSetpos,
            AbmGetstate,
            AbmGettaskbarpos,
            AbmActivate,
            AbmGetautohidebar,
            AbmSetautohidebar,
            AbmWindowposchanged,
            AbmSetstate
        }

        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        private static extern uint SHAppBarMessage(int dwMessage, ref AppBarData pData);
        
        /// <summary>
        /// Two sequential ints filled by GetCursorPos; the implicit conversion lets it be returned
        /// as a System.Drawing.Point.
        /// </summary>
        public struct Point
        {
            public readonly int X;
            public readonly int Y;

            public static implicit operator System.Drawing.Point(Point point)
            {
                return new System.Drawing.Point(point.X, point.Y);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Point lpPoint);

        /// <summary>
        /// Edge and thickness come from the taskbar-position query; auto-hide comes from a second
        /// state query on a fresh structure.
        /// </summary>
        public static void GetTaskBarInfo(out TaskBarEdge taskBarEdge, out int height, out bool autoHide)
        {
            height = 0;
            taskBarEdge = TaskBarEdge.Bottom;

            var appBarData = new AppBarData();

            // The structure is passed zeroed, as built by new. Without shell32 (Mono) there is no
            // taskbar to ask: a bottom one of no height.
            try
            {
                SHAppBarMessage((int)AbMsg.AbmGettaskbarpos, ref appBarData);
            }
            catch (TypeLoadException)
            {
                autoHide = false;
                return;
            }
            // Thickness per edge: bottom uses bottom - top, for example 1080 - 1040 = 40. Top uses
            // bottom alone, which equals the thickness when the bar starts at 0. Left and right
            // use right - left. An unknown edge leaves Bottom and 0.
            switch (appBarData.uEdge)
            {
                case (int)AbEdge.AbeBottom:
                    taskBarEdge = TaskBarEdge.Bottom;
                    height = appBarData.rc.bottom - appBarData.rc.top;
                    break;
                case (int)AbEdge.AbeTop:
                    taskBarEdge = TaskBarEdge.Top;
                    height = appBarData.rc.bottom;
                    break;
                case (int)AbEdge.AbeLeft:
                    taskBarEdge = TaskBarEdge.Left;
                    height = appBarData.rc.right - appBarData.rc.left;
                    break;
                case (int)AbEdge.AbeRight:
                    taskBarEdge = TaskBarEdge.Right;
                    height = appBarData.rc.right - appBarData.rc.left;
                    break;
            }

            appBarData = new AppBarData();
            var ahState = SHAppBarMessage((int)AbMsg.AbmGetstate, ref appBarData);
            // States 1 and 3 include auto-hide and give true; 0, 2 and any other value give false.
            switch (ahState)
            {
                case (int)AbState.AbsManual:
                    autoHide = false;
                    break;
                case (int)AbState.AbsAutohideandontop:
                    autoHide = true;
                    break;
                case (int)AbState.AbsAlwaysontop:
                    autoHide = false;
                    break;
                case (int)AbState.AbsAutohide:
                    autoHide = true;
                    break;
                default:
                    autoHide = false;
                    break;
            }
        }

        /// <summary>
        /// Wired in InitializeComponent but left empty; right clicks are handled in the
        /// OnMouseClick override.
        /// </summary>
        private void DeskBand_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void DeskBand_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // Repaints after the band moves, because the dark path draws the parent's
                // background behind the text.
                Invalidate();
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        private void DrawVpn(Graphics g, int center)
        {
            int size = vpn.Height;

            // IsVpnConnected has three states: true draws the icon, false draws nothing and null
            // blinks the connecting icon.
            if (holder.IsVpnConnected == true)
            {
                g.DrawImage(vpn, new System.Drawing.Point(0, center - size / 2));
            }
            else
            {
                // The blink follows the clock: the connecting icon is drawn only when a paint
                // falls in the first half of a second, so paints about 500 ms apart tend to
                // alternate it.
                if (holder.IsVpnConnected == false) return;
                // NetBalancer didn't send us info about vpn in this cycle.
                if (DateTime.Now.Millisecond < 500)
                {
                    g.DrawImage(vpn_connecting, new System.Drawing.Point(0, center - size / 2));
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                var g = e.Graphics;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                try
                {
                    // A background whose R + G + B is below 30, such as the default black at 0, is
                    // treated as transparent. The parent background is drawn instead of a fill,
                    // with a light overlay while the pointer is over the band.
                    if (backcolor.R + backcolor.G + backcolor.B < 30)
                    {
                        if (visualStyleRender == null) visualStyleRender = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.GroupBox.Normal);
                        visualStyleRender.DrawParentBackground(e.Graphics, e.ClipRectangle, this);

                        if (isMouseOver)
                        {
                            // The overlay is created once at the first hover's clip size and then
                            // reused.
                            if (hotImage == null) hotImage = GetHotImage(e.ClipRectangle.Width, e.ClipRectangle.Height);
                            visualStyleRender.DrawImage(g, e.ClipRectangle, hotImage);
                        }

                        DrawTraffic(g, Textcolor);
                    }
                    else
                    {
                        BackColor = backcolor;
                        base.OnPaintBackground(e);
                        // The remaining steps need a window handle; the message goes to the band's
                        // own window before the fill.
                        if (Handle == IntPtr.Zero) return;
                        NativeMethods.SendMessage(Handle, 0x0414, IntPtr.Zero, IntPtr.Zero);
                        using (var brush = new SolidBrush(backcolor))
                        {
                            e.Graphics.FillRectangle(brush, e.ClipRectangle);
                            DrawTraffic(g, Textcolor);
                        }
                    }
                }
                catch
                {
                    // Any drawing error on the transparent path falls back to the solid-color
                    // path.
                    BackColor = backcolor;
                    base.OnPaintBackground(e);
                    if (Handle == IntPtr.Zero) return;
                    NativeMethods.SendMessage(Handle, 0x0414, IntPtr.Zero, IntPtr.Zero);
                    using (var brush = new SolidBrush(backcolor))
                    {
                        e.Graphics.FillRectangle(brush, e.ClipRectangle);
                        DrawTraffic(g, Textcolor);
                    }
                }
            }
            catch (System.Exception x)
            {
                LogException(x);
            }
        }

        public static System.Drawing.Point GetCursorPosition()
        {
            // Without user32 (Mono) the managed cursor tells it.
            try
            {
                // DllNotFoundException and EntryPointNotFoundException both derive from
                // TypeLoadException, so this catch covers a missing library or entry point.
                GetCursorPos(out var point);
                return point;
            }
            catch (TypeLoadException)
            {
                return Cursor.Position;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DeskBand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DeskBand";
            this.LocationChanged += new System.EventHandler(this.DeskBand_LocationChanged);
            this.VisibleChanged += new System.EventHandler(this.DeskBand_VisibleChanged);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DeskBand_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.DeskBand_MouseDoubleClick);
            this.MouseEnter += new System.EventHandler(this.DeskBand_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.DeskBand_MouseLeave);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Latest data from the link. The worker replaces it on each poll, and the UI thread reads
        /// it when painting and building the menu; it starts as a default instance, so it is not
        /// null before the first poll.
        /// </summary>
        private BrateNix.NetBalancer.DeskBand.Ipc.InfoHolder holder = new BrateNix.NetBalancer.DeskBand.Ipc.InfoHolder();


        /// <summary>
        /// Set on mouse enter and cleared on leave; it drives the hover overlay and the delayed
        /// pop-up check.
        /// </summary>
        private bool isMouseOver;
        private Image hotImage;

        private Image GetHotImage(int x, int y)
        {
            // A white fill at alpha 30, used as the hover highlight over the parent background.
            var bitmap = new Bitmap(x, y);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                var rect = new Rectangle(0, 0, x, y);
                graphics.FillRectangle(new SolidBrush(Color.FromArgb(30, 255, 255, 255)), rect);
            }
            return bitmap;
        }
    }
}
