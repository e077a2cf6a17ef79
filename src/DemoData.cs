/*
 * Builds made-up data for a demo mode: a device report, a battery report, and synthetic pen
 * recordings that the real Analyses score. Recording draws one sample list per test from a Random
 * seeded by seed and kind, so the same inputs always give the same samples. Stroke, Scribble and
 * Add append contact samples spaced 1000/240 ms apart and finish each stroke with a lifted sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LanmeLio.PenTester {
internal static class DemoData {
    public static DigitizerReport Device() {
        var d = new DigitizerReport();
        d.Devices.Add(new Digitizer { Name = "13-inch pen display", Type = DigitizerType.IntegratedPen, PressureLevels = 4096, Tilt = true, Barrel = true, Eraser = true, MmPerPixel = 0.1 });
        d.Devices.Add(new Digitizer { Name = "Touch screen", Type = DigitizerType.Touch, MaxContacts = 10 });
        return d;
    }

    public static BtReport Battery() {
        var b = new BtReport();
        b.Pens.Add(new BtDevice { Name = "Active Pen", Level = 18, Connected = true });
        return b;
    }

    public static void FillResults(PenController controller) {
        var c = controller.NewContext();
        // Every test is scored from a seed-11 recording against a fresh context.
        foreach (var k in PenController.Order) controller.Results[k] = Analyses.Run(k, Recording(k, c, 11), c);
    }

    public static List<PenSample> Recording(TestKind kind, TestContext c, int seed) {
        // Seed 11 with kind index 1 gives 342.
        var rnd = new Random(seed * 31 + (int)kind);
        var l = new List<PenSample>();
        float w = c.Width, h = c.Height;
        // Two horizontal lines across the middle 60% of the width, at 35% and 65% of the height.
        Func<double, PointF> up = t => Pt(w * (.2 + .6 * t), h * .35), down = t => Pt(w * (.2 + .6 * t), h * .65);
        switch (kind) {
            case TestKind.Pressure:
                // Pressure ramps from about 5% to 95% with ±1% noise over 361 samples, a range of
                // about 90 points.
                Stroke(l, 360, t => Pt(w * (.15 + .7 * t), h * (.5 + .05 * Math.Sin(t * 6))), (s, t) => s.Pressure = (float)(.05 + .9 * t + N(rnd, .01)));
                break;
            case TestKind.Jitter:
                // Noise is ±0.05 mm when the pixel size is known, else ±0.5 px.
                var a = c.MmPerPixel == null ? .5 : .05 / c.MmPerPixel.Value;
                Stroke(l, 720, t => Pt(w * (.15 + .7 * t) + N(rnd, a), h * (.8 - .6 * t) + N(rnd, a)));
                break;
            case TestKind.Coverage:
                var ch = h / c.Rows;
                // One scribble per grid row, with at least 200 samples, kept 1 px inside the row.
                for (var r = 0; r < c.Rows; r++) Scribble(l, c, Math.Max(200, (int)w / 2), .6, new RectangleF(1, r * ch + 1, w - 2, ch - 2), rnd);
                break;
            case TestKind.Buttons:
                Stroke(l, 120, up, (s, t) => s.Barrel = true);
                Stroke(l, 120, down, (s, t) => s.Eraser = true);
                break;
            case TestKind.Hover:
                // Samples stay lifted, so all of them count as hover reports.
                Stroke(l, 480, t => Pt(w * (.15 + .7 * t), h * (.5 + .25 * Math.Sin(t * 9))), (s, t) => { s.Contact = false; s.Pressure = 0; });
                break;
            case TestKind.Rate:
                Stroke(l, 960, t => Pt(w * (.5 + .3 * Math.Cos(t * 13)), h * (.5 + .3 * Math.Sin(t * 13))),
                    (s, t) => s.Time += N(rnd, .3) + (rnd.Next(30) == 0 ? 18 + rnd.Next(12) : 0));
                break;
            case TestKind.Tilt:
                // The first stroke sweeps X tilt from -40 to 40 degrees with Y near zero, and the
                // second does the reverse.
                Stroke(l, 240, up, (s, t) => { s.TiltX = (float)(80 * t - 40); s.TiltY = (float)N(rnd, 5); });
                Stroke(l, 240, down, (s, t) => { s.TiltY = (float)(80 * t - 40); s.TiltX = (float)N(rnd, 5); });
                break;
        }
        return l;
    }

    public static void Scribble(List<PenSample> list, TestContext c, int count, double pressure, RectangleF area, Random rnd) {
        // sx is chosen so that count steps cover twice the width: one pass and back.
        double x = area.Left, y = area.Top, sx = 2 * area.Width / count, goal = area.Bottom;
        for (var i = 0; i < count; i++) {
            x += sx;
            // On passing an edge the step reverses and x moves back two steps, landing inside the
            // area.
            if (x > area.Right || x < area.Left) { sx = -sx; x += 2 * sx; }
            // y moves toward goal by 0.6 to 1.4 eighths of the height, never past it.
            y += Math.Sign(goal - y) * Math.Min(area.Height / 8 * (.6 + .8 * rnd.NextDouble()), Math.Abs(goal - y));
            // On reaching the goal, a new one is picked in the top or bottom fifth, opposite to
            // where y is.
            if (Math.Abs(goal - y) < .5) goal = goal > area.Top + area.Height / 2 ? area.Top + rnd.NextDouble() * area.Height * .2 : area.Bottom - rnd.NextDouble() * area.Height * .2;
            Add(list, x, y, pressure + N(rnd, .05));
        }
        Add(list, x, y, 0, false);
    }

    /// <summary>
    /// The demo picture: a looping curve, a line fading from firm to light, and eight short hatch
    /// strokes. Its captions sit at fixed fractions of the size.
    /// </summary>
    public static List<PenSample> Drawing(int w, int h, out List<DemoLabel> labels) {
        var l = new List<PenSample>();
        Stroke(l, 300, t => Pt(w * (.08 + .36 * t) + h * .06 * Math.Cos(t * 38), h * (.35 + .1 * Math.Sin(t * 38) + .05 * Math.Sin(t * 4))),
            (s, t) => s.Pressure = (float)(.45 + .3 * Math.Sin(t * 9)));
        Stroke(l, 160, t => Pt(w * (.08 + .36 * t), h * (.72 + .03 * Math.Sin(t * 5))), (s, t) => s.Pressure = (float)(.95 - .87 * t));
        for (var i = 0; i < 8; i++) {
            var x = w * (.58 + .03 * i);
            Stroke(l, 40, t => Pt(x + w * .1 * t, h * (.75 - .5 * t)), (s, t) => s.Pressure = .6f);
        }
        labels = new List<DemoLabel> {
            new DemoLabel { Text = "Curves: no gaps", At = Pt(w * .08, h * .12) },
            new DemoLabel { Text = "Pressure: firm to light", At = Pt(w * .08, h * .8) },
            new DemoLabel { Text = "Quick hatching", At = Pt(w * .58, h * .12) },
        };
        return l;
    }

    private static void Stroke(List<PenSample> l, int n, Func<double, PointF> at, Action<PenSample, double> set = null) {
        var q = PointF.Empty;
        // n + 1 samples with t running from 0 to 1, then a lifted sample at the last point.
        for (var i = 0; i <= n; i++) {
            var t = (double)i / n;
            q = at(t);
            var s = Add(l, q.X, q.Y, .5);
            set?.Invoke(s, t);
        }
        Add(l, q.X, q.Y, 0, false);
    }

    private static PenSample Add(List<PenSample> l, double x, double y, double p, bool contact = true) {
        // Each sample is 1000/240 ms after the previous one, so recordings run at 240 Hz before
        // any added noise.
        var s = new PenSample { X = (float)x, Y = (float)y, Pressure = (float)p, Kind = InputKind.Pen, Contact = contact, Time = l.Count == 0 ? 0 : l[l.Count - 1].Time + 1000.0 / 240 };
        l.Add(s);
        return s;
    }

    private static PointF Pt(double x, double y) { return new PointF((float)x, (float)y); }

    /// <summary>
    /// Uniform noise between -a and a.
    /// </summary>
    private static double N(Random rnd, double a) { return (rnd.NextDouble() - .5) * 2 * a; }
}

}
