using System;
using System.Drawing;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {

    internal sealed class LiveCard : CardBase {
        public int? DemoRate;
        private readonly PenController c;

        public LiveCard(Theme t, PenController c) : base(t, "Live readings") { this.c = c; }

        protected override int ContentHeight(int width) { return T.S(48); }

        protected override void PaintContent(Graphics g, Rectangle r) {
            var p = c.Last ?? new PenSample();
            var v = new[] { "INPUT", p.Kind + (p.Contact ? ", down" : ""), "PRESSURE", (int)(p.Pressure * 100) + "%", "TILT X/Y", p.TiltX + "° " + p.TiltY + "°",
                "BUTTON", p.Eraser ? "Eraser" : p.Barrel ? "Barrel" : "–", "REPORTS", (DemoRate ?? c.Rate) + "/s" };
            for (var i = 0; i < v.Length; i += 2) {
                Ui.TextAt(g, v[i], T.Label, Palette.Muted, r.X + r.Width * i / 10, r.Y);
                Ui.TextFit(g, v[i + 1], T.BodyBold, Palette.Text, r.X + r.Width * i / 10, r.Y + T.S(20), r.Width / 5 - T.S(8));
            }
        }
    }

    internal sealed class SummaryCard : CardBase {
        private TestSummary s = new TestSummary();
        private Bitmap card;

        public SummaryCard(Theme t) : base(t, "Verdict") { Span = 4; }

        public void Set(TestSummary summary, Bitmap picture) {
            card?.Dispose();
            s = summary; card = picture;
            Changed();
        }

        protected override int ContentHeight(int width) { return T.S(44) + Ui.Height(s.Text, T.Body, width) + width * 2 / 3; }

        protected override void PaintContent(Graphics g, Rectangle r) {
            var tone = s.Tone == Tone.Neutral ? Tone.Info : s.Tone;
            var h = Ui.Height(s.Text, T.Body, r.Width);
            Ui.StatusIcon(g, tone, new RectangleF(r.X, r.Y, T.S(28), T.S(28)));
            Ui.TextFit(g, s.Headline, T.Subtitle, Palette.Ink(tone), r.X + T.S(38), r.Y, r.Width - T.S(38));
            Ui.TextBox(g, s.Text, T.Body, Palette.Text, new RectangleF(r.X, r.Y + T.S(36), r.Width, h));
            if (card != null) g.DrawImage(card, r.X, r.Y + T.S(44) + h, r.Width, r.Width * 2 / 3);
        }
    }

    internal sealed class CoverageCard : CardBase {
        private int[,] grid;

        public CoverageCard(Theme t) : base(t, "Dead-zone map") { Span = 6; }

        public void Set(int[,] grid, string caption) { this.grid = grid; TitleNote = caption; Changed(); }

        protected override int ContentHeight(int width) { return grid == null ? T.S(40) : width * grid.GetLength(1) / grid.GetLength(0); }

        protected override void PaintContent(Graphics g, Rectangle r) {
            if (grid == null) Ui.TextCentered(g, "Run the coverage test to see the map.", T.Body, Palette.Faint, r.X, r.Y + T.S(10), r.Width);
            else Draw(g, T, grid, r);
        }

        public static void Draw(Graphics g, Theme t, int[,] grid, RectangleF r) {
            int cols = grid.GetLength(0), rows = grid.GetLength(1);
            float cell = Math.Min((r.Width - 12) / cols, (r.Height - 12) / rows), x0 = r.X + (r.Width - cell * cols) / 2, y0 = r.Y + (r.Height - cell * rows) / 2;
            Ui.Fill(g, Palette.GreySoft, r, t.S(8));
            for (var i = 0; i < cols * rows; i++)
                Ui.Fill(g, new[] { Palette.Track, Palette.Green, Palette.Ink(Tone.Bad) }[grid[i % cols, i / cols]],
                    new RectangleF(x0 + i % cols * cell + 1, y0 + i / cols * cell + 1, cell - 2, cell - 2), cell / 6);
        }
    }
}
