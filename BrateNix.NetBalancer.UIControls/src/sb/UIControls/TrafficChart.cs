/*
 * Draws a live network traffic chart on a ZedGraph control, with download and upload drawn as
 * smoothed curves or clustered bars against a reversed time index. Callers push history arrays
 * through SetData, and RefreshChart rebuilds everything from them. It applies the optional process
 * filter to produce displayedData, reads the range, unit and style settings, recreates the series
 * when the style has changed, fills the points and recomputes the current, average, maximum and
 * total figures. OnPaint then draws those figures, a per-process breakdown for the hovered slot,
 * the filter caption and a blinking PAUSED label on top of the plot. Most options are read from
 * and written to RegistrySettings, and the context menu only changes those settings; pausing makes
 * SetData ignore new data.
 */
namespace sb.UIControls
{
    using BrateNix.NetBalancer;
    using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using ZedGraph;

    /// <summary>
    /// A ZedGraph control that plots traffic history and keeps its own hover, pause and filter
    /// state; data arrives only through SetData, and all drawing goes through RefreshChart and
    /// OnPaint.
    /// </summary>
    public class TrafficChart : ZedGraphControl
    {
        /// <summary>
        /// Per-second rates taken from entry 0 of displayedData, divided by secondsPerUnit in
        /// RefreshChart.
        /// </summary>
        private long currentDownload;
        private long currentUpload;
        /// <summary>
        /// Averages are doubles because Enumerable.Average over longs returns a double; they are
        /// cast to long only when formatted.
        /// </summary>
        private double averageDownload;
        private double averageUpload;
        private long maximumDownload;
        private long maximumUpload;
        /// <summary>
        /// Integer x index under the mouse, or -1 when the pointer is outside any pane or has left
        /// the control.
        /// </summary>
        private int hoverIndex;
        /// <summary>
        /// What is plotted: sourceData itself when no filter is set, otherwise a filtered copy with
        /// the same length and null positions.
        /// </summary>
        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] displayedData;
        /// <summary>
        /// The last array accepted by SetData; it is kept while paused so that filter and normalize
        /// changes can still redraw it.
        /// </summary>
        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] sourceData;
        /// <summary>
        /// Divisor that turns a slot's byte count into bytes per second: 1, 60, 3600 or 86400,
        /// depending on the time unit.
        /// </summary>
        private int secondsPerUnit;
        private LineItem uploadCurve;
        private BarItem downloadBars;
        private BarItem uploadBars;
        /// <summary>
        /// The style that was last applied; RefreshChart compares these two flags with the settings
        /// to decide whether CreateCurves must run again.
        /// </summary>
        private bool showBars;
        private bool fillCurves;
        /// <summary>
        /// Raw byte totals over all non-null slots, not divided by secondsPerUnit.
        /// </summary>
        private long totalDownload;
        private long totalUpload;
        private bool mouseInside;
        private bool paused;
        private System.Windows.Forms.Timer blinkTimer;
        private LineItem downloadCurve;
        /// <summary>
        /// Current phase of the blinking PAUSED label, flipped by the blink timer.
        /// </summary>
        private bool pausedLabelVisible;
        /// <summary>
        /// Lowercased process path used to filter the data, or null to show all processes.
        /// </summary>
        private string processFilter;

        /// <summary>
        /// Raised by the Reset Traffic menu item; the chart does not clear any data itself.
        /// </summary>
        public event System.EventHandler ResetRequested;

        public TrafficChart()
        {
            // -1 means nothing is hovered, and secondsPerUnit starts at 1 until RefreshChart sets
            // it from the time unit.
            this.hoverIndex = -1;
            this.secondsPerUnit = 1;
            this.pausedLabelVisible = true;
            // Creating the series here means the pane has curve objects before the first SetData
            // call reaches FillCurves or FillBars.
            this.CreateCurves();
            base.IsEnableZoom = false;
            base.MouseMoveEvent += new ZedGraphControl.ZedMouseEventHandler(this.OnChartMouseMove);
            base.MouseEnter += new EventHandler(this.OnChartMouseEnter);
            base.MouseLeave += new EventHandler(this.OnChartMouseLeave);
            base.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(this.OnContextMenuBuilding);
            base.MouseClick += new MouseEventHandler(this.OnChartMouseClick);
            this.blinkTimer = new Timer();
            this.blinkTimer.Interval = 500;
            this.blinkTimer.Tick += new EventHandler(this.OnBlinkTimerTick);
            // Assigned through the property, not the field, so that a persisted paused state also
            // starts the blink timer.
            this.Paused = RegistrySettings.GetValue<bool>("TraficChartStopped", false);
        }

        /// <summary>
        /// Any click on the plot toggles the pause and stores the new state in the settings.
        /// </summary>
        private void OnChartMouseClick(object sender, MouseEventArgs e)
        {
            this.TogglePause();
            base.Invalidate();
        }

        /// <summary>
        /// Tracks which slot is under the mouse; if both statistics and details are turned off, no
        /// hover is tracked.
        /// </summary>
        private bool OnChartMouseMove(ZedGraphControl sender, MouseEventArgs e)
        {
            if (!RegistrySettings.GetValue<bool>("TraficChartStats", true) && !RegistrySettings.GetValue<bool>("TraficChartDetails", true))
            {
                return false;
            }
            PointF pf = new PointF((float) e.X, (float) e.Y);
            GraphPane pane = sender.MasterPane.FindPane(pf);
            int num = this.hoverIndex;
            if (pane != null)
            {
                double num2;
                double num3;
                // Converts the pixel position into scale units. The x value is truncated to an
                // index, so an x of 12.7 selects slot 12.
                pane.ReverseTransform(pf, out num2, out num3);
                this.hoverIndex = (int) num2;
            }
            else
            {
                this.hoverIndex = -1;
            }
            // Repaints only when the details overlay is shown and the hovered slot has actually
            // changed, which avoids a repaint on every pixel of movement.
            if (RegistrySettings.GetValue<bool>("TraficChartDetails", true) && (num != this.hoverIndex))
            {
                base.Invalidate();
            }
            // Returning false leaves the event to ZedGraph's own mouse handling.
            return false;
        }

        private void OnChartMouseLeave(object sender, EventArgs e)
        {
            if (!RegistrySettings.GetValue<bool>("TraficChartStats", true) && !RegistrySettings.GetValue<bool>("TraficChartDetails", true))
            {
                return;
            }
            this.mouseInside = false;
            this.hoverIndex = -1;
            base.Invalidate();
        }

        private void OnChartMouseEnter(object sender, EventArgs e)
        {
            if (!RegistrySettings.GetValue<bool>("TraficChartStats", true) && !RegistrySettings.GetValue<bool>("TraficChartDetails", true))
            {
                return;
            }
            this.mouseInside = true;
            base.Invalidate();
        }

        /// <summary>
        /// Lets ZedGraph draw the plot first, then draws text overlays with sizes multiplied by the
        /// pane's scale factor, so that they grow with the control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float num = base.MasterPane[0].CalcScaleFactor();
            Graphics graphics = e.Graphics;
            Font fo = new Font(FontFamily.GenericSansSerif, (float) (11f * num));
            SolidBrush brush = new SolidBrush(DownColor);
            SolidBrush brush2 = new SolidBrush(UpColor);
            if (this.Paused && this.pausedLabelVisible)
            {
                // The PAUSED label sits just left of the horizontal centre, but never further left
                // than 280 scaled units. With a scale of 1 and a width of 400, the centre rule
                // gives 190, which is raised to 280.
                float num2 = (base.Width / 2) - 10;
                if (num2 < (num * 280f))
                {
                    num2 = num * 280f;
                }
                graphics.DrawString("PAUSED", new Font(fo, FontStyle.Bold), Brushes.Red, num2, num * 9f);
            }
            if (this.processFilter != null)
            {
                this.DrawFilterCaption(fo, graphics, num);
            }
            // Without data only the PAUSED label and the filter caption can be drawn.
            if (this.displayedData == null)
            {
                return;
            }
            // Clipping to the chart rectangle keeps the overlay text from spilling over the axes
            // and legend.
            graphics.SetClip(base.GraphPane.Chart.Rect);
            // Width thresholds: statistics need at least 260 pixels, and the details table needs
            // at least 510 on top of that.
            if (base.Width >= 260)
            {
                this.DrawStatistics(fo, graphics, brush2, brush, num);
                if (base.Width >= 510)
                {
                    this.DrawDetails(brush2, fo, brush, num, graphics);
                    graphics.ResetClip();
                }
            }
        }

        /// <summary>
        /// Draws the filtered process's icon at (285, 8) scaled, with its short name 20 scaled
        /// units to the right; the x position lines up with the minimum x of the PAUSED label.
        /// </summary>
        private void DrawFilterCaption(Font fo, Graphics graphics, float num)
        {
            string text = GetProcessName(this.processFilter);
            Image image = FileIconCache.GetIconBitmap(this.processFilter, IconSize.SmallIcon);
            int x = (int) (285f * num);
            int y = (int) (8f * num);
            graphics.DrawImage(image, x, y);
            graphics.DrawString(text, fo, Brushes.Black, (float) (x + (20f * num)), (float) y);
        }

        /// <summary>
        /// Draws a four-row table (current, average, maximum, total) with labels at Left+90,
        /// download at Left+180 and upload at Left+270, all scaled, and rows 20 units apart
        /// starting at 50. The first brush colours upload and the second colours download, matching
        /// the order in OnPaint.
        /// </summary>
        private void DrawStatistics(Font fo, Graphics graphics, SolidBrush brush, SolidBrush brush2, float num)
        {
            if (RegistrySettings.GetValue<bool>("TraficChartStats", true))
            {
                float num2 = num * (base.MasterPane.Rect.Left + 90f);
                float num3 = num * (base.MasterPane.Rect.Left + 180f);
                float num4 = num * (base.MasterPane.Rect.Left + 270f);
                graphics.DrawString(Localizer.Localize("Current", 0x270, new object[0]), fo, Brushes.Black, num2, num * 50f);
                graphics.DrawString(Localizer.Localize("Average", 0x271, new object[0]), fo, Brushes.Black, num2, num * 70f);
                graphics.DrawString(Localizer.Localize("Maximum", 0x272, new object[0]), fo, Brushes.Black, num2, num * 90f);
                graphics.DrawString(Localizer.Localize("Total", 0x273, new object[0]), fo, Brushes.Black, num2, num * 110f);
                graphics.DrawString(TrafficUnits.Format(this.currentDownload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush2, num3, num * 50f);
                graphics.DrawString(TrafficUnits.Format((long)this.averageDownload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush2, num3, num * 70f);
                graphics.DrawString(TrafficUnits.Format(this.maximumDownload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush2, num3, num * 90f);
                graphics.DrawString(TrafficUnits.Format(this.totalDownload), fo, brush2, num3, num * 110f);
                graphics.DrawString(TrafficUnits.Format(this.currentUpload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush, num4, num * 50f);
                graphics.DrawString(TrafficUnits.Format((long)this.averageUpload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush, num4, num * 70f);
                graphics.DrawString(TrafficUnits.Format(this.maximumUpload) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush, num4, num * 90f);
                graphics.DrawString(TrafficUnits.Format(this.totalUpload), fo, brush, num4, num * 110f);
            }
        }

        /// <summary>
        /// Shows the top processes for one slot: the hovered slot when the mouse is inside the
        /// control, otherwise slot 0. The first brush is for upload and the second for download.
        /// </summary>
        private void DrawDetails(SolidBrush brush, Font fo, SolidBrush brush2, float num, Graphics graphics)
        {
            if (RegistrySettings.GetValue<bool>("TraficChartDetails", true))
            {
                int num2 = (this.hoverIndex >= 0) ? this.hoverIndex : 0;
                // Converts the slot index back to a pixel x, which is used for the hover line and
                // to anchor the table.
                float posX = base.GraphPane.GeneralTransform((double) num2, 0.0, CoordType.AxisXYScale).X;
                if (this.mouseInside)
                {
                    float num4 = num * 32f;
                    float num5 = num * 40f;
                    graphics.DrawLine(Pens.Gray, posX, num4, posX, base.Height - num5);
                }
                else
                {
                    num2 = 0;
                }
                if (num2 < this.displayedData.Length)
                {
                    BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> data = this.displayedData[num2];
                    if (data != null)
                    {
                        // The table starts 350 scaled units left of the hover line but is clamped
                        // so it never overlaps the statistics block. With a scale of 1, Left of 0
                        // and posX 600, the start of 250 is raised to 390, giving the name column
                        // at 390, download at 540 and upload at 640.
                        float num6 = posX - (num * 350f);
                        if (num6 < (num * (base.MasterPane.Rect.Left + 390f)))
                        {
                            num6 = num * (base.MasterPane.Rect.Left + 390f);
                        }
                        int num7 = (int) num6;
                        int num8 = (int) (num7 + (num * 150f));
                        int num9 = (int) (num8 + (num * 100f));
                        DateTime time = data.Date;
                        // The slot's timestamp is drawn above the download column.
                        graphics.DrawString($"{time.ToLongTimeString()} - {time.ToShortDateString()}", fo, Brushes.Blue, (float) num8, (float) ((int) (50f * num)));
                        StringFormat format = new StringFormat
                        {
                            Trimming = StringTrimming.EllipsisCharacter
                        };
                        StringFormat format2 = format;
                        // Takes at most six items, ordered by combined In+Out, largest first.
                        var re = (from p in data.Items orderby p.In + p.Out descending select p).Take(6).ToArray<TrafficItem<string>>();
                        if (re.Length > 0)
                        {
                            int index = 0;
                            // The first row is at 70 scaled units; after each row the y position
                            // moves to 70 + index*23, so rows fall at 70, 93, 116 and so on.
                            int num11 = (int) (num * (70 + (index * 20)));
                            foreach (TrafficItem<string> item in re)
                            {
                                string text2 = GetProcessName(item.ID);
                                Image image = FileIconCache.GetIconBitmap(item.ID, IconSize.SmallIcon);
                                graphics.DrawImage(image, (int) (num7 - (20f * num)), num11);
                                graphics.DrawString(text2, fo, Brushes.Black, new RectangleF((float) num7, (float) num11, 145f * num, 17f * num), format2);
                                // Per-item values use integer division by secondsPerUnit to give a
                                // per-second rate.
                                graphics.DrawString(TrafficUnits.Format((long) item.In / this.secondsPerUnit) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush2, (float) num8, (float) num11);
                                graphics.DrawString(TrafficUnits.Format((long) item.Out / this.secondsPerUnit) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush, (float) num9, (float) num11);
                                index++;
                                num11 = (int) (num * (70 + (index * 0x17)));
                            }
                            // A sum line appears only when at least two rows were drawn. The sums
                            // cover every item in the slot, not only the six rows shown.
                            if (index > 1)
                            {
                                graphics.DrawLine(Pens.DimGray, (float) num8, (float) num11, num9 + (num * 80f), (float) num11);
                                graphics.DrawString(TrafficUnits.Format(Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(data.Items, i => (long) i.In)) / this.secondsPerUnit) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush2, (float) num8, (float) (num11 + 3));
                                graphics.DrawString(TrafficUnits.Format(Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(data.Items, i => (long) i.Out)) / this.secondsPerUnit) + Localizer.Localize("/s", 0x791, new object[0]), fo, brush, (float) num9, (float) (num11 + 3));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the last backslash with " [Unknown]" removed. For example,
        /// "C:\Apps\tool.exe [Unknown]" becomes "tool.exe". With no backslash, LastIndexOf gives
        /// -1, so the whole string is kept. The argument must not be null.
        /// </summary>
        private static string GetProcessName(string text)
        {
            string str = text.Substring(text.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
            return str.Replace(" [Unknown]", "");
        }

        /// <summary>
        /// Removes every default ZedGraph menu item except the one tagged "save_as". The index
        /// moves forward only when an item is kept, because Remove shifts the later items down. The
        /// kept item is relabelled, and the chart's own items are appended after a separator.
        /// </summary>
        private void OnContextMenuBuilding(ZedGraphControl control, ContextMenuStrip menu, Point mousePosition, ZedGraphControl.ContextMenuObjectState state)
        {
            int i = 0;
            while (i < menu.Items.Count)
            {
                string tag = (string) menu.Items[i].Tag;
                if (tag != "save_as")
                {
                    menu.Items.Remove(menu.Items[i]);
                }
                else
                {
                    menu.Items[i].Text = Localizer.Localize("Save As...", 0x25f, new object[0]);
                    i++;
                }
            }
            menu.Items.Add("-");
            menu.Items.AddRange(this.GetRangeMenuItems());
        }

        /// <summary>
        /// Builds a new set of menu items on each call. The range presets only write the unit and
        /// amount settings; the chart picks them up at the next RefreshChart.
        /// </summary>
        public ToolStripItem[] GetRangeMenuItems()
        {
            List<ToolStripItem> source = new List<ToolStripItem>();
            TimeUnit unit = RegistrySettings.GetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Second);
            int num = RegistrySettings.GetValue<int>("TraficChartTime", 60);
            ToolStripMenuItem item3 = new ToolStripMenuItem(Localizer.Localize("View", 0x27c, new object[0]));
            source.Add(item3);
            string text = string.Format(Localizer.Localize("Show Last {0} Seconds", 0x26a, new object[0]), 60);
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, delegate (object sender, EventArgs e) {
                RegistrySettings.SetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Second);
                RegistrySettings.SetValue<int>("TraficChartTime", 60);
            }) {
                // A preset is checked only when both the unit and the amount match exactly, so a
                // custom range leaves all four unchecked.
                Checked = (unit == TimeUnit.Second) && (num == 60)
            };
            item3.DropDownItems.Add(item);
            string str2 = string.Format(Localizer.Localize("Show Last {0} Minutes", 0x260, new object[0]), 60);
            item = new ToolStripMenuItem(str2, null, delegate (object sender, EventArgs e) {
                RegistrySettings.SetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Minute);
                RegistrySettings.SetValue<int>("TraficChartTime", 60);
            }) {
                Checked = (unit == TimeUnit.Minute) && (num == 60)
            };
            item3.DropDownItems.Add(item);
            string str3 = string.Format(Localizer.Localize("Show Last {0} Hours", 0x261, new object[0]), 0x18);
            item = new ToolStripMenuItem(str3, null, delegate (object sender, EventArgs e) {
                RegistrySettings.SetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Hour);
                RegistrySettings.SetValue<int>("TraficChartTime", 0x18);
            }) {
                Checked = (unit == TimeUnit.Hour) && (num == 0x18)
            };
            item3.DropDownItems.Add(item);
            string str4 = string.Format(Localizer.Localize("Show Last {0} Days", 0x26b, new object[0]), 30);
            item = new ToolStripMenuItem(str4, null, delegate (object sender, EventArgs e) {
                RegistrySettings.SetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Day);
                RegistrySettings.SetValue<int>("TraficChartTime", 30);
            }) {
                Checked = (unit == TimeUnit.Day) && (num == 30)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Localizer.Localize("Custom Traffic Range...", 0x264, new object[0]), null, delegate (object sender, EventArgs e) {
                new CustomRangeForm().ShowDialog();
            });
            item3.DropDownItems.Add(item);
            item3.DropDownItems.Add("-");
            item = new ToolStripMenuItem(Localizer.Localize("Show Statistics", 0x26c, new object[0]), null, new EventHandler(this.OnShowStatisticsClick)) {
                Checked = RegistrySettings.GetValue<bool>("TraficChartStats", true)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Localizer.Localize("Show Details", 0x26d, new object[0]), null, new EventHandler(this.OnShowDetailsClick)) {
                Checked = RegistrySettings.GetValue<bool>("TraficChartDetails", true)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Localizer.Localize("Normalize Graph", 0x518, new object[0]), null, new EventHandler(this.OnNormalizeClick)) {
                Checked = RegistrySettings.GetValue<bool>("TraficChartNormalize", true),
                Enabled = !RegistrySettings.GetValue<bool>("ShowGraphBars", false)
            };
            item3.DropDownItems.Add(item);
            // The filter submenu needs data to list processes, and it is left out if building it
            // failed and returned null.
            if (this.sourceData != null)
            {
                ToolStripItem item4 = this.BuildFilterMenu();
                if (item4 != null)
                {
                    source.Add(item4);
                }
            }
            source.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem(Localizer.Localize("Copy", 0x275, new object[0]), null, new EventHandler(this.OnCopyClick));
            source.Add(item);
            item = new ToolStripMenuItem(Localizer.Localize("Copy Details", 0x276, new object[0]), null, new EventHandler(this.OnCopyDetailsClick));
            source.Add(item);
            source.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem("Pause Graph", null, new EventHandler(this.OnPauseClick)) {
                Checked = this.Paused
            };
            source.Add(item);
            item = new ToolStripMenuItem(Localizer.Localize("Reset Traffic...", 0x26e, new object[0]), null, new EventHandler(this.OnResetTrafficClick));
            source.Add(item);
            return source.ToArray();
        }

        /// <summary>
        /// Flips the pause and persists it under the same key the constructor reads, so the state
        /// survives a restart.
        /// </summary>
        private void TogglePause()
        {
            this.Paused = !this.Paused;
            RegistrySettings.SetValue<bool>("TraficChartStopped", this.Paused);
        }

        /// <summary>
        /// Lists each distinct process ID found in any slot. The Tag holds the lowercased path,
        /// because FilterByProcess compares lowercased IDs with it. Entries are sorted by that
        /// path.
        /// </summary>
        private ToolStripItem BuildFilterMenu()
        {
            try
            {
                ToolStripMenuItem grp = new ToolStripMenuItem(Localizer.Localize("Filter", 0x27a, new object[0]));
                var source = (from p in this.sourceData where p != null select p).SelectMany<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, TrafficItem<string>>(p => p.Items).Where<TrafficItem<string>>(p => p != null).Select<TrafficItem<string>, string>(p => p.ID).Where<string>(p => p != null).Select(p => (Path: p.ToLower(), Name: GetProcessName(p))).Distinct().OrderBy(p => p.Path).ToList();
                // "Show All" has no Tag, so clicking it sets processFilter to null.
                ToolStripMenuItem item2 = new ToolStripMenuItem(Localizer.Localize("Show All", 0x27b, new object[0]), null, new EventHandler(this.OnFilterItemClick))
                {
                    Checked = this.processFilter == null
                };
                if (item2.Checked)
                {
                    item2.Font = new Font(item2.Font, FontStyle.Bold);
                }
                grp.DropDownItems.Add(item2);
                grp.DropDownItems.Add("-");
                foreach (var gr in source)
                {
                    Image image = FileIconCache.GetIconBitmap(gr.Path, IconSize.SmallIcon);
                    item2 = new ToolStripMenuItem(gr.Name, image, new EventHandler(this.OnFilterItemClick)) {
                        Tag = gr.Path,
                        Checked = this.processFilter == gr.Path
                    };
                    if (item2.Checked)
                    {
                        item2.Font = new Font(item2.Font, FontStyle.Bold);
                    }
                    grp.DropDownItems.Add(item2);
                }
                return grp;
            }
            catch (Exception exception)
            {
                exception.Report();
            }
            return null;
        }

        private void OnFilterItemClick(object sender, EventArgs e)
        {
            // The Tag is either a lowercased path or null for "Show All". Refreshing uses the
            // stored sourceData, so filtering works even while paused.
            this.processFilter = (((ToolStripMenuItem) sender).Tag as string);
            this.RefreshChart();
        }

        private void OnResetTrafficClick(object sender, EventArgs e)
        {
            if (this.ResetRequested != null)
            {
                this.ResetRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flips the normalize setting (default on) and redraws from the current data.
        /// </summary>
        private void OnNormalizeClick(object sender, EventArgs e)
        {
            RegistrySettings.SetValue<bool>("TraficChartNormalize", !RegistrySettings.GetValue<bool>("TraficChartNormalize", true));
            this.RefreshChart();
        }

        /// <summary>
        /// Copies one tab-separated row per non-null slot, newest first, with date, time and raw
        /// byte sums for In and Out, not per-second rates.
        /// </summary>
        private void OnCopyClick(object sender, EventArgs e)
        {
            if (this.displayedData == null)
            {
                return;
            }
            string text = $"Date{'\t'}Time{'\t'}Downloaded, bytes{'\t'}Uploaded, bytes" + Environment.NewLine;
            // SelectMany over each row string yields its characters, and the new string call joins
            // them back into one text block.
            char[] array = (from p in this.displayedData where p != null orderby p.Date descending select p).SelectMany<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, char>(p => $"{p.Date.ToShortDateString()}{'\t'}{p.Date.ToLongTimeString()}{'\t'}{Enumerable.Sum<TrafficItem<string>>(p.Items, i => (long) i.In)}{'\t'}{Enumerable.Sum<TrafficItem<string>>(p.Items, i => (long) i.Out)}{Environment.NewLine}").ToArray<char>();
            Clipboard.SetText(text + new string(array));
            MessageBox.Show(Localizer.Localize("Traffic information copied into clipboard. Now you can paste it into Excel or any other spreadsheet or text editor.", 0x277, new object[0]));
        }

        /// <summary>
        /// Like OnCopyClick, but writes one row per item with its short process name, raw In and
        /// Out bytes and the full ID; any exception is reported instead of thrown.
        /// </summary>
        private void OnCopyDetailsClick(object sender, EventArgs e)
        {
            try
            {
                if (this.displayedData != null)
                {
                    string text = $"Date{'\t'}Time{'\t'}Process{'\t'}Downloaded, bytes{'\t'}Uploaded, bytes{'\t'}Path" + Environment.NewLine;
                    char[] array = (from p in this.displayedData where p != null orderby p.Date descending select p).SelectMany(p => from i in p.Items where i != null select (Time: p.Date, Item: i)).SelectMany(p => $"{p.Time.ToShortDateString()}{'\t'}{p.Time.ToLongTimeString()}{'\t'}{p.Item.ID.Substring(p.Item.ID.LastIndexOf(@"\", StringComparison.Ordinal) + 1).Replace(" [Unknown]", "")}{'\t'}{p.Item.In}{'\t'}{p.Item.Out}{'\t'}{p.Item.ID}{Environment.NewLine}").ToArray<char>();
                    Clipboard.SetText(text + new string(array));
                    MessageBox.Show(Localizer.Localize("Traffic details copied into clipboard. Now you can paste it into Excel or any other spreadsheet or text editor.", 0x278, new object[0]));
                }
            }
            catch (Exception exception)
            {
                exception.Report();
            }
        }

        /// <summary>
        /// Both toggles only flip a setting and repaint; OnPaint and the mouse handlers read the
        /// setting each time.
        /// </summary>
        private void OnShowStatisticsClick(object sender, EventArgs e)
        {
            RegistrySettings.SetValue<bool>("TraficChartStats", !RegistrySettings.GetValue<bool>("TraficChartStats", true));
            base.Invalidate();
        }

        private void OnShowDetailsClick(object sender, EventArgs e)
        {
            RegistrySettings.SetValue<bool>("TraficChartDetails", !RegistrySettings.GetValue<bool>("TraficChartDetails", true));
            base.Invalidate();
        }

        private void OnPauseClick(object sender, EventArgs e)
        {
            this.TogglePause();
        }

        /// <summary>
        /// Colours are read from settings on each access (defaults: red for upload, green for
        /// download), so a change shows up at the next draw.
        /// </summary>
        private static Color UpColor => RegistrySettings.GetValue<Color>("UpColor", Color.Red);

        private static Color DownColor => RegistrySettings.GetValue<Color>("DownColor", Color.Green);

        /// <summary>
        /// Clears the pane and adds either two clustered bar series or two smoothed, antialiased
        /// line curves, storing them in the matching fields. Only the pair for the current style is
        /// in the pane; the other pair of fields keeps its older objects.
        /// </summary>
        public void CreateCurves()
        {
            base.GraphPane.CurveList.Clear();
            base.GraphPane.Title.Text = "";
            base.GraphPane.XAxis.Title.Text = "";
            // RefreshChart replaces this title with one that includes the time range.
            base.GraphPane.YAxis.Title.Text = (string.Format("Traffic, {0}/s", TrafficUnits.Name(RegistrySettings.GetValue<TrafficUnit>("TrafficUnits", TrafficUnit.KBytes))));
            if (RegistrySettings.GetValue<bool>("ShowGraphBars", false))
            {
                this.downloadBars = base.GraphPane.AddBar(Localizer.Localize("Download", 0x25b, new object[0]), (double[]) null, (double[]) null, DownColor);
                this.uploadBars = base.GraphPane.AddBar(Localizer.Localize("Upload", 602, new object[0]), (double[]) null, (double[]) null, UpColor);
                base.GraphPane.BarSettings.Type = BarType.Cluster;
                base.GraphPane.BarSettings.MinClusterGap = 1.5f;
            }
            else
            {
                this.downloadCurve = base.GraphPane.AddCurve(Localizer.Localize("Download", 0x25b, new object[0]), (IPointList) null, DownColor, SymbolType.None);
                this.downloadCurve.Line.IsSmooth = true;
                this.downloadCurve.Line.SmoothTension = 0.5f;
                this.downloadCurve.Line.IsAntiAlias = true;
                this.uploadCurve = base.GraphPane.AddCurve(Localizer.Localize("Upload", 602, new object[0]), (IPointList) null, UpColor, SymbolType.None);
                this.uploadCurve.Line.IsSmooth = true;
                this.uploadCurve.Line.SmoothTension = 0.5f;
                this.uploadCurve.Line.IsAntiAlias = true;
            }
            // The x axis is reversed, so index 0 is at the right edge and larger indices move
            // left. The axis runs from 0 to the configured amount, with one step per slot.
            base.GraphPane.XAxis.Scale.IsReverse = true;
            base.GraphPane.XAxis.Scale.Min = 0.0;
            base.GraphPane.XAxis.Scale.Max = (double) RegistrySettings.GetValue<int>("TraficChartTime", 60);
            base.GraphPane.XAxis.Scale.MinorStep = 1.0;
            base.GraphPane.XAxis.Scale.MajorStep = 1.0;
            base.AxisChange();
        }

        /// <summary>
        /// While paused, incoming arrays are ignored entirely and the chart keeps showing the data
        /// it had when the pause began.
        /// </summary>
        public void SetData(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] data)
        {
            if (!this.Paused)
            {
                this.sourceData = data;
                this.RefreshChart();
            }
        }

        /// <summary>
        /// Rebuilds the chart from sourceData. The filter runs first, and the style check and
        /// CreateCurves come before filling, because FillCurves and FillBars write to whichever
        /// series fields the current style created.
        /// </summary>
        private void RefreshChart()
        {
            if (this.processFilter == null)
            {
                this.displayedData = this.sourceData;
            }
            else
            {
                this.displayedData = (from p in this.sourceData select p).Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>>(this.FilterByProcess).ToArray<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>>();
            }
            int num = RegistrySettings.GetValue<int>("TraficChartTime", 60);
            base.GraphPane.XAxis.Scale.Max = (double) num;
            TimeUnit unit = RegistrySettings.GetValue<TimeUnit>("TraficChartTimeUnit", TimeUnit.Second);
            // The y-axis title combines the range title with the unit name, in the form "{range},
            // {unit}/s".
            string str = GetRangeTitle(unit, num);
            base.GraphPane.YAxis.Title.Text = (string.Format("{1}, {0}/s", TrafficUnits.Name(RegistrySettings.GetValue<TrafficUnit>("TrafficUnits", TrafficUnit.KBytes)), str));
            // Recreates the series only when the bar or fill setting differs from the last applied
            // one. At the first refresh this brings the defaults in line, since both fields start
            // false.
            if ((this.showBars != RegistrySettings.GetValue<bool>("ShowGraphBars", false)) || (this.fillCurves != RegistrySettings.GetValue<bool>("FillTrafficCurves", true)))
            {
                this.showBars = RegistrySettings.GetValue<bool>("ShowGraphBars", false);
                this.fillCurves = RegistrySettings.GetValue<bool>("FillTrafficCurves", true);
                this.CreateCurves();
            }
            // A unit outside these four cases leaves secondsPerUnit at its previous value.
            switch (unit)
            {
                case TimeUnit.Second:
                    this.secondsPerUnit = 1;
                    break;

                case TimeUnit.Minute:
                    this.secondsPerUnit = 60;
                    break;

                case TimeUnit.Hour:
                    this.secondsPerUnit = 0xe10;
                    break;

                case TimeUnit.Day:
                    this.secondsPerUnit = 0x15180;
                    break;
            }
            if (this.showBars)
            {
                this.FillBars();
            }
            else
            {
                this.FillCurves();
            }
            // An empty array leaves the statistics from the previous refresh as they were.
            if (this.displayedData.Length > 0)
            {
                if (this.displayedData[0] != null)
                {
                    this.currentDownload = Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(this.displayedData[0].Items, item => (long) item.In)) / this.secondsPerUnit;
                    this.currentUpload = Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(this.displayedData[0].Items, item => (long) item.Out)) / this.secondsPerUnit;
                }
                else
                {
                    this.currentDownload = this.currentUpload = (long) 0;
                }
                // Average, maximum and total skip null slots. For example, with secondsPerUnit 60
                // and slot In sums of 1200 and 600, the average is 900/60 = 15, the maximum is
                // 1200/60 = 20 (long division) and the total is 1800 bytes.
                BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] trafficDataArray = (from p in this.displayedData where p != null select p).ToArray<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>>();
                if (trafficDataArray.Length > 0)
                {
                    this.averageDownload = Enumerable.Average(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.In))) / this.secondsPerUnit;
                    this.averageUpload = Enumerable.Average(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.Out))) / this.secondsPerUnit;
                    this.maximumDownload = Enumerable.Max<long>(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.In))) / this.secondsPerUnit;
                    this.maximumUpload = Enumerable.Max<long>(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.Out))) / this.secondsPerUnit;
                    this.totalDownload = Enumerable.Sum(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.In)));
                    this.totalUpload = Enumerable.Sum(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.Items, p => (long) p.Out)));
                }
                else
                {
                    this.averageDownload = this.averageUpload = 0.0;
                    this.maximumDownload = this.maximumUpload = this.totalDownload = this.totalUpload = (long) 0;
                }
            }
            // AxisChange recomputes the axis scales from the new points before the repaint.
            base.AxisChange();
            base.Invalidate();
        }

        /// <summary>
        /// Picks the localized format for the unit, using seconds for any other value, and inserts
        /// the amount only if the text contains a {0} placeholder.
        /// </summary>
        private static string GetRangeTitle(TimeUnit unit, int amount)
        {
            string format = Localizer.Localize("Traffic Last {0} Seconds", 0x262, new object[0]);
            switch (unit)
            {
                case TimeUnit.Minute:
                    format = Localizer.Localize("Traffic Last {0} Minutes", 0x25c, new object[0]);
                    break;

                case TimeUnit.Hour:
                    format = Localizer.Localize("Traffic Last {0} Hours", 0x25d, new object[0]);
                    break;

                case TimeUnit.Day:
                    format = Localizer.Localize("Traffic Last {0} Days", 0x263, new object[0]);
                    break;
            }
            if (format.Contains("{0}"))
            {
                format = string.Format(format, amount);
            }
            return format;
        }

        /// <summary>
        /// Refills both line curves from per-slot totals, optionally smoothed, then converted to
        /// per-second values in the display unit.
        /// </summary>
        private void FillCurves()
        {
            PointPairList items = (PointPairList) this.downloadCurve.Points;
            PointPairList list2 = (PointPairList) this.uploadCurve.Points;
            items.Clear();
            list2.Clear();
            bool flag = RegistrySettings.GetValue<bool>("TraficChartNormalize", true);
            (long Down, long Up)[] qArray = Enumerable.Select(this.displayedData, ToTotals).ToArray();
            for (int i = 0; i < qArray.Length; i++)
            {
                // Normalizing replaces slot i with the integer mean of slots i through i+4. It
                // only does this while more than five slots remain, so the last five are plotted
                // raw. Each step overwrites only slot i and reads i onward, so every window sees
                // unsmoothed values. For example, 10, 20, 30, 40, 50, 60 turns slot 0 into 30.
                if (flag && (i < (qArray.Length - 5)))
                {
                    long a = 0L;
                    long b = 0L;
                    for (int j = i; j < (i + 5); j++)
                    {
                        a += qArray[j].Down;
                        b += qArray[j].Up;
                    }
                    qArray[i] = (a / 5L, b / 5L);
                }
                items.Add((double) i, TrafficUnits.ToUnit(((double) qArray[i].Down) / ((double) this.secondsPerUnit)));
                list2.Add((double) i, TrafficUnits.ToUnit(((double) qArray[i].Up) / ((double) this.secondsPerUnit)));
            }
            // Gives both curves a 45-degree gradient from white to the series colour at alpha 80.
            // It is applied only when filling is on, and CreateCurves builds fresh curves when the
            // setting changes.
            if (this.fillCurves)
            {
                Color white = Color.White;
                Color black = Color.FromArgb(80, DownColor);
                Color end = Color.FromArgb(80, UpColor);
                this.downloadCurve.Line.Fill = new Fill(white, black, 45f);
                this.uploadCurve.Line.Fill = new Fill(white, end, 45f);
            }
        }

        /// <summary>
        /// Sums In and Out over one slot's items, and returns (0, 0) for a null slot.
        /// </summary>
        private static (long Down, long Up) ToTotals(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> data)
        {
            if (data != null)
            {
                return (Enumerable.Sum<TrafficItem<string>>(data.Items, item => (long) item.In), Enumerable.Sum<TrafficItem<string>>(data.Items, item => (long) item.Out));
            }
            return (0L, 0L);
        }

        /// <summary>
        /// Adds one bar per slot at its index, with 0 for null slots. Each item's value is divided
        /// by secondsPerUnit with integer division before summing, unlike FillCurves, which divides
        /// the slot total as a double.
        /// </summary>
        private void FillBars()
        {
            this.downloadBars.Clear();
            this.uploadBars.Clear();
            for (int i = 0; i < this.displayedData.Length; i++)
            {
                if (this.displayedData[i] != null)
                {
                    this.downloadBars.AddPoint((double) i, TrafficUnits.ToUnit((double) Enumerable.Sum<TrafficItem<string>>(this.displayedData[i].Items, item => (long) item.In / this.secondsPerUnit)));
                    this.uploadBars.AddPoint((double) i, TrafficUnits.ToUnit((double) Enumerable.Sum<TrafficItem<string>>(this.displayedData[i].Items, item => (long) item.Out / this.secondsPerUnit)));
                }
                else
                {
                    this.downloadBars.AddPoint((double) i, 0.0);
                    this.uploadBars.AddPoint((double) i, 0.0);
                }
            }
        }

        /// <summary>
        /// Keeps the slot's date and only the items whose lowercased ID equals processFilter. A
        /// null slot stays null, so indices and dates still line up with sourceData.
        /// </summary>
        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> FilterByProcess(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> data)
        {
            if (data == null)
            {
                return null;
            }
            BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> filtered = new BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>();
            filtered.Date = data.Date;
            filtered.Items = (Enumerable.Where<TrafficItem<string>>(data.Items, item => item != null && item.ID != null && item.ID.ToLower() == this.processFilter).ToArray<TrafficItem<string>>());
            return filtered;
        }

        /// <summary>
        /// The private setter also starts or stops the blink timer, so the timer runs exactly while
        /// the chart is paused.
        /// </summary>
        public bool Paused
        {
            get
            {
                return this.paused;
            }
            private set
            {
                this.paused = value;
                this.blinkTimer.Enabled = this.paused;
            }
        }

        /// <summary>
        /// Runs every 500 ms while paused, flipping the label and repainting only an 85 by 15 pixel
        /// strip starting at the label's base position. If there is no master pane, it unpauses,
        /// which stops the timer.
        /// </summary>
        private void OnBlinkTimerTick(object sender, EventArgs e)
        {
            if (base.MasterPane == null)
            {
                this.Paused = false;
            }
            else
            {
                this.pausedLabelVisible = !this.pausedLabelVisible;
                float x = (base.Width / 2) - 10;
                float num2 = base.MasterPane[0].CalcScaleFactor() * 9f;
                base.Invalidate(new Rectangle((int) x, (int) num2, 0x55, 15));
            }
        }
    }
}
