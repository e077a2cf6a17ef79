/*
 * Main window of the pen tester: it scans for digitizers and Bluetooth pen batteries (or loads
 * sample data in demo mode), then lays out a column of cards around a drawing canvas. A single
 * PenController holds every test result and the free drawing, and its Changed event drives all
 * re-rendering through OnControllerChanged. Start runs the scan in the background and hands the
 * Scan to Render. Render keeps that Scan in last, and most actions do nothing until it is set. Two
 * timers handle a delayed rescan after a device change and the animated replay of the demo
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {

    /// <summary>
    /// The Pen & Stylus Tester shell.
    /// </summary>
    internal sealed class MainWindow : AppWindow {
        /// <summary>
        /// Never null after the constructor, so the flag and option lookups need no null checks.
        /// </summary>
        private readonly string[] args;
        private readonly FlatButton demoButton;
        private readonly NoticeCard notice;
        private readonly CanvasCard canvas;
        private readonly LiveCard live;
        /// <summary>
        /// Several of these cards get their Span in Render, where the width depends on whether a
        /// pen was found.
        /// </summary>
        private readonly ItemsCard tests, advice, devices, noPen, battery, steps, symptoms, notWorking;
        private readonly SummaryCard verdict;
        private readonly ChartCard pressureChart, lineChart, rateChart;
        private readonly CoverageCard coverage;
        private readonly PenTypeCard penType;
        private readonly CtaCard guideCta, laptopCta;
        private readonly ToolsCard tools;
        /// <summary>
        /// Shared by the canvas, the live card and the full-screen form; every result shown here is
        /// read back from it.
        /// </summary>
        private readonly PenController controller = new PenController();
        /// <summary>
        /// rescan delays a new scan after a device change, and replay feeds the demo drawing a few
        /// samples at a time.
        /// </summary>
        private readonly Timer rescan, replay;
        /// <summary>
        /// Non-null only while the full-screen form is open; the context source and the Sync target
        /// switch to it during that time.
        /// </summary>
        private FullScreenForm full;
        private bool demo;
        /// <summary>
        /// Stays null until the first scan succeeds; ToggleDemo sets it back to null so the next
        /// Render counts as a first render again.
        /// </summary>
        private Scan last;
        /// <summary>
        /// The generated demo samples, kept so Replay can feed them again.
        /// </summary>
        private List<PenSample> drawing;
        private List<DemoLabel> labels = new List<DemoLabel>();
        /// <summary>
        /// replayAt is the next index into drawing. drawnCount is the free-drawing sample count
        /// once the demo drawing is complete, which lets the window tell whether the user has drawn
        /// since.
        /// </summary>
        private int replayAt, drawnCount;

        private static readonly CultureInfo C = CultureInfo.InvariantCulture;

        public MainWindow(string[] args) : base(AppMark()) {
            this.args = args ?? new string[0];
            // Either flag starts the window in demo mode. The view option also makes LoadDemo
            // stage one test.
            demo = KitProgram.HasFlag(this.args, "--demo") || KitProgram.Option(this.args, "--demo-view") != null;

            InitialSize = new Size(1320, 900);
            PrivacyText = "Pen & Stylus Tester reads the pen, touch and mouse input on its own canvas, the list of digitizers and "
                + "the Bluetooth battery level Windows keeps for a paired pen. Drawings and results stay in memory until you close "
                + "the app or save a picture yourself. Nothing is uploaded, no serial numbers or addresses are read out, and no "
                + "setting is changed. Links open lanmelio.com in your browser.";

            AddHeaderButton("Refresh", Glyphs.Refresh, ButtonKind.Secondary, "Look for digitizers and pens again (F5). Results stay.", Start);
            demoButton = AddHeaderButton(demo ? "My PC" : "Demo", demo ? Glyphs.Computer : Glyphs.Play, ButtonKind.Secondary,
                "Switch between sample data and this PC", ToggleDemo);
            AddHeaderButton("Copy report", Glyphs.Copy, ButtonKind.Secondary, "Copy the results as text", CopyReport);
            AddHeaderButton("Save card", Glyphs.Save, ButtonKind.Secondary, "Save the result card as a PNG picture", SaveCard);
            AddStandardButtons("/apps/pen-stylus-tester");

            notice = new NoticeCard(T);
            canvas = new CanvasCard(T, controller);
            canvas.Active = true;
            canvas.FullScreenAction = OpenFullScreen;
            live = new LiveCard(T, controller);
            canvas.LiveChanged = () => live.Invalidate();
            // Any real pen, touch or mouse input drops the fixed demo rate, so the live card shows
            // measured values.
            canvas.Sheet.RealInput = () => live.DemoRate = null;
            // The demo drawing is rebuilt for the new size only while it is untouched. That means
            // the sample count still equals drawnCount, no replay is running, and no test is
            // running or shown, so nothing the user drew gets erased.
            canvas.Sheet.SizeChanged += (_, __) => {
                if (demo && drawing != null && !replay.Enabled && controller.Free.Count == drawnCount
                    && controller.Running == null && controller.Shown == null) {
                    Defer(DrawDemo);
                }
            };
            // Tests take their drawing context from the surface actually in use, so a test started
            // in full screen measures that surface.
            controller.ContextSource = () => (full != null ? full.Card : canvas).CreateContext();
            controller.Changed += OnControllerChanged;

            tests = new ItemsCard(T, "Guided tests"); tests.Span = 8;
            verdict = new SummaryCard(T);
            pressureChart = new ChartCard(T, "Pressure during the stroke"); pressureChart.YUnit = "%";
            pressureChart.YMin = 0; pressureChart.YMax = 100;
            pressureChart.EmptyText = "Run the pressure test to see the curve.";
            lineChart = new ChartCard(T, "Slow line: distance from straight");
            lineChart.EmptyText = "Run the slow diagonal line test to see the jitter.";
            lineChart.YFormat = "0.0#";
            // Bars with a percent axis: each bar is the share of reports that fell in one timing
            // bucket.
            rateChart = new ChartCard(T, "Time between reports (ms)"); rateChart.Kind = ChartKind.Bars; rateChart.YUnit = "%";
            rateChart.EmptyText = "Run the report rate test to see the timing.";
            coverage = new CoverageCard(T);
            advice = new ItemsCard(T, "What to try"); advice.Span = 6;
            notWorking = new ItemsCard(T, "Pen not working?"); notWorking.Span = 6;
            devices = new ItemsCard(T, "Digitizers Windows sees");
            noPen = new ItemsCard(T, "No pen digitizer found: what that means");
            battery = new ItemsCard(T, "Pen battery"); battery.Span = 6;
            penType = new PenTypeCard(T);
            penType.Picked = p => { RenderBatterySteps(); Relayout(); };
            steps = new ItemsCard(T, "Replace it safely"); steps.Span = 6;
            symptoms = new ItemsCard(T, "Signs of a low pen battery"); symptoms.Span = 6;
            guideCta = new CtaCard(T);
            laptopCta = new CtaCard(T); laptopCta.Accent = Palette.Indigo;
            tools = new ToolsCard(T, this);

            rescan = new Timer(); rescan.Interval = 1500;
            // While a test runs, the timer keeps ticking and the check repeats every 1.5 s, so a
            // rescan never interrupts a test. In demo mode the tick only stops the timer.
            rescan.Tick += (_, __) => {
                if (controller.Running != null) return;
                rescan.Stop();
                if (!demo) Start();
            };
            replay = new Timer(); replay.Interval = 30;
            replay.Tick += (_, __) => ReplayStep();
        }

        /// <summary>
        /// Uses the mark that "pen" parses to, unless parsing gives back the Analyzer instance; in
        /// that case it builds its own arrow-up mark.
        /// </summary>
        private static MarkStyle AppMark() {
            var reported = MarkStyle.Parse("pen");
            if (!object.ReferenceEquals(reported, MarkStyle.Analyzer)) return reported;
            return new MarkStyle(MarkGlyph.ArrowUp, Color.FromArgb(0xf9, 0x73, 0x16), Color.FromArgb(0xc0, 0x26, 0xd3));
        }

        /// <summary>
        /// The first scan starts only once the window is visible, so the busy panel has somewhere
        /// to show.
        /// </summary>
        protected override void OnShown(EventArgs e) { base.OnShown(e); Start(); }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == Keys.F5) { Start(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void WndProc(ref Message m) {
            // Reacts only after a first scan and outside demo mode, so it never replaces sample
            // data or races the first scan.
            if (m.Msg == 0x0219 && m.WParam.ToInt64() == 7 && last != null && !demo) {
                // Restarting the timer on each message means a burst of messages leads to a single
                // scan 1.5 s after the last one.
                PenNative.ForgetMaps();
                rescan.Stop();
                rescan.Start();
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) { rescan.Dispose(); replay.Dispose(); }
            base.Dispose(disposing);
        }

        // ---------------------------------------------------------------- scanning and rendering

        private void Start() {
            // Captured before going async, so the background scan uses the mode in effect at the
            // call even if demo is toggled meanwhile.
            var useDemo = demo;
            // The busy panel shows only on the first scan; a refresh keeps the old results on
            // screen until Render replaces them.
            if (last == null) {
                SetSubtitle(useDemo ? "Demo data" : "Looking for pen digitizers…");
                ShowBusy("Looking for pens and digitizers", "This takes a second or two.");
            }
            // The first delegate builds the Scan off the UI thread, Render gets it on success, and
            // the last one handles a failure. Machine info is always read from this PC, even in
            // demo mode.
            this.RunAsync(() => new Scan {
                Digitizers = useDemo ? DemoData.Device() : Digitizers.Collect(),
                Bluetooth = useDemo ? DemoData.Battery() : PenBattery.Collect(new RealPnp()),
                Machine = MachineInfo.Collect(),
            }, Render, ex => {
                KitProgram.LogError(ex);
                SetSubtitle("Something went wrong");
                var message = ShowMessage(Tone.Bad, "Could not look for digitizers", ex.Message);
                message.AddAction("Try again", ButtonKind.Primary, Glyphs.Refresh, Start);
                message.AddAction("Show demo", ButtonKind.Secondary, Glyphs.Play, ShowDemo);
                // Without this the busy state would stay up after a failed first scan.
                ContentReady();
            });
        }

        /// <summary>
        /// Clears the scan, the drawing, every result and the labels, then rescans. Because last is
        /// null again, Render treats the result as a first render, and in demo mode that loads the
        /// sample results.
        /// </summary>
        private void ToggleDemo() {
            demo = !demo;
            demoButton.Glyph = demo ? Glyphs.Computer : Glyphs.Play;
            Header.Relabel(demoButton, demo ? "My PC" : "Demo");
            replay.Stop();
            last = null;
            drawing = null;
            controller.Reset();
            canvas.Sheet.Labels = new List<DemoLabel>();
            Start();
        }

        private void ShowDemo() { if (!demo) ToggleDemo(); }

        /// <summary>
        /// Fills sample results and draws the demo picture. With --demo-view it then stages one
        /// test: "pressure-result" becomes "pressure", which parses case-insensitively to
        /// TestKind.Pressure. That result is removed, the test is restarted and fed a recording,
        /// and it is finished only because of the "-result" suffix. Without the suffix the test
        /// stays mid-run.
        /// </summary>
        private void LoadDemo() {
            DemoData.FillResults(controller);
            DrawDemo();
            var onlyView = KitProgram.Option(args, "--demo-view");
            if (onlyView == null) return;
            TestKind only;
            // Options that don't parse to a test kind are ignored, leaving the plain demo.
            if (!Enum.TryParse(onlyView.Replace("-result", ""), true, out only)) return;
            controller.Results.Remove(only);
            controller.Start(only);
            var c = controller.Context; List<PenSample> strokes;
            // The coverage scribble stays in a box measured in grid cells: it starts at column 16
            // and row 5, is two cells wide and one cell tall, and is grown by 2 units on each
            // side. The scribble uses 1000 samples and a fixed seed, so it looks the same on every
            // run.
            if (only == TestKind.Coverage) {
                strokes = new List<PenSample>();
                DemoData.Scribble(strokes, c, 1000, 0.64,
                    RectangleF.Inflate(new RectangleF(c.Width / c.Cols * 16f, c.Height / c.Rows * 5f, c.Width / c.Cols * 2f, c.Height / c.Rows), 2f, 2f), new Random(5));
                strokes.RemoveAt(strokes.Count - 1);
            } else strokes = DemoData.Recording(only, c, 7);
            foreach (var p in strokes) canvas.Sheet.Feed(p);
            if (onlyView.EndsWith("-result", StringComparison.OrdinalIgnoreCase)) controller.Finish();
        }

        private void DrawDemo() {
            replay.Stop();
            controller.ClearDrawing();
            // On a sheet under 50 units wide, nothing is drawn and the canvas is left cleared.
            if (canvas.Sheet.Width < 50) return;
            drawing = DemoData.Drawing(canvas.Sheet.Width, canvas.Sheet.Height, out labels);
            canvas.Sheet.Labels = labels;
            foreach (var p in drawing) canvas.Sheet.Feed(p);
            // Recorded after feeding, so the resize handler and ReplayStep can compare the current
            // count against it.
            drawnCount = controller.Free.Count;
            canvas.Sheet.Rebuild();
            // Shows a fixed 240 until real input arrives and RealInput clears it.
            live.DemoRate = 240;
            live.Invalidate();
        }

        /// <summary>
        /// Clears the drawing but keeps the labels, then lets the timer feed the stored samples
        /// from the start.
        /// </summary>
        private void Replay() {
            if (drawing == null) return;
            controller.ClearDrawing();
            canvas.Sheet.Labels = labels;
            canvas.Sheet.Invalidate();
            replayAt = 0;
            replay.Start();
        }

        private void ReplayStep() {
            // Stops when demo mode ended, the drawing is gone, a test is running or shown, or
            // every sample has been fed. drawnCount is taken again at that point so a later resize
            // can still rebuild.
            if (!demo || drawing == null || controller.Running != null || controller.Shown != null || replayAt >= drawing.Count) {
                replay.Stop();
                drawnCount = controller.Free.Count;
                return;
            }
            // Feeds 24 samples per 30 ms tick; a 2400-sample drawing takes 100 ticks, at least 3
            // s.
            for (var step = 0; step < 24 && replayAt < drawing.Count; step++) canvas.Sheet.Feed(drawing[replayAt++]);
        }

        private void OnControllerChanged() {
            // An empty free drawing also drops the demo labels, so Clear leaves no captions
            // floating on a blank sheet.
            if (controller.Free.Count == 0) canvas.Sheet.Labels = new List<DemoLabel>();
            if (full != null) full.Card.Sync(); else canvas.Sync();
            live.Invalidate();
            // Before the first scan only the canvas and live card react; the result cards are not
            // laid out yet.
            if (last == null) return;
            RenderResults();
            // Scrolls back to the canvas when a test starts, but not in full screen, where the
            // main window is hidden behind the form.
            if (controller.Running != null && full == null) ScrollToTop();
            Relayout();
        }

        private void OpenFullScreen() {
            if (full != null) return;
            var screen = Screen.FromControl(this).Bounds;
            // Read before the form exists, because opening it changes which surface the context
            // source returns.
            var wasRunning = controller.Running != null;
            full = new FullScreenForm(T, controller, screen, () => live.Invalidate());
            canvas.Active = false;
            full.FormClosed += delegate {
                // full is cleared before Stop, so anything reacting to the stop syncs the main
                // canvas and not the closing form.
                var closed = full; full = null;
                canvas.Active = true;
                controller.Stop();
                closed.Dispose();
                Activate();
            };
            // Carries the pen scale over so millimetre values match between the two surfaces.
            full.Card.PenMmPerPixel = canvas.PenMmPerPixel;
            full.Show(this);
            // A running test is restarted so it gets a fresh context from the full-screen card.
            if (wasRunning) controller.Restart(); else full.Card.Sync();
        }

        private void StartTest(TestKind kind) {
            replay.Stop();
            // Stops the demo replay first, so no replayed samples are fed into the test. The
            // scroll and start are deferred.
            Defer(() => { ScrollToTop(); controller.Start(kind); });
        }

        private void Render(Scan s) {
            // Taken before last is overwritten; it decides both the card animation and whether
            // demo results get loaded.
            var first = last == null;
            last = s;
            SetSubtitle(demo ? "Demo data · 13-inch pen display" : (s.Machine == null ? "" : s.Machine.DisplayName));
            RenderNotice(s);
            canvas.ReplayAction = demo ? Replay : (Action)null;
            // The millimetre scale is used only for a real pen; demo data and mouse-only PCs fall
            // back to pixel units.
            canvas.PenMmPerPixel = demo || s.Digitizers.Pen == null ? (double?)null : s.Digitizers.Pen.MmPerPixel;
            live.DemoRate = null;
            RenderDevices(s);
            RenderBattery(s);
            RenderResults();
            notWorking.SetItems(Advice.NotWorking());
            symptoms.SetItems(BatteryGuide.Symptoms());
            RenderCta(s);

            var pen = s.Digitizers.HasPen;
            var cards = new List<CardBase>();
            if (notice.HasContent) cards.Add(notice);
            cards.AddRange(new CardBase[] { canvas, live });
            // Without a pen, the device list and the no-pen help sit side by side (4 + 8) just
            // under the canvas, ahead of the tests. With a pen, the verdict and tests come first
            // and the device list moves down next to the battery card.
            if (!pen) { devices.Span = 4; noPen.Span = 8; cards.AddRange(new CardBase[] { devices, noPen, tests, verdict }); }
            else cards.AddRange(new CardBase[] { verdict, tests });
            cards.AddRange(new CardBase[] { pressureChart, lineChart, coverage, rateChart, advice, notWorking, penType, steps, symptoms });
            if (pen) devices.Span = 6;
            battery.Span = pen ? 6 : 12;
            if (pen) cards.Add(devices);
            cards.AddRange(new CardBase[] { battery, guideCta });
            // The laptop card shows when there is no pen, or when the coverage test scored bad.
            if (!pen || NeedsScreen()) cards.Add(laptopCta);
            cards.Add(tools);
            ShowCards(first, cards.ToArray());
            canvas.Sync();
            // Demo results load only after the cards are shown, so the canvas has its real size
            // when DrawDemo measures it.
            if (first && demo) { LoadDemo(); RenderResults(); Relayout(); }
            ContentReady();
        }

        private bool NeedsScreen() {
            var c = controller.ResultOf(TestKind.Coverage);
            // Only a scored coverage result with a bad tone counts; unscored or retry results
            // never show the laptop card.
            return c != null && c.Scored && c.Tone == Tone.Bad;
        }

        private void RenderNotice(Scan s) {
            var d = s.Digitizers;
            if (demo) {
                notice.Set(Tone.Info, "Demo data: generated strokes and results of a sample pen with a low battery. Draw or run a test yourself, or click \"My PC\" to check this computer.", "Check my PC", ToggleDemo);
                return;
            }
            if (d.Presence == PenPresence.Blocked) {
                // Problem code 22 is reported as "turned off"; any other code as "does not start".
                notice.Set(Tone.Bad, "Windows knows a pen digitizer on this PC, but it " + (d.BlockedPen.Problem == 22 ? "is turned off" : "does not start")
                    + " (code " + d.BlockedPen.Problem + "). Details are in \"Digitizers Windows sees\".", "Show demo", ShowDemo);
            } else if (!d.HasPen && d.Remote) {
                notice.Set(Tone.Warn, "This is a Remote Desktop session and Windows shows no pen digitizer in it. Run the app on the device the pen touches. Here the canvas works with the mouse, and the demo shows a full result.", "Show demo", ShowDemo);
            } else if (!d.HasPen) {
                notice.Set(Tone.Warn, (d.Presence == PenPresence.TouchOnly ? "This PC has a touchscreen, but Windows reports no pen digitizer." : "Windows reports no pen digitizer on this PC" + (s.Machine != null && s.Machine.IsVirtualMachine ? " (it looks like a virtual machine)" : "") + ".")
                    + " An active pen can't write here. The canvas still works with " + (d.Presence == PenPresence.TouchOnly ? "a finger or the mouse" : "the mouse") + ", and the demo shows a full result.", "Show demo", ShowDemo);
            } else if (s.Bluetooth.PenLevel != null && s.Bluetooth.PenLevel.Value <= 25) {
                var low = s.Bluetooth.PenLevel.Value;
                notice.Set(low <= 10 ? Tone.Bad : Tone.Warn, "The pen battery is at " + low + "%. Change or charge it first, or the tests may blame the pen for an empty battery.");
            } else notice.Set(Tone.Neutral, null);
        }

        /// <summary>
        /// Builds one row per test in PenController.Order. A running test shows how to do it; a
        /// skipped one says "Skipped"; a finished one shows its value, headline and up to four
        /// metric chips. Results marked Retry show "Not judged" and no chips.
        /// </summary>
        private void RenderResults() {
            var summary = controller.Summary;
            var rows = new List<Item>();
            foreach (var kind in PenController.Order) {
                var r = controller.ResultOf(kind);
                var running = controller.Running == kind;
                var it = new Item { Title = Names.Of(kind) };
                if (r == null || running) {
                    it.Tone = Tone.Info;
                    it.Glyph = Names.Glyph(kind);
                    it.Detail = running ? "Running on the canvas now. " + Names.How(kind) : Names.What(kind);
                    it.Running = running;
                } else if (r.State == TestState.Skipped) {
                    it.Tone = Tone.Neutral; it.Value = "Skipped"; it.Detail = r.Detail;
                } else {
                    // Unscored results never take the result's tone: they show Info when a retry
                    // is asked for and Neutral otherwise.
                    it.Tone = r.Scored ? r.Tone : (r.Retry ? Tone.Info : Tone.Neutral);
                    it.Value = r.Retry ? "Not judged" : r.Value;
                    it.PlainValue = true;
                    it.Detail = r.Headline + ". " + r.Detail;
                    if (!r.Retry) foreach (var m in r.Metrics.Take(4)) it.Chip(m.Key + ": " + m.Value, Tone.Neutral);
                }
                // The button says Start with no result, "Run it" after a skip, and Retry
                // otherwise, including while the test is running.
                it.WithAction(r == null ? "Start" : (r.State == TestState.Skipped ? "Run it" : "Retry"), null, () => StartTest(kind));
                rows.Add(it);
            }
            tests.SetItems(rows);
            tests.TitleNote = summary.Counted + " of " + PenController.Order.Length + " done with a pen" + (summary.Skipped > 0 ? " · " + summary.Skipped + " skipped" : "");
            // The verdict card is rebuilt only between tests and after a scan, because the report
            // needs the scan data.
            if (controller.Running == null && last != null)
                verdict.Set(summary, Report.Card(controller, last.Digitizers, last.Bluetooth, PcName, demo, Mark, DateTime.Now));
            RenderCharts();
            var level = last == null ? null : last.Bluetooth.PenLevel;
            // With no counted tests and a battery above 25% or unknown, fixed tips show. A low
            // battery, such as 20%, brings up the real advice even before any test.
            if (summary.Counted == 0 && (level == null || level > 25)) {
                advice.SetItems(new[] {
                    new Item(Tone.Info, "Run the guided tests first", "Then this list shows what to do, most likely cause first.") { Glyph = Glyphs.Play },
                    new Item(Tone.Info, "Hold the pen as you always do", "Rest your hand on the screen. That way the test also shows how well your palm is ignored.") { Glyph = "\uE76D" },
                    new Item(Tone.Info, "Repeat a test that looks bad", "One hasty stroke proves nothing. A fault shows up again in the same place or at the same moment.") { Glyph = Glyphs.Refresh },
                });
            } else advice.SetItems(Advice.For(controller.Results, last == null ? new DigitizerReport() : last.Digitizers, level));
        }

        private void RenderCharts() {
            var pressure = controller.ResultOf(TestKind.Pressure);
            var line = controller.ResultOf(TestKind.Jitter);
            var rate = controller.ResultOf(TestKind.Rate);
            var reach = controller.ResultOf(TestKind.Coverage);
            pressureChart.SetData(pressure == null || pressure.Series == null ? null : new[] { new ChartSeries("Pressure", Palette.Indigo, pressure.Series) },
                pressure == null ? null : pressure.Labels);
            if (line != null && line.Series != null) {
                // The 0.45 mm alarm lines apply only to millimetre data. Scaling the alarm by 1.35
                // keeps them inside the axis: with a 0.3 mm peak, NiceStep gets 0.6075 / 2, and
                // with a 1.0 mm peak it gets 1.02 / 2. The axis is symmetric around zero.
                var alarm = line.Unit == "mm" ? 0.45 : 0;
                var bound = 2 * Ui.NiceStep(Math.Max(alarm * 1.35, line.Series.Max(v => Math.Abs(v)) * 1.02) / 2);
                lineChart.YUnit = " " + line.Unit; lineChart.YMin = -bound; lineChart.YMax = bound;
                lineChart.SetData(new[] { new ChartSeries("Distance from the best-fit line", Palette.Indigo, line.Series) }, line.Labels);
                lineChart.SetLines(alarm > 0
                    ? new[] { new ChartLine(alarm, "0.45 mm", Palette.Amber), new ChartLine(-alarm, "", Palette.Amber) }
                    : null);
            } else { lineChart.SetData(null, null); lineChart.SetLines(null); }
            rateChart.SetData(rate == null || rate.Series == null ? null : new[] { new ChartSeries("Share of reports", Palette.Green, rate.Series) },
                rate == null ? null : rate.Labels);
            coverage.Set(reach == null ? null : reach.Coverage, reach == null || reach.Coverage == null ? null : reach.Value + " reached");
        }

        private void RenderDevices(Scan s) {
            var rows = Digitizers.Items(s.Digitizers);
            // Prefers the first bad row; otherwise it takes the row at the first pen device's
            // index. With no pen, FindIndex gives -1, which is clamped to row 0.
            var pick = rows.FirstOrDefault(i => i.Tone == Tone.Bad) ?? rows[Math.Max(0, s.Digitizers.Devices.FindIndex(d => d.IsPen))];
            // Pen settings when a pen exists, Device Manager otherwise.
            pick.WithAction(s.Digitizers.HasPen ? "Pen settings" : "Device Manager",
                s.Digitizers.HasPen ? Glyphs.Settings : Glyphs.Computer, () => Open(s.Digitizers.HasPen ? "ms-settings:pen" : "devmgmt.msc"));
            devices.SetItems(rows);
            noPen.SetItems(Digitizers.NoPenHelp(s.Digitizers));
        }

        private void RenderBattery(Scan s) {
            var rows = new List<Item>();
            foreach (var p in s.Bluetooth.Pens) {
                var it = new Item(p.Tone, Fmt.Short(p.Name, 40),
                    p.Level == null ? "Windows has no battery level for this pen. Many pens send it only to their own app, or not at all. Use the guide above." :
                    (p.Level.Value <= 25 ? "Low. Change or charge it soon. " : "") + "This is the level Windows keeps for the pen; it can lag behind by hours.")
                    { Glyph = Glyphs.Battery };
                it.Value = p.Level == null ? "No level" : p.Level + "%";
                if (p.Connected != null) it.Chip(p.Connected.Value ? "Connected" : "Not connected now", p.Connected.Value ? Tone.Good : Tone.Neutral);
                rows.Add(it);
            }
            if (rows.Count == 0) rows.Add(new Item(Tone.Neutral, "No Bluetooth pen paired",
                "Most pens write without Bluetooth, and then Windows can't know their battery level. Use the guide above to find out which battery yours has."));
            var others = s.Bluetooth.OthersWithLevel.Take(3).ToList();
            // Other devices' levels show only when no paired pen reports one, limited to three
            // names, in case the pen is listed under another name.
            if (others.Count > 0 && !s.Bluetooth.Pens.Any(p => p.Level != null))
                rows.Add(new Item(Tone.Info, "Other Bluetooth devices with a level", string.Join(", ",
                    others.Select(o => Fmt.Short(o.Name, 28) + " " + o.Level + "%")) + ". Is one of them your pen under another name?") { Glyph = Glyphs.Bluetooth });
            rows.Add(new Item(Tone.Info, "See it in Windows", "Settings, Bluetooth and devices shows the same level next to the pen's name when the pen sends one.")
                { Glyph = Glyphs.Settings }.WithAction("Open", null, () => Open("ms-settings:bluetooth")));
            battery.SetItems(rows);
            RenderBatterySteps();
        }

        private void RenderBatterySteps() {
            var type = penType.Selected;
            var rows = BatteryGuide.Steps(type);
            var slug = BatteryGuide.LinkType(type);
            // The shop link goes on the third step only when the chosen pen type maps to a link
            // type.
            if (slug != null)
                rows[2].WithAction(type == PenPower.Aaaa ? "Find AAAA batteries" : "Find button cells", Glyphs.Cart,
                    () => Links.Open(this, SiteLinks.Go("device-battery", SiteLinks.Query(new[] { "type", slug }))));
            steps.Title = type == PenPower.None ? "A pen without a battery" : (type == PenPower.ButtonCells ? "Replace the button cells safely"
                : (type == PenPower.Aaaa ? "Replace the AAAA battery safely" : "Charge it properly"));
            steps.SetItems(rows);
        }

        private void RenderCta(Scan s) {
            guideCta.Set("Pen batteries explained", "Which cells pens use, how to find the right size, how long they last and what to do when a pen stops writing.",
                "Open the pen battery guide");
            guideCta.PrimaryAction = () => Links.Open(this, SiteLinks.Go("guide", SiteLinks.Query(new[] { "topic", "pen-battery" })));
            laptopCta.Set(s.Digitizers.HasPen ? "Screen sensor damaged?" : "Looking for a laptop that takes a pen?",
                s.Digitizers.HasPen ? "If a second pen fails in the same squares, compare a screen repair with a new pen-ready laptop." :
                "See laptops and 2-in-1s for drawing and creative work. Check on the product page that the exact model supports an active pen.", "See laptops");
            laptopCta.PrimaryAction = () => Links.Open(this, SiteLinks.Go("new-laptop", SiteLinks.Query(new[] { "use", "creator" })));
        }

        private void Open(string target) {
            try {
                // Shell execution lets settings URIs and the .msc name open through their Windows
                // handlers. The returned Process is disposed right away.
                var start = new ProcessStartInfo(target) { UseShellExecute = true };
                using (Process.Start(start)) { }
            } catch (Win32Exception ex) {
                Say("Windows could not open it.\n\n" + ex.Message, MessageBoxIcon.Exclamation);
            } catch (InvalidOperationException ex) {
                Say("Windows could not open it.\n\n" + ex.Message, MessageBoxIcon.Exclamation);
            }
        }

        private void Say(string text, MessageBoxIcon icon) { MessageBox.Show(this, text, AppInfo.ProductName, MessageBoxButtons.OK, icon); }

        // ---------------------------------------------------------------- report

        private string PcName { get { return demo ? "Sample 13-inch pen display" : (last == null || last.Machine == null ? "" : last.Machine.DisplayName); } }

        /// <summary>
        /// Does nothing before the first scan. A clipboard held by another program raises
        /// ExternalException, which is shown as "busy".
        /// </summary>
        private void CopyReport() {
            if (last == null) return;
            try {
                Clipboard.SetText(Report.Text(controller, last.Digitizers, last.Bluetooth, PcName, demo, DateTime.Now));
                SetSubtitle("Report copied to the clipboard");
            } catch (ExternalException) { Say("The clipboard is busy. Please try again.", MessageBoxIcon.Asterisk); }
        }

        /// <summary>
        /// The default file name uses the invariant culture, so its digits and separators don't
        /// follow the user's locale. The bitmap is disposed right after saving, and only the
        /// expected file and clipboard errors are caught.
        /// </summary>
        private void SaveCard() {
            if (last == null) return;
            using (var dialog = new SaveFileDialog()) {
                dialog.Title = "Save the result card";
                dialog.Filter = "PNG picture|*.png";
                dialog.FileName = "pen-test-" + DateTime.Now.ToString("yyyy-MM-dd", C) + ".png";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try {
                    using (var bmp = Report.Card(controller, last.Digitizers, last.Bluetooth, PcName, demo, Mark, DateTime.Now)) bmp.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    SetSubtitle("Result card saved");
                } catch (ExternalException ex) { Say("Could not save the picture.\n\n" + ex.Message, MessageBoxIcon.Exclamation); }
                  catch (IOException ex) { Say("Could not save the picture.\n\n" + ex.Message, MessageBoxIcon.Exclamation); }
                  catch (UnauthorizedAccessException ex) { Say("Could not save the picture.\n\n" + ex.Message, MessageBoxIcon.Exclamation); }
            }
        }
    }
}
