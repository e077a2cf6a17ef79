/*
 * Provides the drawing canvas where pen tests are recorded, inside a card or over a whole screen.
 * CanvasCard holds a toolbar of controller actions and a PenSheet. The sheet turns Windows pointer
 * messages and mouse events into PenSamples, stamps them with a shared clock, and feeds them to
 * the PenController, which owns the sample lists. The sheet keeps a bitmap of drawn strokes that
 * grows by one segment per kept sample and is rebuilt when the list or size changes.
 * FullScreenForm hosts a second CanvasCard on the same controller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {

    internal sealed class CanvasCard : CardBase {
        public readonly PenSheet Sheet;
        /// <summary>
        /// Callbacks set by the host. Replay and Full screen read them only when clicked, so they
        /// can be assigned after construction.
        /// </summary>
        public Action FullScreenAction, ReplayAction, LiveChanged;
        public double? PenMmPerPixel;
        /// <summary>
        /// While false, the sheet drops all input.
        /// </summary>
        public bool Active = true;
        private readonly PenController c;
        private readonly FlatButton[] buttons;

        public CanvasCard(Theme t, PenController c) : base(t, "Canvas") {
            this.c = c;
            Sheet = new PenSheet(t, this, c);
            Func<string, string, Action, FlatButton> b = (text, glyph, a) => new FlatButton(t, text, glyph, text == "Done" ? ButtonKind.Primary : ButtonKind.Secondary, a);
            // Index order matters: 0 to 2 are test controls, 3 is Replay and 4 is Full screen,
            // which LayoutContent and Sync address by index.
            buttons = new[] { b("Done", Glyphs.CheckMark, c.Finish), b("Skip", null, c.Skip), b("Cancel", Glyphs.Cancel, c.Stop),
                b("Replay", Glyphs.Play, () => ReplayAction()), b("Full screen", Glyphs.Display, () => FullScreenAction()), b("Clear", Glyphs.Refresh, c.ClearDrawing) };
            Controls.Add(Sheet);
            Controls.AddRange(buttons);
        }

        public void Sync() {
            // Inside the full-screen form the same button closes it.
            buttons[4].Text = Parent is FullScreenForm ? "Close" : "Full screen";
            TitleNote = c.Running != null ? "Test: " + Names.Of(c.Running.Value) : "Pen, touch or mouse";
            Sheet.Rebuild();
            Changed();
        }

        public TestContext CreateContext() {
            // Cells are square, sized so that 18 columns or 6 rows fit. A 900 by 300 canvas gives
            // 50 px cells, 18 by 6, and 900 by 400 gives 18 by 8. The 0.01 keeps float rounding
            // from losing a column or row.
            float w = Math.Max(Sheet.Width, 50), h = Math.Max(Sheet.Height, 50), cell = Math.Min(w / 18, h / 6);
            return new TestContext { Width = w, Height = h, Cols = (int)(w / cell + .01), Rows = (int)(h / cell + .01), MmPerPixel = PenMmPerPixel };
        }

        /// <summary>
        /// Toolbar height plus a canvas half as high as the card is wide, kept between S(260) and
        /// S(460).
        /// </summary>
        protected override int ContentHeight(int width) { return T.S(44) + Math.Min(T.S(460), Math.Max(T.S(260), width / 2)); }

        protected override void LayoutContent(Rectangle r) {
            var x = r.Right + T.S(8);
            for (var i = 0; i < buttons.Length; i++) {
                var b = buttons[i];
                // Done, Skip and Cancel show only during a test. Replay shows only when no test
                // runs and a replay is set. Full screen and Clear always show.
                var show = i < 3 ? c.Running != null : i != 3 || c.Running == null && ReplayAction != null;
                b.Visible = show;
                // Lays visible buttons out right to left from the right edge with an 8-unit gap,
                // so Done ends up rightmost.
                if (show) b.SetBounds(x -= b.Preferred.Width + T.S(8), r.Y, b.Preferred.Width, b.Preferred.Height);
            }
            // The sheet fills everything below the toolbar row.
            Sheet.SetBounds(r.X, r.Y + T.S(44), r.Width, r.Height - T.S(44));
        }
    }

    internal sealed class PenSheet : Control {
        /// <summary>
        /// Captions for the demo drawing, painted only while the free-drawing list is shown.
        /// </summary>
        public List<DemoLabel> Labels = new List<DemoLabel>();
        public Action RealInput;
        /// <summary>
        /// One static clock for all sheets, so samples from both canvases share a millisecond time
        /// base.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly Theme t;
        private readonly CanvasCard card;
        private readonly PenController c;
        private Bitmap bmp;

        public PenSheet(Theme t, CanvasCard card, PenController c) { this.t = t; this.card = card; this.c = c; DoubleBuffered = true; BackColor = Palette.GreySoft; }

        public void Feed(PenSample p) {
            // The list reference is taken before feeding. A controller that swapped lists during
            // Feed is then detected, and the whole picture is redrawn.
            var s = c.Samples;
            var prev = s.LastOrDefault();
            c.Feed(p);
            if (s != c.Samples) Rebuild();
            // Only a kept sample is drawn, so the live picture matches a rebuild.
            else if (prev != null && s[s.Count - 1] == p) using (var g = Graphics.FromImage(bmp)) Segment(g, prev, p);
            Invalidate();
            card.LiveChanged?.Invoke();
        }

        public void Rebuild() {
            bmp?.Dispose();
            // At least 1 by 1, since a Bitmap cannot have a zero size while the control is
            // collapsed.
            bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (var g = Graphics.FromImage(bmp))
                for (var i = 1; i < c.Samples.Count; i++) Segment(g, c.Samples[i - 1], c.Samples[i]);
            Invalidate();
        }

        private void Segment(Graphics g, PenSample a, PenSample b) {
            Ui.Smooth(g);
            if (a.Contact && b.Contact)
                using (var pen = new Pen(b.Eraser ? Palette.Amber : b.Kind == InputKind.Pen ? Palette.Indigo : Palette.Text, t.S(1) + b.Pressure * t.S(7))) {
                    pen.StartCap = pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    g.DrawLine(pen, a.X, a.Y, b.X, b.Y);
                }
            // A pen in the air leaves a faint trace, so the hover test shows what was seen.
            else if (!a.Contact && !b.Contact && b.Kind == InputKind.Pen)
                using (var pen = new Pen(Palette.Faint, t.S(1))) g.DrawLine(pen, a.X, a.Y, b.X, b.Y);
        }

        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); Rebuild(); }

        protected override void OnPaint(PaintEventArgs e) {
            var g = e.Graphics;
            var x = c.Context;
            // The coverage grid fills in as the pen reaches each cell.
            if (c.Running == TestKind.Coverage) {
                float cw = x.Width / x.Cols, ch = x.Height / x.Rows;
                // A cell turns green as soon as any contact sample falls in it. Cell i sits at
                // column i % Cols and row i / Cols, the same indexing Coverage uses.
                var hit = new HashSet<int>(c.Samples.Where(p => p.Contact).Select(p => x.Cell(p.X, p.Y)));
                for (var i = 0; i < x.Cols * x.Rows; i++)
                    Ui.Fill(g, hit.Contains(i) ? Palette.Soft(Tone.Good) : Palette.Card, new RectangleF(i % x.Cols * cw + 1, i / x.Cols * ch + 1, cw - 2, ch - 2), t.S(4));
            }
            // The stroke bitmap starts transparent and is drawn after the grid, so strokes lie on
            // top and the grid shows between them.
            g.DrawImageUnscaled(bmp, 0, 0);
            if (c.Samples == c.Free) foreach (var l in Labels) Ui.TextAt(g, l.Text, t.Small, Palette.Muted, (int)l.At.X, (int)l.At.Y);
            if (c.Running != null) Ui.TextFit(g, Names.How(c.Running.Value), t.BodyBold, Palette.Ink(Tone.Info), 10, 8, Width - 20);
        }

        private void Input(PenSample p) {
            if (!card.Active) return;
            // Times come from the shared stopwatch, overwriting any time the caller set.
            p.Time = Clock.Elapsed.TotalMilliseconds;
            Feed(p);
            RealInput?.Invoke();
        }

        /// <summary>
        /// Mouse input has a fixed half pressure, and a move counts as contact while any button is
        /// held.
        /// </summary>
        private void Mouse(MouseEventArgs e, bool down) { Input(new PenSample { X = e.X, Y = e.Y, Kind = InputKind.Mouse, Pressure = .5f, Contact = down }); }
        protected override void OnMouseDown(MouseEventArgs e) { Mouse(e, true); }
        protected override void OnMouseMove(MouseEventArgs e) { Mouse(e, e.Button != MouseButtons.None); }
        protected override void OnMouseUp(MouseEventArgs e) { Mouse(e, false); }

        protected override void WndProc(ref Message m) {
            // The pointer id is the low 16 bits of WParam.
            uint id = (uint)m.WParam.ToInt64() & 0xFFFF, type;
            PenNative.POINTER_PEN_INFO pen = default;
            // Pen and touch come as pointer messages (update, down, up), from Windows only.
            if (m.Msg >= 0x0245 && m.Msg <= 0x0247 && PenNative.GetPointerType(id, out type) && type != PenNative.PT_MOUSE) {
                // A pen whose pen info cannot be read is recorded as touch. Only its base pointer
                // info is filled, leaving pressure, tilt and flags zero.
                var isPen = type == PenNative.PT_PEN && PenNative.GetPointerPenInfo(id, out pen);
                if (!isPen) PenNative.GetPointerInfo(id, out pen.pointerInfo);
                var at = PointToClient(pen.pointerInfo.ptPixelLocation);
                // Pen pressure is divided by 1024 to give a 0 to 1 value. Pointer messages handled
                // here are not passed to the base procedure. Mouse pointers are passed on and
                // arrive through the mouse handlers instead.
                Input(new PenSample {
                    X = at.X, Y = at.Y, Kind = isPen ? InputKind.Pen : InputKind.Touch, Contact = (pen.pointerInfo.pointerFlags & 4) != 0,
                    Pressure = isPen ? pen.pressure / 1024f : .5f, TiltX = pen.tiltX, TiltY = pen.tiltY, Twist = (int)pen.rotation,
                    Barrel = (pen.penFlags & 1) != 0, Eraser = (pen.penFlags & 6) != 0,
                });
            } else base.WndProc(ref m);
        }
    }

    // The canvas over a whole screen; Esc closes it.
    internal sealed class FullScreenForm : Form {
        public readonly CanvasCard Card;

        /// <summary>
        /// Covers the given screen rectangle without a border. The card's Full screen button is
        /// wired to Close, and Sync relabels it.
        /// </summary>
        public FullScreenForm(Theme t, PenController c, Rectangle screen, Action liveChanged) {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = screen;
            BackColor = Palette.Page;
            Padding = new Padding(t.S(12));
            Card = new CanvasCard(t, c) { Dock = DockStyle.Fill, LiveChanged = liveChanged, FullScreenAction = Close };
            Controls.Add(Card);
            // KeyPreview lets Esc reach the form even when the canvas has focus.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }
    }
}
