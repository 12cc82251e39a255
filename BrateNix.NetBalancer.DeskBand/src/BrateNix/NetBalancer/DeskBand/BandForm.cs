/*
 * Draws a borderless, always-on-top panel that shows network traffic: a scrolling up/down chart,
 * the current rates, the top applications, process and connection counts, VPN or sync state, and
 * ping. UpdateData pulls a snapshot through DeskClient, stores it in holder, reshapes its history
 * into the traffic array and invalidates the form. OnPaint, Show and the fade timer all call
 * DrawAnything, which paints every section onto a copy of the background bitmap, rescales it for
 * DPI if needed and passes it to DrawToForm. Hide only stamps MouseOutAt; FormOpacity turns that
 * stamp into a fade, and TimerOnTick really hides the window once the fade is nearly done.
 * Settings come from BandSM and are reloaded whenever the watched registry key changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using BrateNix.NetBalancer.DeskBand.Ipc;
using BrateNix.NetBalancer.DeskBand.Utils;

namespace BrateNix.NetBalancer.DeskBand
{
    public sealed partial class BandForm : TranspaBandForm
    {
        /// <summary>
        /// Both imports are used by Form_MouseMove in the designer half of this partial class,
        /// which runs them while the left button is held and then stores the new Location under the
        /// same BandSM keys that UpdateLocation and UpdateData read back.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// Key under HKEY_CURRENT_USER that MonitorRegistry watches; any change beneath it makes
        /// LoadSettings run again.
        /// </summary>
        private const string RegistryPath = @"Software\BrateNix\NetBalancer\";

        /// <summary>
        /// Compared against each entry of holder.LastSyncResults in DrawSyncs; any value other than
        /// these two is drawn as a red "Timeout".
        /// </summary>
        private const int OkReply = 0;
        private const int ErrorReply = 1;

        /// <summary>
        /// Pixel margin used for two things: the fallback position inset from the screen corner in
        /// UpdateLocation, and the ping badge's offset from the top-left corner.
        /// </summary>
        private const int SyncShiftPx = 10;

        /// <summary>
        /// TrucateLongString draws a name whole only while its measured width is at most
        /// TopAppsNameMaxLen pixels.
        /// </summary>
        private const int TopAppsNameMaxLen = 165;
        private const int ThreeDotsLen = 14;

        private const int DeskFormWidth = 305;
        /// <summary>
        /// DeskFormHeigh sets the client height in InitializeComponent.
        /// </summary>
        private const int DeskFormHeigh = 251;

        /// <summary>
        /// Together with rect at (7, 7) these fix the chart area. FadeStep is both the timer
        /// interval in milliseconds and the divisor in the FormOpacity fade formula.
        /// </summary>
        public const int ChartMaxWidth = 306;
        private const int ChartMaxHeight = 65;
        private const int FadeStep = 30;

        /// <summary>
        /// Pixel size of the background bitmap, which GetDefaultLocation uses to keep the panel on
        /// screen and DrawMax uses to right-align its label.
        /// </summary>
        private Size backSize;

        private Color upColor;
        private Color downColor;

        /// <summary>
        /// Copied from holder by SetTrafficValues so that DrawStats can print them.
        /// </summary>
        private int processes;
        private int online;
        private int connections;

        /// <summary>
        /// Latest snapshot from UpdateData. It stays null until the first call, and each draw
        /// method that reads it returns early while it is null.
        /// </summary>
        private InfoHolder holder;

        /// <summary>
        /// The icons are scaled to 16x16 once here, not on every frame; DrawVpn also uses vpn's
        /// height to centre them.
        /// </summary>
        private readonly Bitmap vpn = BitmapResizer.ResizeImage(Properties.Resources.vpn, 16, 16);
        private readonly Bitmap vpnConnecting = BitmapResizer.ResizeImage(Properties.Resources.vpn_connecting, 16, 16);

        /// <summary>
        /// Chart area, 306x65 at (7, 7). It is the clip region for the graph, the sync markers and
        /// the peak labels.
        /// </summary>
        private Rectangle rect;

        /// <summary>
        /// One sample of history. The constructor takes down before up, the reverse of
        /// SetTrafficValues' parameter order.
        /// </summary>
        private class TrafficElement
        {
            public readonly ulong Up;
            public readonly ulong Down;

            public TrafficElement(ulong down, ulong up)
            {
                Up = up;
                Down = down;
            }
        }

        /// <summary>
        /// Samples in drawing order, after SetTrafficValues has trimmed and reversed them; the last
        /// element is drawn at the chart's right edge.
        /// </summary>
        private TrafficElement[] traffic = new TrafficElement[0];

        /// <summary>
        /// mover steps by 2 on each SetTrafficValues call and wraps to 0 once it reaches mGrid - 2,
        /// so with mGrid = 6 it runs 0, 2, 4, 0.
        /// </summary>
        private readonly long mGrid; // Grid width, in coordinate points
        private long mover;
        private ulong mMaximum;
        private readonly ulong mUpper; // minimum usable value for Maximum

        /// <summary>
        /// The setter raises any value below mUpper up to mUpper, so assigning 0 stores 75;
        /// UpdateMax depends on this floor.
        /// </summary>
        [Description("The upper bound of the range this Tracker is working with.")]
        [Category("Behavior")]
        [DefaultValue(100)]
        private ulong Maximum
        {
            get => mMaximum;
            set => mMaximum = value < mUpper ? mUpper : value;
        }

        /// <summary>
        /// Drives the fade-out. Show enables it and TimerOnTick disables it once the window is
        /// hidden.
        /// </summary>
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Buffers reused by DrawGraph across frames and reallocated only when the number of
        /// samples changes.
        /// </summary>
        private Point[] downPoints;
        private Point[] upPoints;
        private byte[] lines;
        private readonly Pinger pinger = new Pinger();
        /// <summary>
        /// DrawPings pings at most once per second; starting at MinValue makes the very first frame
        /// ping at once.
        /// </summary>
        private DateTime lastPing = DateTime.MinValue;
        /// <summary>
        /// Rate strings already formatted by UpdateData, including the localized "/s" suffix.
        /// </summary>
        private string downRate;
        private string upRate;
        private ulong nowDown;
        private ulong nowUp;

        /// <summary>
        /// Template image that is copied fresh for every frame, so nothing drawn in one frame
        /// carries over to the next.
        /// </summary>
        private readonly Bitmap background;

        /// <summary>
        /// Set while a mouse button is held on the form, so that UpdateData doesn't move the window
        /// back to the saved location in the middle of a drag.
        /// </summary>
        private bool isMouseDown;

        /// <summary>
        /// The whole setup runs inside a try block, so any failure is logged to the event log and
        /// the constructor still returns. The defaults set before LoadSettings remain if the
        /// registry read fails. MonitorRegistry then keeps the settings up to date.
        /// </summary>
        public BandForm()
        {
            try
            {
                InitializeComponent();

                TopMost = true;
                TabStop = false;

                mover = 0;
                traffic = new TrafficElement[0];
                mMaximum = 100;
                mUpper = 75;
                mGrid = 6;
                rect = new Rectangle(7, 7, ChartMaxWidth, ChartMaxHeight);

                background = Properties.Resources.bg;

                backSize = background.Size;

                timer.Tick += TimerOnTick;
                timer.Interval = FadeStep;

                Popup = true;
                ShowSyncs = true;

                upColor = Color.FromArgb(255, 255, 59, 73);
                downColor = Color.FromArgb(255, 0, 255, 255);

                LoadSettings();

                MonitorRegistry();

                // These call this class's own Show and Hide: entering restarts the fade timer at
                // full opacity, and leaving starts the fade.
                MouseEnter += (_, _) => Show();
                MouseLeave += (_, _) =>
                {
                    // With KeepVisible set, the panel stays up after the pointer leaves, because
                    // Hide is never called and so no fade starts.
                    if (!BandSM.Get("KeepVisible", false, true))
                    {
                        Hide();
                    }
                };
                MouseMove += Form_MouseMove;
                MouseDown += (_, _) => isMouseDown = true;
                MouseUp += (_, _) => isMouseDown = false;
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// Bars take one pixel per sample and the line graph two, so the graph needs only half as
        /// many samples to fill the width: 306 samples against 153.
        /// </summary>
        private int TrafficGraphLength => MiniGraphBars ? rect.Width : rect.Width / 2;

        /// <summary>
        /// The monitor lives as long as the form: it starts here and is stopped in the Closing
        /// handler.
        /// </summary>
        private void MonitorRegistry()
        {
            var monitor = new RegistryMonitor(RegistryHive.CurrentUser, RegistryPath);

            monitor.RegChanged += (a, e) =>
            {
                LoadSettings();
            };
            monitor.Start();

            Closing += (a, e) =>
            {
                monitor.Stop();
            };
        }

        /// <summary>
        /// ResetCache runs first so that the Get calls below read fresh values. If an exception
        /// occurs, only ShowSyncs and the two colours are reset; Popup, MiniGraphBars and
        /// NormalizeMiniGraph keep whatever they held before.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                BandSM.ResetCache();

                upColor = BandSM.Get("TrayUpColor", Color.FromArgb(255, 255, 59, 73), true);
                downColor = BandSM.Get("TrayDownColor", Color.FromArgb(255, 0, 255, 255), true);
                Popup = BandSM.Get("PopupBandForm", true, true);
                ShowSyncs = BandSM.Get("TrafficChartSyncs", true, true);
                MiniGraphBars = BandSM.Get("MiniGraphBars", true, true);
                NormalizeMiniGraph = BandSM.Get("NormalizeMiniGraph", false, true);
            }
            catch (Exception) // registry not found
            {
                ShowSyncs = true;
                upColor = Color.FromArgb(255, 255, 59, 73);
                downColor = Color.FromArgb(255, 0, 255, 255);
            }
        }

        public bool Popup { get; private set; }

        public bool ShowSyncs { get; private set; }

        public bool MiniGraphBars { get; private set; }

        public bool NormalizeMiniGraph { get; private set; }

        /// <summary>
        /// FormOpacity and DrawToForm compare these two stamps: while MouseInAt is not older than
        /// MouseOutAt, the form is drawn fully opaque.
        /// </summary>
        private DateTime MouseInAt { get; set; }

        private DateTime MouseOutAt { get; set; }

        /// <summary>
        /// Stamping MouseInAt makes FormOpacity return 1 and cancels any fade in progress. Drawing
        /// before base.Show means the first visible frame is already current.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("BandForm.Show()");
            UpdateLocation();

            MouseInAt = DateTime.Now;
            timer.Enabled = true;

            DrawAnything();
            base.Show();
        }

        /// <summary>
        /// Uses the saved position if its top-left point lies on some screen. Otherwise it falls
        /// back to the bottom-right of the current screen's working area, inset by SyncShiftPx; for
        /// example, a 1920x1040 working area and a 301x251 form give (1609, 779).
        /// </summary>
        private void UpdateLocation()
        {
            var defaultLoc = GetDefaultLocation();
            var savedLoc = new Point(
                BandSM.Get("BandFormLocationX", defaultLoc.X, true),
                BandSM.Get("BandFormLocationY", defaultLoc.Y, true)
            );
            if (!IsOnAnyScreen(savedLoc))
            {
                var currentScreen = Screen.FromControl(this);
                Location = new Point(
                    currentScreen.WorkingArea.Width - Width - SyncShiftPx,
                    currentScreen.WorkingArea.Height - Height - SyncShiftPx
                );
            }
            else
            {
                Location = savedLoc;
            }
        }

        /// <summary>
        /// Picks a corner next to the taskbar with a 5-pixel margin from the primary working area,
        /// and adds the taskbar size when it auto-hides. For example, with a bottom taskbar that
        /// doesn't auto-hide, a 1040-pixel working height and a 251-pixel-high background, y = 1040
        /// - 251 - 5 - 40 = 744. An edge that matches no case gives (0, 0).
        /// </summary>
        private Point GetDefaultLocation()
        {
            DeskBand.GetTaskBarInfo(out var edge, out var size, out var autohide);
            var x = 0;
            var y = 0;
            switch (edge)
            {
                case DeskBand.TaskBarEdge.Left:
                    x = autohide ? size + 5 : 5;
                    y = Screen.PrimaryScreen.WorkingArea.Height - backSize.Height - 5;
                    break;
                case DeskBand.TaskBarEdge.Right:
                    x = autohide
                        ? Screen.PrimaryScreen.WorkingArea.Width - backSize.Width - size
                        : Screen.PrimaryScreen.WorkingArea.Width - backSize.Width - 5;
                    y = Screen.PrimaryScreen.WorkingArea.Height - backSize.Height - 5;
                    break;
                case DeskBand.TaskBarEdge.Top:
                    x = Screen.PrimaryScreen.WorkingArea.Width - backSize.Width - 5;
                    y = autohide ? size + 5 : 5;
                    break;
                case DeskBand.TaskBarEdge.Bottom:
                    x = Screen.PrimaryScreen.WorkingArea.Width - backSize.Width - 5;
                    y = autohide
                        ? Screen.PrimaryScreen.WorkingArea.Height - backSize.Height - size - 20
                        : Screen.PrimaryScreen.WorkingArea.Height - backSize.Height - 5 - 40;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Only the single point is tested against each screen's full bounds, not the working area,
        /// so a window whose corner is just on screen still counts as visible.
        /// </summary>
        private bool IsOnAnyScreen(Point location)
        {
            return Screen.AllScreens.Any(screen => screen.Bounds.Contains(location));
        }

        /// <summary>
        /// This hides the base Hide instead of overriding it, so a call made through a Form-typed
        /// reference goes straight to Form.Hide and skips the fade.
        /// </summary>
        public new void Hide()
        {
            Console.WriteLine("BandForm.Hide()");
            MouseOutAt = DateTime.Now;
        }

        /// <summary>
        /// Returns 1 while the pointer is inside and for 0.5 s after it leaves, then falls by 0.2
        /// every FadeStep milliseconds. For example, 60 ms after the grace period it is 1 - 0.2 *
        /// 60 / 30 = 0.6, and it reaches 0 at 150 ms, that is 650 ms after leaving. Results outside
        /// 0..1 are clamped.
        /// </summary>
        private float FormOpacity
        {
            get
            {
                if (MouseInAt >= MouseOutAt)
                {
                    return 1;
                }

                if (DateTime.Now < MouseOutAt.AddSeconds(0.5))
                {
                    return 1;
                }

                var delta = (DateTime.Now - MouseOutAt.AddSeconds(0.5)).TotalMilliseconds;

                var opacity = (float)(1 - 0.2 * delta / FadeStep);

                if (0 <= opacity && opacity <= 1)
                {
                    return opacity;
                }

                return
                    opacity < 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Once opacity drops below 0.1 (135 ms into the fade), the window is really hidden and the
        /// timer stops. Between that point and 0.9, each tick redraws so that every frame is more
        /// transparent. While opacity is 1 the timer draws nothing.
        /// </summary>
        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            if (!Visible)
            {
                return;
            }

            if (FormOpacity < 0.1)
            {
                base.Hide();
                timer.Enabled = false;
            }
            else if ((FormOpacity > 0) && (FormOpacity <= 0.9))
            {
                DrawAnything();
            }
        }

        /// <summary>
        /// The event source is created the first time it is needed. Any failure while logging is
        /// written to the console instead, so calling this never throws.
        /// </summary>
        private static void LogException(Exception exception)
        {
            try
            {
                if (!EventLog.SourceExists("NetBalancer Toolbar"))
                {
                    EventLog.CreateEventSource("NetBalancer Toolbar", "Application");
                }

                EventLog.WriteEntry("NetBalancer Toolbar", "Deskband exception: " + exception,
                    EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Formats the current rates, rebuilds the chart history, and then, unless a drag is in
        /// progress, moves the window to the saved location whenever that differs from the current
        /// one and is on a screen. Only the Location change is passed through Invoke. Invalidate
        /// then queues OnPaint, which redraws.
        /// </summary>
        public void UpdateData()
        {
            holder = DeskClient.GetLink().GetHolder(null);
            nowDown = holder.TrafficDown;
            nowUp = holder.TrafficUp;
            var readableDownRate = holder.TrafficDown.ToReadable() + LocalizatorBand.Tr("/s", 41);
            var readableUpRate = holder.TrafficUp.ToReadable() + LocalizatorBand.Tr("/s", 41);
            downRate = readableDownRate;
            upRate = readableUpRate;

            SetTrafficValues(
                holder.TrafficUpHistory,
                holder.TrafficDownHistory,
                holder.ProcessesCount,
                holder.OnlineProcessesCount,
                holder.Connections
            );

            if (!isMouseDown)
            {
                var defaultLoc = GetDefaultLocation();
                var savedLoc = new Point(
                    BandSM.Get("BandFormLocationX", defaultLoc.X, true),
                    BandSM.Get("BandFormLocationY", defaultLoc.Y, true)
                );
                if (Location != savedLoc && IsOnAnyScreen(savedLoc))
                {
                    Invoke(new BandAction(() => { Location = savedLoc; }));
                }
            }

            Invalidate();
        }

        /// <summary>
        /// When NormalizeMiniGraph is set, the holder's arrays are smoothed in place. The first
        /// TrafficGraphLength samples are then kept and reversed, so history index 0 ends up at the
        /// chart's right edge. trafficUp must be at least as long as trafficDown, because both are
        /// read with the same index.
        /// </summary>
        private void SetTrafficValues(
                ulong[] trafficUp, ulong[] trafficDown,
                int processesCount, int onlineProcessesCount, int conns
                )
        {
            if (mover >= (mGrid - 2))
            {
                mover = 0;
            }
            else
            {
                mover += 2;
            }

            this.processes = processesCount;
            this.online = onlineProcessesCount;
            this.connections = conns;

            if (NormalizeMiniGraph)
            {
                // Five-sample moving average. Working forward means entries i+1..i+4 still hold
                // their original values when entry i is rewritten; for example,
                // [10,20,30,40,50,60] starts with (10+20+30+40+50)/5 = 30, then 40. The last four
                // entries stay unsmoothed.
                for (var i = 0; i < trafficDown.Length - 4; i++)
                {
                    trafficDown[i] = (
                        trafficDown[i] + trafficDown[i + 1] + trafficDown[i + 2]
                        + trafficDown[i + 3] + trafficDown[i + 4]
                    ) / 5;
                    trafficUp[i] = (
                        trafficUp[i] + trafficUp[i + 1] + trafficUp[i + 2]
                        + trafficUp[i + 3] + trafficUp[i + 4]
                    ) / 5;
                }
            }

            var minLength = Math.Min(TrafficGraphLength, trafficDown.Length);
            var newTraffic = new TrafficElement[minLength];

            for (var i = 0; i < newTraffic.Length; i++)
            {
                newTraffic[i] = new TrafficElement(trafficDown[i], trafficUp[i]);
            }

            traffic = newTraffic;
            Array.Reverse(traffic);
        }

        /// <summary>
        /// Rounds up to a readable chart ceiling. First it finds the power of 1000 whose
        /// thousandfold is at least the input, then raises a multiplier by 1 up to 10, by 10 up to
        /// 100, then by 100. For example, 2,500,000 gives degree 1,000,000 and multiplier 3, so
        /// 3,000,000; 15,000,000 goes 10 then 20, giving 20,000,000; and 75 gives 1,000. An input
        /// of 0 returns 0.
        /// </summary>
        private static ulong GetBiggestRound(ulong maximum)
        {
            ulong degree = 1000;
            while (degree * 1000 < maximum)
            {
                degree *= 1000;
            }

            ulong mult = 0;
            while (mult * degree < maximum)
            {
                if (mult < 10)
                {
                    mult++;
                }
                else if (mult < 100)
                {
                    mult += 10;
                }
                else
                {
                    mult += 100;
                }
            }

            return mult * degree;
        }

        /// <summary>
        /// Assigning 0 actually stores 75 through the setter's floor, and rounding 75 or more
        /// always gives at least 1,000, so Maximum is never zero once this has run. The draw
        /// methods divide by it.
        /// </summary>
        private void UpdateMax()
        {
            Maximum = 0;
            foreach (var cur in traffic)
            {
                if (cur != null)
                {
                    Maximum = Math.Max(
                        Math.Max(cur.Up, cur.Down),
                        Maximum
                    );
                }
            }

            Maximum = GetBiggestRound(Maximum);
        }

        /// <summary>
        /// Position and value of the highest down and up samples. Because the comparisons use
        /// &gt;=, a tie goes to the later, right-hand sample. A value of 0 means DrawPeaksAt draws
        /// no label.
        /// </summary>
        private class TrafficPeak
        {
            public int DownX;
            public int DownY;
            public int UpX;
            public int UpY;
            public ulong DownVal;
            public ulong UpVal;
        }

        /// <summary>
        /// Необходимо для 4К мониторов, на которых разрешение экрана может меняться
        /// </summary>
        public static class ScreenDpi
        {
            /// <summary>
            /// Gives a device context for the whole window, which IsChanged reads DPI from and then
            /// releases.
            /// </summary>
            [DllImport("user32.dll")]
            private static extern nint GetWindowDC(nint hWnd);

            /// <summary>
            /// Reports the window's current horizontal and vertical DPI. When user32 can't be
            /// loaded it reports 96 for both, and the device context is released in finally even if
            /// creating the Graphics fails.
            /// </summary>
            public static void IsChanged(nint handle, out float dx, out float dy)
            {
                nint dc;
                try
                {
                    dc = GetWindowDC(handle);
                }
                catch (TypeLoadException)
                {
                    // no user32 (Mono): the screen's own resolution
                    dx = dy = 96;
                    return;
                }
                try
                {
                    using var g = Graphics.FromHdc(dc);
                    dx = g.DpiX;
                    dy = g.DpiY;
                }
                finally
                {
                    Win32.ReleaseDC(handle, dc);
                }
            }

            /// <summary>
            /// Horizontal DPI divided by 96, so 144 DPI gives 1.5.
            /// </summary>
            public static float DpiRate(nint handle)
            {
                IsChanged(handle, out var dx, out var dy);
                return dx / 96;
            }
        }

        /// <summary>
        /// Null, empty or undecodable bytes all produce a blank 16x16 bitmap. Otherwise a 16x16
        /// copy is made, so the stream and the decoded image can be disposed before returning.
        /// </summary>
        private static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            try
            {
                if (byteArrayIn == null || byteArrayIn.Length == 0)
                {
                    return new Bitmap(16, 16);
                }

                using var ms = new System.IO.MemoryStream(byteArrayIn);

                using var returnImage = Image.FromStream(ms);
                return new Bitmap(returnImage, 16, 16);
            }
            catch (Exception exception)
            {
                LogException(exception);
            }

            return new Bitmap(16, 16);
        }

        // ReSharper disable once ParameterTypeCanBeEnumerable.Local
        private static void TrucateLongString(Graphics g, Font font, Brush brush, string text, int x, int y)
        {
            // Text that is short enough is drawn inside a layout rectangle. Longer text is cut to
            // the share of characters that fits in 151 pixels and ends with "..."; for example, 60
            // characters measuring 300 px keep 60 * 151 / 300 = 30 characters. y is the row offset
            // added to 92.5. Text that measures zero width is not drawn.
            var strSize = g.MeasureString(text, font);

            if (strSize.Width <= 0)
            {
                return;
            }
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (strSize.Width <= TopAppsNameMaxLen)
            {
                g.DrawString(text, font, brush,
                    new RectangleF(x, 92.5f + y, 305, 251));
                return;
            }

            var spareLength = (int)(text.Length * 151 / strSize.Width);
            var str = text.Substring(0, spareLength);
            str += "...";
            g.DrawString(str, font, brush, x, 92.5f + y);
        }

        /// <summary>
        /// Clips to the chart plus 5 pixels below it. The label flips to the left of the point when
        /// it would pass rect.Width, and otherwise moves 2 pixels right; when it would pass
        /// rect.Height it moves above the point. The leading space in the string pads the text
        /// inside the optional rounded background.
        /// </summary>
        private void DrawPeak(Graphics g, Font font, Color color, ulong value, float x, float y)
        {
            var txt = value.ToReadable();

            g.SetClip(new Rectangle(rect.X, rect.Y, rect.Width, rect.Height + 5));

            var txtWidth = g.MeasureString(txt, font).Width + 8;
            if (x + txtWidth > rect.Width)
            {
                x -= txtWidth - 3;
            }
            else
            {
                x += 2;
            }

            var txtHeight = g.MeasureString(txt, font).Height;
            if (y + txtHeight > rect.Height)
            {
                y -= txtHeight + 3;
            }

            if (BandSM.Get("TrayPeaksBackground", true, true))
            {
                var width = g.MeasureString(txt, font).Width;

                DrawRoundedRectangle(
                    g,
                    new Rectangle((int)x, (int)y, (int)width, 13),
                    5
                );
            }

            using (var brush = new SolidBrush(color))
            {
                g.DrawString(" " + txt, font, brush, x, y);
            }
            g.ResetClip();
        }

        /// <summary>
        /// Each corner arc sits in a box cornerRadius wide, and CloseAllFigures joins the arcs with
        /// straight edges. The fill and outline use the configured colour at alpha 150, which keeps
        /// text behind it partly visible.
        /// </summary>
        private void DrawRoundedRectangle(Graphics g, Rectangle bounds, int cornerRadius)
        {
            var path = new GraphicsPath();
            path.AddArc(bounds.X, bounds.Y, cornerRadius, cornerRadius, 180, 90);
            path.AddArc(bounds.X + bounds.Width - cornerRadius, bounds.Y, cornerRadius, cornerRadius, 270, 90);
            path.AddArc(bounds.X + bounds.Width - cornerRadius, bounds.Y + bounds.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
            path.AddArc(bounds.X, bounds.Y + bounds.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
            path.CloseAllFigures();

            var color = Color.FromArgb(150, BandSM.Get("TrayPeaksBackgroundColor", Color.FromArgb(0, 0, 0), true));

            using var pen = new Pen(color);
            using var solidBrush = new SolidBrush(color);
            pen.EndCap = pen.StartCap = LineCap.Round;
            g.FillPath(solidBrush, path);
            g.DrawPath(pen, path);
        }

        /// <summary>
        /// Both label boxes use the download text's width and the upload text's height. If they
        /// overlap, the left-hand label moves left by its own width plus 1; for example, down at
        /// x=100 and up at x=110 with width 40 moves down to 59. When the two X values are equal,
        /// the up label moves. Only X values are written back.
        /// </summary>
        private static void PeaksDisplacement(
            Graphics g, Font font,
            ulong download, ulong upload,
            ref int dx, int dy,
            ref int ux, int uy
        )
        {
            var width = (int)g.MeasureString(download.ToReadable(), font).Width;
            var height = (int)g.MeasureString(upload.ToReadable(), font).Height;
            var downRect = new Rectangle(dx, dy, width, height);
            var upRect = new Rectangle(ux, uy, width, height);
            var intersection = IsOverlappedRect(downRect, upRect);
            if (intersection.IsEmpty)
            {
                return;
            }

            if (downRect.X < upRect.X)
            {
                downRect.X -= downRect.Width + 1;
            }
            else
            {
                upRect.X -= upRect.Width + 1;
            }

            dx = downRect.X;
            ux = upRect.X;
        }

        /// <summary>
        /// Rectangle.Intersect returns Rectangle.Empty when the two don't overlap, which is what
        /// PeaksDisplacement checks for.
        /// </summary>
        private static Rectangle IsOverlappedRect(Rectangle first, Rectangle second)
        {
            return Rectangle.Intersect(first, second);
        }

        /// <summary>
        /// X position of a sync marker: 316 minus how long ago it happened. DrawSyncs doubles the
        /// seconds in graph mode, so 30 s ago becomes 316 - 60 = 256.
        /// </summary>
        private static double SyncStep(double step)
        {
            return 316 - step;
        }

        /// <summary>
        /// Current rates are drawn as thin horizontal bars up to 145 px long, scaled against the
        /// larger of the two rates and Maximum; for example, 250,000 against 1,000,000 gives 36 px.
        /// DrawAnything calls this before UpdateMax, so Maximum here is still the previous frame's
        /// value.
        /// </summary>
        private void DrawDownUpBars(Graphics g)
        {
            using var downPen = new Pen(downColor, 1.6f);
            using var upPen = new Pen(upColor, 1.6f);
            var maxTraffic = Math.Max(Math.Max(nowDown, nowUp), Maximum);
            var downPosY = (int)(145d * nowDown / maxTraffic);
            var upPosY = (int)(145d * nowUp / maxTraffic);
            g.FillRectangle(downPen.Brush, 7, -1 + ChartMaxHeight + 10, downPosY, 1.5f);
            g.FillRectangle(upPen.Brush, 162, -1 + ChartMaxHeight + 10, upPosY, 1.5f);
        }

        /// <summary>
        /// Positions depend on the form's size: with the designer height of 251, y = 125 - 42 = 83.
        /// </summary>
        private void DrawTopLine(Graphics g, Font font)
        {
            using var brush = new SolidBrush(Color.FromArgb(60, 60, 60));
            g.DrawString(LocalizatorBand.Tr("Down", 74), font, brush, Width - 130, Height / 2 - 42, new StringFormat());
            g.DrawString(LocalizatorBand.Tr("Up", 76), font, brush, Width - 55, Height / 2 - 42, new StringFormat());
        }

        /// <summary>
        /// Rows start at y 104.5 and are 22 px apart. The loop count comes from the icon array, and
        /// the name, PID and traffic arrays are read with the same index. An exception in any row
        /// is logged and ends the remaining rows. A PID appears in brackets only when the names and
        /// PIDs arrays are the same length and the PID is nonzero.
        /// </summary>
        private void DrawTrafficTopApps(Graphics g, Font font, Font boldFont)
        {
            try
            {
                using var blackBrush = new SolidBrush(Color.FromArgb(60, 60, 60));
                var offsetY = 12;
                g.DrawString(LocalizatorBand.Tr("Top apps", 1418), boldFont,
                    blackBrush, 10, 70.5f + offsetY);

                if (holder == null)
                {
                    return;
                }

                if (holder.TopAppsIcons == null || holder.TopAppsNames == null || holder.TopAppsUpTraffic == null || holder.TopAppsDownTraffic == null)
                {
                    return;
                }

                for (var i = 0; i < holder.TopAppsIcons.Length; i++)
                {
                    if (i > holder.TopAppsIcons.Length) // extra check of index
                    {
                        return;
                    }

                    if (holder.TopAppsIcons[i] != null)
                    {
                        using var bmp = (Bitmap)ByteArrayToImage(holder.TopAppsIcons[i]);
                        g.DrawImage(
                            bmp,
                            15,
                            (int)(92.5f + offsetY),
                            new RectangleF(0, 0, 16, 16),
                            GraphicsUnit.Pixel
                        );
                    }

                    if (holder.TopAppsNames[i] != null)
                    {
                        var pidStr = string.Empty;
                        if (holder.TopAppsNames.Length == holder.TopAppsPids.Length)
                        {
                            pidStr = holder.TopAppsPids[i] != 0 ? "[" + holder.TopAppsPids[i].ToString(CultureInfo.InvariantCulture) + "]" : "";
                        }
                        TrucateLongString(g, font, blackBrush, holder.TopAppsNames[i] + " " + pidStr, 33, offsetY);
                    }

                    // The readable value is split at its space: the number is right-aligned to the
                    // column edge and the unit plus "/s" is left-aligned from it. A value with no
                    // space is not drawn.
                    var downStr = holder.TopAppsDownTraffic[i].ToReadable().Split(' ');
                    if (downStr.Length > 1)
                    {
                        var number = g.MeasureString(downStr[0], font);
                        g.DrawString(downStr[0], font, blackBrush, 213.5f - number.Width, 92.5f + offsetY);
                        g.DrawString(downStr[1] + LocalizatorBand.Tr("/s", 41), font, blackBrush, 213.5f, 92.5f + offsetY);
                    }

                    var upStr = holder.TopAppsUpTraffic[i].ToReadable().Split(' ');
                    if (upStr.Length > 1)
                    {
                        var number = g.MeasureString(upStr[0], font);
                        g.DrawString(upStr[0], font, blackBrush, 280.6f - number.Width, 92.5f + offsetY);
                        g.DrawString(upStr[1] + LocalizatorBand.Tr("/s", 41), font, blackBrush, 280.6f, 92.5f + offsetY);
                    }

                    offsetY += 22;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// Two rows at y 174 and 194. The counts come from the fields SetTrafficValues filled in,
        /// the totals straight from holder, and Total is up plus down.
        /// </summary>
        private void DrawStats(Graphics g, Font font)
        {
            if (holder == null)
            {
                return;
            }

            try
            {
                using var brush = new SolidBrush(Color.FromArgb(60, 60, 60));
                g.DrawString(string.Format(LocalizatorBand.Tr("Processes: {0}", 2752), processes), font, brush, 10, 174);
                g.DrawString(string.Format(LocalizatorBand.Tr("Online: {0}", 2753), online), font, brush, 112, 174);
                g.DrawString(string.Format(LocalizatorBand.Tr("Connections: {0}", 2754), connections), font, brush, 200, 174);
                g.DrawString(string.Format(LocalizatorBand.Tr("Down: {0}", 2755), holder.TotalDown.ToReadable(true, true)), font, brush, 10, 194);
                g.DrawString(string.Format(LocalizatorBand.Tr("Up: {0}", 2756), holder.TotalUp.ToReadable(true, true)), font, brush, 112, 194);
                g.DrawString(string.Format(LocalizatorBand.Tr("Total: {0}", 2757), (holder.TotalUp + holder.TotalDown).ToReadable(true, true)), font, brush, 200, 194);
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// The rates stay null until the first UpdateData, and are drawn as empty text until then.
        /// </summary>
        private void DrawDownUpText(Graphics g, Font font)
        {
            try
            {
                using var brush = new SolidBrush(BandSM.Get("TrayDownUpRatesColorLight", Color.FromArgb(60, 60, 60), true));
                const int y = 223;
                g.DrawString(downRate ?? "", font, brush, 35, y);
                g.DrawString(upRate ?? "", font, brush, 148, y);
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// The icon is centred on y 35, so a 16-px icon sits at 27. A connected VPN is drawn on
        /// every frame. When IsVpnConnected is null it is drawn only during the first half of each
        /// second, so frames drawn in the two halves alternate. False draws nothing.
        /// </summary>
        private void DrawVpn(Graphics g, Font font)
        {
            if (holder == null)
            {
                return;
            }

            int originalIconHeight = this.vpn.Height;
            var yOffset = 35 - (originalIconHeight / 2);
            using var brush = new SolidBrush(Color.WhiteSmoke);

            const int x = 7;

            if (holder.IsVpnConnected == true)
            {
                g.DrawImage(this.vpn, new Point(x, yOffset));
                g.DrawString(holder.VpnServer + " vpn", font, brush, this.vpn.Width + (x + 2), yOffset);
            }
            else if (holder.IsVpnConnected == null && DateTime.Now.Millisecond < 500)
            {
                g.DrawImage(this.vpnConnecting, new Point(x, yOffset));
                g.DrawString(holder.VpnServer + " vpn", font, brush, this.vpn.Width + (x + 2), yOffset);
            }
        }

        /// <summary>
        /// Precedence is VPN on, then sync on, then "VPN: OFF". A null IsVpnConnected counts as off
        /// here.
        /// </summary>
        private void DrawSyncOnOff(Graphics g, Font font)
        {
            try
            {
                if (holder == null)
                {
                    return;
                }

                using var brush = new SolidBrush(Color.FromArgb(60, 60, 60));
                using var brushGreen = new SolidBrush(Color.FromArgb(0, 150, 65));
                using var brushRed = new SolidBrush(Color.FromArgb(174, 0, 0));
                var vpn = holder.IsVpnConnected ?? false;
                var sync = holder.IsSync;

                const int x = 250;
                const int oY = 223;

                if (vpn)
                {
                    g.DrawString("VPN:", font, brush, x, oY);
                    g.DrawString("ON", font, brushGreen, x + 30, oY);
                }
                else if (sync)
                {
                    g.DrawString("Sync:", font, brush, x, oY);
                    g.DrawString("ON", font, brushGreen, x + 35, oY);
                }
                else
                {
                    g.DrawString("VPN:", font, brush, x, oY);
                    g.DrawString("OFF", font, brushRed, x + 30, oY);
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// The label ends 20 px from the background's right edge, in the download colour.
        /// </summary>
        private void DrawMax(Graphics g, Font font)
        {
            try
            {
                using var brush = new SolidBrush(downColor);
                var str = Maximum.ToReadable() + LocalizatorBand.Tr("/s", 41);
                var x = (int)(backSize.Width - g.MeasureString(str, font).Width - 20);
                g.DrawString(str, font, brush, x, 10);
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// With no snapshot yet it returns an all-zero peak, so DrawPeaksAt draws no labels. The
        /// pens are disposed once the chosen drawer returns.
        /// </summary>
        private TrafficPeak DrawChart(Graphics g)
        {
            if (holder == null)
            {
                return new TrafficPeak();
            }

            using var downPen = new Pen(downColor, 1.6f);
            using var upPen = new Pen(upColor, 1.6f);

            return MiniGraphBars
                ? DrawBars(g, upPen, downPen)
                : DrawGraph(g, upPen, downPen);
        }

        /// <summary>
        /// Each sample is a 1-px column, right-aligned so that the last sample lands at xRight - 1.
        /// A value's top is rect.Height * (Maximum - value) / Maximum + rect.Y; for example,
        /// Maximum 1,000 and value 250 give 48.75, rounded to 49, plus 7 = 56. Down is drawn first,
        /// then up, then the shared part in orange from the lower of the two tops down to yBottom.
        /// </summary>
        private TrafficPeak DrawBars(Graphics g, Pen upPen, Pen downPen)
        {
            g.SmoothingMode = SmoothingMode.None;
            var yBottom = rect.Y + rect.Height + 1;
            var xRight = rect.X + rect.Width;
            var length = traffic.Length;
            var i = 0;

            var result = new TrafficPeak();
            foreach (var cur in traffic)
            {
                var x = xRight - (length - i);
                var downY = (int)Math.Round((double)(rect.Height * (long)(Maximum - cur.Down)) / Maximum) + rect.Y;
                g.FillRectangle(downPen.Brush, x, downY, 1, yBottom - downY);

                var upY = (int)Math.Round((double)(rect.Height * (long)(Maximum - cur.Up)) / Maximum) + rect.Y;
                g.FillRectangle(upPen.Brush, x, upY, 1, yBottom - upY);

                var middlePen = new Pen(Color.FromArgb(255, 185, 45));
                // the area of intersection of upload and download lines should be middle colored
                var middleY = Math.Max(upY, downY);
                g.FillRectangle(middlePen.Brush, x, middleY, 1, yBottom - middleY);

                if (cur.Down >= result.DownVal)
                {
                    result.DownX = x;
                    result.DownY = downY;
                    result.DownVal = cur.Down;
                }

                if (cur.Up >= result.UpVal)
                {
                    result.UpX = x;
                    result.UpY = upY;
                    result.UpVal = cur.Up;
                }
                i++;
            }

            return result;
        }

        /// <summary>
        /// Each sample is a point 2 px apart, ending at the right edge and drawn one pixel higher
        /// than the bars. Every type byte is 1, which GraphicsPath treats as a line point. The up
        /// path is drawn before the down path, so down lies on top.
        /// </summary>
        private TrafficPeak DrawGraph(Graphics g, Pen upPen, Pen downPen)
        {
            var arrayLength = traffic.Length;
            if (downPoints == null || downPoints.Length != arrayLength)
            {
                downPoints = new Point[arrayLength];
                upPoints = new Point[arrayLength];
                lines = new byte[arrayLength];
            }

            var result = new TrafficPeak();
            if (arrayLength == 0)
            {
                return result;
            }

            var i = 0;
            foreach (var cur in traffic)
            {
                var x = rect.X + rect.Width - 2 * (arrayLength - i);
                var downY = (int)Math.Round((double)(rect.Height * (long)(Maximum - cur.Down)) / Maximum) + rect.Y - 1;
                var upY = (int)Math.Round((double)(rect.Height * (long)(Maximum - cur.Up)) / Maximum) + rect.Y - 1;
                downPoints[i] = new Point(x, downY);
                upPoints[i] = new Point(x, upY);
                lines[i] = 1;

                if (cur.Down >= result.DownVal)
                {
                    result.DownX = x;
                    result.DownY = downY;
                    result.DownVal = cur.Down;
                }

                if (cur.Up >= result.UpVal)
                {
                    result.UpX = x;
                    result.UpY = upY;
                    result.UpVal = cur.Up;
                }
                i++;
            }

            using var downGraph = new GraphicsPath(downPoints, lines);
            using var upGraph = new GraphicsPath(upPoints, lines);
            g.SetClip(rect);
            g.DrawPath(upPen, upGraph);
            g.DrawPath(downPen, downGraph);
            g.ResetClip();

            return result;
        }

        /// <summary>
        /// Each sync time from LastSyncs is paired with the LastSyncResults entry at the same
        /// index, which sets its colour and label. A marker is a vertical line from y 25 to 70 with
        /// the status and the time beside it. Markers old enough that SyncStep gives zero or less
        /// are skipped, and everything is clipped to the chart.
        /// </summary>
        private void DrawSyncs(Graphics g, Font font)
        {
            try
            {
                if (holder == null)
                {
                    return;
                }

                if (holder.LastSyncs == null || holder.LastSyncs.Length == 0)
                {
                    return;
                }

                using var brush = new Pen(Color.White);
                g.SetClip(rect);

                for (var i = 0; i < holder.LastSyncs.Length; i++)
                {
                    string text;

                    switch (holder.LastSyncResults[i])
                    {
                        case OkReply:
                            brush.Color = Color.GreenYellow;
                            text = "Sync";
                            break;
                        case ErrorReply:
                            brush.Color = Color.Red;
                            text = "Error";
                            break;
                        default:
                            brush.Color = Color.Red;
                            text = "Timeout";
                            break;
                    }

                    var time = holder.LastSyncs[i];

                    var x = MiniGraphBars
                        ? SyncStep((DateTime.Now - time).TotalSeconds)
                        : SyncStep((DateTime.Now - time).TotalSeconds * 2);
                    if (x <= 0)
                    {
                        continue;
                    }

                    g.DrawLine(brush, (int)x, 25, (int)x, ChartMaxHeight + 5);
                    g.DrawString(text, font, brush.Brush, (int)x, 25);
                    g.DrawString($"{time:HH:mm:ss}", font, brush.Brush, (int)x, 37);
                }
                g.ResetClip();
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// Labels are nudged apart horizontally before drawing, and a zero value skips its label.
        /// </summary>
        private void DrawPeaksAt(Graphics g, Font font, TrafficPeak peaks)
        {
            var downX = peaks.DownX;
            var downY = peaks.DownY;

            var upX = peaks.UpX;
            var upY = peaks.UpY;

            var downVal = peaks.DownVal;
            var upVal = peaks.UpVal;

            PeaksDisplacement(g, font, downVal, upVal, ref downX, downY, ref upX, upY);

            if (downVal > 0)
            {
                DrawPeak(g, font, downColor, downVal, downX, downY);
            }

            if (upVal > 0)
            {
                DrawPeak(g, font, upColor, upVal, upX, upY);
            }
        }

        /// <summary>
        /// Starts a new ping to the configured server at most once per second, then draws the
        /// latest result; GetPing returning -1 shows the timeout text. The badge sits at (10, 10)
        /// and is drawn after the chart, so it lies on top of it.
        /// </summary>
        private void DrawPings(Graphics g, Font font)
        {
            const int sec = 1000;
            if (lastPing < DateTime.Now.AddMilliseconds(-sec))
            {
                pinger.Ping(BandSM.Get("PingServer", "google.com", true));
                lastPing = DateTime.Now;
            }

            try
            {
                using var brush = new SolidBrush(downColor);
                var str = LocalizatorBand.Tr("Ping: Timeout", 2759);

                var ping = pinger.GetPing();
                if (ping != -1)
                {
                    str = string.Format(LocalizatorBand.Tr("Ping: {0} ± {1} ms", 2758), ping, pinger.GetDeviation());
                }

                var width = g.MeasureString(str, font).Width - 5;

                DrawRoundedRectangle(g, new Rectangle(SyncShiftPx, SyncShiftPx, (int)width, 13), 5);
                g.DrawString(str, font, brush, SyncShiftPx + 2, SyncShiftPx);
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// While the pointer is inside, the bitmap goes to SetBits as it is. During a fade it is
        /// redrawn with its alpha multiplied by FormOpacity through the ColorMatrix's Matrix33. At
        /// opacity 0 nothing is pushed, and the window keeps its last frame until TimerOnTick hides
        /// it.
        /// </summary>
        private void DrawToForm(Bitmap back)
        {
            if (MouseInAt >= MouseOutAt)
            {
                SetBits(back);
                return;
            }

            var opacity = FormOpacity;
            if (opacity <= 0)
            {
                return;
            }
            using (var bmp = new Bitmap(back.Width, back.Height))
            {
                using var g = Graphics.FromImage(bmp);
                var imgAttrs = new ImageAttributes();

                var mat = new ColorMatrix { Matrix33 = opacity };

                imgAttrs.SetColorMatrix(mat, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                g.DrawImage(
                    back,
                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                    0, 0,
                    bmp.Width, bmp.Height,
                    GraphicsUnit.Pixel,
                    imgAttrs
                );

                SetBits(bmp);
            }
        }

        private void DrawAnything()
        {
            // Only the horizontal DPI is used; for example, 144 DPI gives mod 1.5.
            ScreenDpi.IsChanged(Handle, out var dx, out var _);
            var mod = dx / 96;
            using var back = new Bitmap(background);
            using var g = Graphics.FromImage(back);
            // Font sizes are divided by mod so that, once the bitmap is enlarged by mod below, the
            // text comes out at its usual size; for example, 8.5 / 1.5 ≈ 5.67.
            using var font = new Font("Arial", 8.5f / mod, FontStyle.Regular);
            using var boldFont = new Font("Arial", 9f / mod, FontStyle.Bold);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // The call order sets what overlaps what: text sections first, then the chart, then
            // the sync markers, then the peak labels, with the ping badge last. UpdateMax runs
            // before DrawMax and DrawChart so both use the ceiling for this frame's traffic.
            DrawDownUpBars(g);
            DrawTopLine(g, boldFont);
            DrawTrafficTopApps(g, font, boldFont);
            DrawStats(g, font);
            DrawVpn(g, boldFont);
            DrawDownUpText(g, boldFont);
            DrawSyncOnOff(g, boldFont);

            UpdateMax();
            if (Maximum != 0)
            {
                if (BandSM.Get("TrayGraphMax", true, true))
                {
                    DrawMax(g, font);
                }

                var peaks = DrawChart(g);

                if (BandSM.Get("TrafficChartSyncs", true, true))
                {
                    DrawSyncs(g, font);
                }

                if (BandSM.Get("TrayPeaks", true, true))
                {
                    DrawPeaksAt(g, font, peaks);
                }
            }

            if (BandSM.Get("ShowPings", true, true))
            {
                DrawPings(g, font);
            }

            // The bitmap is scaled only when AutoScale is on and the DPI ratio differs from 1 by
            // more than 0.1, so 120 DPI (1.25) is scaled but 96 DPI is not.
            if (BandSM.Get("AutoScale", true, true) && Math.Abs(mod - 1) > 0.1)
            {
                using var scaled = new Bitmap(back, (int)(back.Width * mod), (int)(back.Height * mod));
                DrawToForm(scaled);
            }
            else
            {
                DrawToForm(back);
            }
        }

        /// <summary>
        /// The frame reaches the window through DrawToForm rather than through ev.Graphics. Any
        /// exception while painting is logged and does not leave OnPaint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs ev)
        {
            try
            {
                base.OnPaint(ev);
                DrawAnything();
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }
    }
}
