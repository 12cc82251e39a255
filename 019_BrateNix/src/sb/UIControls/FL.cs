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

    public class FL : ZedGraphControl
    {
        private long currentDownload;
        private long currentUpload;
        private double averageDownload;
        private double averageUpload;
        private long maximumDownload;
        private long maximumUpload;
        private int hoverIndex;
        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] displayedData;
        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] sourceData;
        private int secondsPerUnit;
        private CurveItem uploadCurve;
        private BarItem downloadBars;
        private BarItem uploadBars;
        private bool showBars;
        private bool fillCurves;
        private long totalDownload;
        private long totalUpload;
        private bool mouseInside;
        private bool paused;
        private System.Windows.Forms.Timer blinkTimer;
        private CurveItem downloadCurve;
        private bool pausedLabelVisible;
        private string processFilter;

        public event System.EventHandler ResetRequested;

        public FL()
        {
            this.hoverIndex = -1;
            this.secondsPerUnit = 1;
            this.pausedLabelVisible = true;
            this.ata();
            base.g(false);
            base.a(new ZedGraphControl.c(this.OnChartMouseMove));
            base.MouseEnter += new EventHandler(this.OnChartMouseEnter);
            base.MouseLeave += new EventHandler(this.OnChartMouseLeave);
            base.e(new ZedGraphControl.i(this.OnContextMenuBuilding));
            base.MouseClick += new MouseEventHandler(this.OnChartMouseClick);
            this.blinkTimer = new Timer();
            this.blinkTimer.Interval = 500;
            this.blinkTimer.Tick += new EventHandler(this.OnBlinkTimerTick);
            this.Paused = fq.a<bool>("TraficChartStopped", false);
        }

        private void OnChartMouseClick(object sender, MouseEventArgs e)
        {
            this.TogglePause();
            base.Invalidate();
        }

        private bool OnChartMouseMove(ZedGraphControl sender, MouseEventArgs e)
        {
            if (!fq.a<bool>("TraficChartStats", true) && !fq.a<bool>("TraficChartDetails", true))
            {
                return false;
            }
            PointF pf = new PointF((float) e.X, (float) e.Y);
            GraphPane pane = sender.ab().b(pf);
            int num = this.hoverIndex;
            if (pane != null)
            {
                double num2;
                double num3;
                pane.a(pf, out num2, out num3);
                this.hoverIndex = (int) num2;
            }
            else
            {
                this.hoverIndex = -1;
            }
            if (fq.a<bool>("TraficChartDetails", true) && (num != this.hoverIndex))
            {
                base.Invalidate();
            }
            return false;
        }

        private void OnChartMouseLeave(object sender, EventArgs e)
        {
            if (!fq.a<bool>("TraficChartStats", true) && !fq.a<bool>("TraficChartDetails", true))
            {
                return;
            }
            this.mouseInside = false;
            this.hoverIndex = -1;
            base.Invalidate();
        }

        private void OnChartMouseEnter(object sender, EventArgs e)
        {
            if (!fq.a<bool>("TraficChartStats", true) && !fq.a<bool>("TraficChartDetails", true))
            {
                return;
            }
            this.mouseInside = true;
            base.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float num = ((global::c) base.ab().a(0)).o();
            Graphics graphics = e.Graphics;
            Font fo = new Font(FontFamily.GenericSansSerif, (float) (11f * num));
            SolidBrush brush = new SolidBrush(DownColor);
            SolidBrush brush2 = new SolidBrush(UpColor);
            if (this.Paused && this.pausedLabelVisible)
            {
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
            if (this.displayedData == null)
            {
                return;
            }
            graphics.SetClip(base.ac().c(graphics));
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

        private void DrawFilterCaption(Font fo, Graphics graphics, float num)
        {
            string text = GetProcessName(this.processFilter);
            Image image = Fs.a(this.processFilter, ProcessInfo.a.Small);
            int x = (int) (285f * num);
            int y = (int) (8f * num);
            graphics.DrawImage(image, x, y);
            graphics.DrawString(text, fo, Brushes.Black, (float) (x + (20f * num)), (float) y);
        }

        private void DrawStatistics(Font fo, Graphics graphics, SolidBrush brush, SolidBrush brush2, float num)
        {
            if (fq.a<bool>("TraficChartStats", true))
            {
                float num2 = num * (((global::c) base.ab()).h().c() + 90f);
                float num3 = num * (((global::c) base.ab()).h().c() + 180f);
                float num4 = num * (((global::c) base.ab()).h().c() + 270f);
                graphics.DrawString(Dc.a("Current", 0x270, new object[0]), fo, Brushes.Black, num2, num * 50f);
                graphics.DrawString(Dc.a("Average", 0x271, new object[0]), fo, Brushes.Black, num2, num * 70f);
                graphics.DrawString(Dc.a("Maximum", 0x272, new object[0]), fo, Brushes.Black, num2, num * 90f);
                graphics.DrawString(Dc.a("Total", 0x273, new object[0]), fo, Brushes.Black, num2, num * 110f);
                graphics.DrawString(fr.a(this.currentDownload) + Dc.a("/s", 0x791, new object[0]), fo, brush2, num3, num * 50f);
                graphics.DrawString(fr.a((long)this.averageDownload) + Dc.a("/s", 0x791, new object[0]), fo, brush2, num3, num * 70f);
                graphics.DrawString(fr.a(this.maximumDownload) + Dc.a("/s", 0x791, new object[0]), fo, brush2, num3, num * 90f);
                graphics.DrawString(fr.a(this.totalDownload), fo, brush2, num3, num * 110f);
                graphics.DrawString(fr.a(this.currentUpload) + Dc.a("/s", 0x791, new object[0]), fo, brush, num4, num * 50f);
                graphics.DrawString(fr.a((long)this.averageUpload) + Dc.a("/s", 0x791, new object[0]), fo, brush, num4, num * 70f);
                graphics.DrawString(fr.a(this.maximumUpload) + Dc.a("/s", 0x791, new object[0]), fo, brush, num4, num * 90f);
                graphics.DrawString(fr.a(this.totalUpload), fo, brush, num4, num * 110f);
            }
        }

        private void DrawDetails(SolidBrush brush, Font fo, SolidBrush brush2, float num, Graphics graphics)
        {
            if (fq.a<bool>("TraficChartDetails", true))
            {
                int num2 = (this.hoverIndex >= 0) ? this.hoverIndex : 0;
                float posX = base.ac().a((double) num2, 0.0, x.AxisXYScale).X;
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
                        float num6 = posX - (num * 350f);
                        if (num6 < (num * (((global::c) base.ab()).h().c() + 390f)))
                        {
                            num6 = num * (((global::c) base.ab()).h().c() + 390f);
                        }
                        int num7 = (int) num6;
                        int num8 = (int) (num7 + (num * 150f));
                        int num9 = (int) (num8 + (num * 100f));
                        DateTime time = data.b();
                        graphics.DrawString($"{time.ToLongTimeString()} - {time.ToShortDateString()}", fo, Brushes.Blue, (float) num8, (float) ((int) (50f * num)));
                        StringFormat format = new StringFormat
                        {
                            Trimming = StringTrimming.EllipsisCharacter
                        };
                        StringFormat format2 = format;
                        var re = (from p in data.a() orderby p.b() + p.c() descending select p).Take(6).ToArray<TrafficItem<string>>();
                        if (re.Length > 0)
                        {
                            int index = 0;
                            int num11 = (int) (num * (70 + (index * 20)));
                            foreach (TrafficItem<string> item in re)
                            {
                                string text2 = GetProcessName(item.a());
                                Image image = Fs.a(item.a(), ProcessInfo.a.Small);
                                graphics.DrawImage(image, (int) (num7 - (20f * num)), num11);
                                graphics.DrawString(text2, fo, Brushes.Black, new RectangleF((float) num7, (float) num11, 145f * num, 17f * num), format2);
                                graphics.DrawString(fr.a(item.b() / this.secondsPerUnit) + Dc.a("/s", 0x791, new object[0]), fo, brush2, (float) num8, (float) num11);
                                graphics.DrawString(fr.a(item.c() / this.secondsPerUnit) + Dc.a("/s", 0x791, new object[0]), fo, brush, (float) num9, (float) num11);
                                index++;
                                num11 = (int) (num * (70 + (index * 0x17)));
                            }
                            if (index > 1)
                            {
                                graphics.DrawLine(Pens.DimGray, (float) num8, (float) num11, num9 + (num * 80f), (float) num11);
                                graphics.DrawString(fr.a(Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(data.a(), i => i.b())) / this.secondsPerUnit) + Dc.a("/s", 0x791, new object[0]), fo, brush2, (float) num8, (float) (num11 + 3));
                                graphics.DrawString(fr.a(Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(data.a(), i => i.c())) / this.secondsPerUnit) + Dc.a("/s", 0x791, new object[0]), fo, brush, (float) num9, (float) (num11 + 3));
                            }
                        }
                    }
                }
            }
        }

        private static string GetProcessName(string text)
        {
            string str = text.Substring(text.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
            return str.Replace(" [Unknown]", "");
        }

        private void OnContextMenuBuilding(ZedGraphControl control, ContextMenuStrip menu, Point mousePosition, ZedGraphControl.a state)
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
                    menu.Items[i].Text = Dc.a("Save As...", 0x25f, new object[0]);
                    i++;
                }
            }
            menu.Items.Add("-");
            menu.Items.AddRange(this.asu());
        }

        public ToolStripItem[] asu()
        {
            List<ToolStripItem> source = new List<ToolStripItem>();
            TimeUnit unit = fq.a<TimeUnit>("TraficChartTimeUnit", TimeUnit.Seconds);
            int num = fq.a<int>("TraficChartTime", 60);
            ToolStripMenuItem item3 = new ToolStripMenuItem(Dc.a("View", 0x27c, new object[0]));
            source.Add(item3);
            string text = string.Format(Dc.a("Show Last {0} Seconds", 0x26a, new object[0]), 60);
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, delegate (object sender, EventArgs e) {
                fq.b<TimeUnit>("TraficChartTimeUnit", TimeUnit.Seconds);
                fq.b<int>("TraficChartTime", 60);
            }) {
                Checked = (unit == TimeUnit.Seconds) && (num == 60)
            };
            item3.DropDownItems.Add(item);
            string str2 = string.Format(Dc.a("Show Last {0} Minutes", 0x260, new object[0]), 60);
            item = new ToolStripMenuItem(str2, null, delegate (object sender, EventArgs e) {
                fq.b<TimeUnit>("TraficChartTimeUnit", TimeUnit.Minutes);
                fq.b<int>("TraficChartTime", 60);
            }) {
                Checked = (unit == TimeUnit.Minutes) && (num == 60)
            };
            item3.DropDownItems.Add(item);
            string str3 = string.Format(Dc.a("Show Last {0} Hours", 0x261, new object[0]), 0x18);
            item = new ToolStripMenuItem(str3, null, delegate (object sender, EventArgs e) {
                fq.b<TimeUnit>("TraficChartTimeUnit", TimeUnit.Hours);
                fq.b<int>("TraficChartTime", 0x18);
            }) {
                Checked = (unit == TimeUnit.Hours) && (num == 0x18)
            };
            item3.DropDownItems.Add(item);
            string str4 = string.Format(Dc.a("Show Last {0} Days", 0x26b, new object[0]), 30);
            item = new ToolStripMenuItem(str4, null, delegate (object sender, EventArgs e) {
                fq.b<TimeUnit>("TraficChartTimeUnit", TimeUnit.Days);
                fq.b<int>("TraficChartTime", 30);
            }) {
                Checked = (unit == TimeUnit.Days) && (num == 30)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Dc.a("Custom Traffic Range...", 0x264, new object[0]), null, delegate (object sender, EventArgs e) {
                new gA().ShowDialog();
            });
            item3.DropDownItems.Add(item);
            item3.DropDownItems.Add("-");
            item = new ToolStripMenuItem(Dc.a("Show Statistics", 0x26c, new object[0]), null, new EventHandler(this.OnShowStatisticsClick)) {
                Checked = fq.a<bool>("TraficChartStats", true)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Dc.a("Show Details", 0x26d, new object[0]), null, new EventHandler(this.OnShowDetailsClick)) {
                Checked = fq.a<bool>("TraficChartDetails", true)
            };
            item3.DropDownItems.Add(item);
            item = new ToolStripMenuItem(Dc.a("Normalize Graph", 0x518, new object[0]), null, new EventHandler(this.OnNormalizeClick)) {
                Checked = fq.a<bool>("TraficChartNormalize", true),
                Enabled = !fq.a<bool>("ShowGraphBars", false)
            };
            item3.DropDownItems.Add(item);
            if (this.sourceData != null)
            {
                ToolStripItem item4 = this.BuildFilterMenu();
                if (item4 != null)
                {
                    source.Add(item4);
                }
            }
            source.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem(Dc.a("Copy", 0x275, new object[0]), null, new EventHandler(this.OnCopyClick));
            source.Add(item);
            item = new ToolStripMenuItem(Dc.a("Copy Details", 0x276, new object[0]), null, new EventHandler(this.OnCopyDetailsClick));
            source.Add(item);
            source.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem("Pause Graph", null, new EventHandler(this.OnPauseClick)) {
                Checked = this.Paused
            };
            source.Add(item);
            item = new ToolStripMenuItem(Dc.a("Reset Traffic...", 0x26e, new object[0]), null, new EventHandler(this.OnResetTrafficClick));
            source.Add(item);
            return source.ToArray();
        }

        private void TogglePause()
        {
            this.Paused = !this.Paused;
            fq.b<bool>("TraficChartStopped", this.Paused);
        }

        private ToolStripItem BuildFilterMenu()
        {
            try
            {
                ToolStripMenuItem grp = new ToolStripMenuItem(Dc.a("Filter", 0x27a, new object[0]));
                var source = (from p in this.sourceData where p != null select p).SelectMany<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, TrafficItem<string>>(p => p.a()).Where<TrafficItem<string>>(p => p != null).Select<TrafficItem<string>, string>(p => p.a()).Where<string>(p => p != null).Select<string, gP<string, string>>(p => new gP<string, string>(p.ToLower(), GetProcessName(p))).Distinct<gP<string, string>>().OrderBy<gP<string, string>, string>(p => p.a).ToList<gP<string, string>>();
                ToolStripMenuItem item2 = new ToolStripMenuItem(Dc.a("Show All", 0x27b, new object[0]), null, new EventHandler(this.OnFilterItemClick))
                {
                    Checked = this.processFilter == null
                };
                if (item2.Checked)
                {
                    item2.Font = new Font(item2.Font, FontStyle.Bold);
                }
                grp.DropDownItems.Add(item2);
                grp.DropDownItems.Add("-");
                foreach (gP<string, string> gr in source)
                {
                    Image image = Fs.a(gr.a, ProcessInfo.a.Small);
                    item2 = new ToolStripMenuItem(gr.a, image, new EventHandler(this.OnFilterItemClick)) {
                        Tag = gr.a,
                        Checked = this.processFilter == gr.a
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
                fg.b(exception);
            }
            return null;
        }

        private void OnFilterItemClick(object sender, EventArgs e)
        {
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

        private void OnNormalizeClick(object sender, EventArgs e)
        {
            fq.b<bool>("TraficChartNormalize", !fq.a<bool>("TraficChartNormalize", true));
            this.RefreshChart();
        }

        private void OnCopyClick(object sender, EventArgs e)
        {
            if (this.displayedData == null)
            {
                return;
            }
            string text = $"Date{'\t'}Time{'\t'}Downloaded, bytes{'\t'}Uploaded, bytes" + Environment.NewLine;
            char[] array = (from p in this.displayedData where p != null orderby p.b() descending select p).SelectMany<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, char>(p => $"{p.b().ToShortDateString()}{'\t'}{p.b().ToLongTimeString()}{'\t'}{Enumerable.Sum<TrafficItem<string>>(p.a(), i => i.b())}{'\t'}{Enumerable.Sum<TrafficItem<string>>(p.a(), i => i.c())}{Environment.NewLine}").ToArray<char>();
            Clipboard.SetText(text + new string(array));
            Fw.aui(Dc.a("Traffic information copied into clipboard. Now you can paste it into Excel or any other spreadsheet or text editor.", 0x277, new object[0]));
        }

        private void OnCopyDetailsClick(object sender, EventArgs e)
        {
            try
            {
                if (this.displayedData != null)
                {
                    string text = $"Date{'\t'}Time{'\t'}Process{'\t'}Downloaded, bytes{'\t'}Uploaded, bytes{'\t'}Path" + Environment.NewLine;
                    char[] array = (from p in this.displayedData where p != null orderby p.b() descending select p).SelectMany<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, gq<DateTime, TrafficItem<string>>>(p => from i in p.a() where i != null select new gq<DateTime, TrafficItem<string>>(p.b(), i)).SelectMany<gq<DateTime, TrafficItem<string>>, char>(p => $"{p.a.ToShortDateString()}{'\t'}{p.a.ToLongTimeString()}{'\t'}{p.a.a().Substring(p.a.a().LastIndexOf(@"\", StringComparison.Ordinal) + 1).Replace(" [Unknown]", "")}{'\t'}{p.a.b()}{'\t'}{p.a.c()}{'\t'}{p.a.a()}{Environment.NewLine}").ToArray<char>();
                    Clipboard.SetText(text + new string(array));
                    Fw.aui(Dc.a("Traffic details copied into clipboard. Now you can paste it into Excel or any other spreadsheet or text editor.", 0x278, new object[0]));
                }
            }
            catch (Exception exception)
            {
                fg.b(exception);
            }
        }

        private void OnShowStatisticsClick(object sender, EventArgs e)
        {
            fq.b<bool>("TraficChartStats", !fq.a<bool>("TraficChartStats", true));
            base.Invalidate();
        }

        private void OnShowDetailsClick(object sender, EventArgs e)
        {
            fq.b<bool>("TraficChartDetails", !fq.a<bool>("TraficChartDetails", true));
            base.Invalidate();
        }

        private void OnPauseClick(object sender, EventArgs e)
        {
            this.TogglePause();
        }

        private static Color UpColor => fq.a<Color>("UpColor", Color.Red);

        private static Color DownColor => fq.a<Color>("DownColor", Color.Green);

        public void ata()
        {
            base.ac().a().Clear();
            ((global::c) base.ac()).c().a("");
            ((ZedGraph.Label) base.ac().b().n()).a("");
            ((ZedGraph.Label) base.ac().d().n()).a(string.Format("Traffic, {0}/s", new fv(fq.a<TrafficUnit>("TrafficUnits", TrafficUnit.KBytes))));
            if (fq.a<bool>("ShowGraphBars", false))
            {
                this.downloadBars = base.ac().c(Dc.a("Download", 0x25b, new object[0]), (double[]) null, (double[]) null, DownColor);
                this.uploadBars = base.ac().c(Dc.a("Upload", 602, new object[0]), (double[]) null, (double[]) null, UpColor);
                base.ac().i().a(SO.Centered);
                base.ac().i().a((double) 1.5);
            }
            else
            {
                this.downloadCurve = base.ac().a(Dc.a("Download", 0x25b, new object[0]), (A) null, DownColor, s.None);
                this.downloadCurve.b().a(true);
                this.downloadCurve.b().a(0.5f);
                this.downloadCurve.b().b(true);
                this.uploadCurve = base.ac().a(Dc.a("Upload", 602, new object[0]), (A) null, UpColor, s.None);
                this.uploadCurve.b().a(true);
                this.uploadCurve.b().a(0.5f);
                this.uploadCurve.b().b(true);
            }
            base.ac().b().b().k(true);
            base.ac().b().b().c((double) 0.0);
            base.ac().b().b().d((double) fq.a<int>("TraficChartTime", 60));
            base.ac().b().b().f((double) 1.0);
            base.ac().b().b().e((double) 1.0);
            this.h();
        }

        public void a(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] data)
        {
            if (!this.Paused)
            {
                this.sourceData = data;
                this.RefreshChart();
            }
        }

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
            int num = fq.a<int>("TraficChartTime", 60);
            base.ac().b().b().d((double) num);
            TimeUnit unit = fq.a<TimeUnit>("TraficChartTimeUnit", TimeUnit.Seconds);
            string str = GetRangeTitle(unit, num);
            ((ZedGraph.Label) base.ac().d().n()).a(string.Format("{1}, {0}/s", new fv(fq.a<TrafficUnit>("TrafficUnits", TrafficUnit.KBytes)), str));
            if ((this.showBars != fq.a<bool>("ShowGraphBars", false)) || (this.fillCurves != fq.a<bool>("FillTrafficCurves", true)))
            {
                this.showBars = fq.a<bool>("ShowGraphBars", false);
                this.fillCurves = fq.a<bool>("FillTrafficCurves", true);
                this.ata();
            }
            switch (unit)
            {
                case TimeUnit.Seconds:
                    this.secondsPerUnit = 1;
                    break;

                case TimeUnit.Minutes:
                    this.secondsPerUnit = 60;
                    break;

                case TimeUnit.Hours:
                    this.secondsPerUnit = 0xe10;
                    break;

                case TimeUnit.Days:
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
            if (this.displayedData.Length > 0)
            {
                if (this.displayedData[0] != null)
                {
                    this.currentDownload = Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(this.displayedData[0].a(), item => item.b())) / this.secondsPerUnit;
                    this.currentUpload = Enumerable.Sum(Enumerable.Select<TrafficItem<string>, long>(this.displayedData[0].a(), item => item.c())) / this.secondsPerUnit;
                }
                else
                {
                    this.currentDownload = this.currentUpload = (long) 0;
                }
                BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>[] trafficDataArray = (from p in this.displayedData where p != null select p).ToArray<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>>();
                if (trafficDataArray.Length > 0)
                {
                    this.averageDownload = Enumerable.Average(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.b()))) / this.secondsPerUnit;
                    this.averageUpload = Enumerable.Average(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.c()))) / this.secondsPerUnit;
                    this.maximumDownload = Enumerable.Max<long>(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.b()))) / this.secondsPerUnit;
                    this.maximumUpload = Enumerable.Max<long>(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.c()))) / this.secondsPerUnit;
                    this.totalDownload = Enumerable.Sum(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.b())));
                    this.totalUpload = Enumerable.Sum(Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, long>(trafficDataArray, item => Enumerable.Sum<TrafficItem<string>>(item.a(), p => p.c())));
                }
                else
                {
                    this.averageDownload = this.averageUpload = 0.0;
                    this.maximumDownload = this.maximumUpload = this.totalDownload = this.totalUpload = (long) 0;
                }
            }
            this.h();
            base.Invalidate();
        }

        private static string GetRangeTitle(TimeUnit unit, int amount)
        {
            string format = Dc.a("Traffic Last {0} Seconds", 0x262, new object[0]);
            switch (unit)
            {
                case TimeUnit.Minutes:
                    format = Dc.a("Traffic Last {0} Minutes", 0x25c, new object[0]);
                    break;

                case TimeUnit.Hours:
                    format = Dc.a("Traffic Last {0} Hours", 0x25d, new object[0]);
                    break;

                case TimeUnit.Days:
                    format = Dc.a("Traffic Last {0} Days", 0x263, new object[0]);
                    break;
            }
            if (format.Contains("{0}"))
            {
                format = string.Format(format, amount);
            }
            return format;
        }

        private void FillCurves()
        {
            d items = (d) this.downloadCurve.o();
            d list2 = (d) this.uploadCurve.o();
            items.Clear();
            list2.Clear();
            bool flag = fq.a<bool>("TraficChartNormalize", true);
            gQ<long, long>[] qArray = Enumerable.Select<BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>, gQ<long, long>>(this.displayedData, ToTotals).ToArray<gQ<long, long>>();
            for (int i = 0; i < qArray.Length; i++)
            {
                if (flag && (i < (qArray.Length - 5)))
                {
                    long a = 0L;
                    long b = 0L;
                    for (int j = i; j < (i + 5); j++)
                    {
                        a += qArray[j].a;
                        b += qArray[j].a;
                    }
                    qArray[i] = new gQ<long, long>(a / 5L, b / 5L);
                }
                items.Add((double) i, fr.b(((double) qArray[i].a) / ((double) this.secondsPerUnit)));
                list2.Add((double) i, fr.b(((double) qArray[i].a) / ((double) this.secondsPerUnit)));
            }
            if (this.fillCurves)
            {
                Color white = Color.White;
                Color black = Color.FromArgb(80, DownColor);
                Color end = Color.FromArgb(80, UpColor);
                this.downloadCurve.b().a(new Fill(white, black, 45f));
                this.uploadCurve.b().a(new Fill(white, end, 45f));
            }
        }

        private static gQ<long, long> ToTotals(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> data)
        {
            if (data != null)
            {
                return new gQ<long, long>(Enumerable.Sum<TrafficItem<string>>(data.a(), item => item.b()), Enumerable.Sum<TrafficItem<string>>(data.a(), item => item.c()));
            }
            return new gQ<long, long>(0L, 0L);
        }

        private void FillBars()
        {
            this.downloadBars.q();
            this.uploadBars.q();
            for (int i = 0; i < this.displayedData.Length; i++)
            {
                if (this.displayedData[i] != null)
                {
                    this.downloadBars.a((double) i, fr.b((double) Enumerable.Sum<TrafficItem<string>>(this.displayedData[i].a(), item => item.b() / this.secondsPerUnit)));
                    this.uploadBars.a((double) i, fr.b((double) Enumerable.Sum<TrafficItem<string>>(this.displayedData[i].a(), item => item.c() / this.secondsPerUnit)));
                }
                else
                {
                    this.downloadBars.a((double) i, 0.0);
                    this.uploadBars.a((double) i, 0.0);
                }
            }
        }

        private BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> FilterByProcess(BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> data)
        {
            if (data == null)
            {
                return null;
            }
            BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string> filtered = new BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>();
            filtered.a(data.b());
            filtered.a(Enumerable.Where<TrafficItem<string>>(data.a(), item => item != null && item.a() != null && item.a().ToLower() == this.processFilter).ToArray<TrafficItem<string>>());
            return filtered;
        }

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

        private void OnBlinkTimerTick(object sender, EventArgs e)
        {
            if (base.ab() == null)
            {
                this.Paused = false;
            }
            else
            {
                this.pausedLabelVisible = !this.pausedLabelVisible;
                float x = (base.Width / 2) - 10;
                float num2 = ((global::c) base.ab().a(0)).o() * 9f;
                base.Invalidate(new Rectangle((int) x, (int) num2, 0x55, 15));
            }
        }
    }
}
