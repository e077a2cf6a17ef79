/*
 * Scores one recorded pen test into a TestResult. Run keeps the pen samples, rejects recordings
 * that are mostly another input or too short, and then dispatches by TestKind to one scoring
 * method. Each scorer fills Value, an optional Series or Coverage grid for a chart, and Metrics
 * through M. It also sets a tone, headline and detail through J. The arrays indexed by (int)kind
 * assume the TestKind order Pressure, Jitter, Coverage, Buttons, Hover, Rate, Tilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal static class Analyses {
    public static TestResult Run(TestKind kind, IList<PenSample> samples, TestContext c) {
        // Lengths are reported in millimetres only when the context knows the pixel size. Pressure
        // and Rate later replace this unit with a percentage.
        var r = new TestResult { State = TestState.Done, Unit = c.MmPerPixel != null ? "mm" : "px" };
        var pen = samples.Where(p => p.Kind == InputKind.Pen).ToList();
        // Samples in contact feed Pressure, Jitter and Coverage, while the other tests use every
        // pen sample, hovering ones included. The minimum count per kind is 20, 30, 9, 10, 10, 51
        // and 20 in TestKind order; below it the result asks for a retry.
        var down = pen.Where(p => p.Contact).ToList();
        // Fewer than half pen samples means another input was used. With 10 pen samples out of 30,
        // 20 < 30, and the headline names the kind of the first non-pen sample.
        if (pen.Count * 2 < samples.Count) {
            r.Headline = "No pen used: " + samples.First(p => p.Kind != InputKind.Pen).Kind.ToString().ToLower() + " input";
            r.Detail = "Only a pen shows this.";
        } else if ((kind < TestKind.Buttons ? down : pen).Count < new[] { 20, 30, 9, 10, 10, 51, 20 }[(int)kind]) Retry(r);
        else {
            r.Scored = true;
            // Only the scorer at the kind's index runs, and it may still turn the result into a
            // retry when its own check fails.
            new Action[] { () => Pressure(r, down), () => Jitter(r, down, c), () => Coverage(r, down, c), () => Buttons(r, pen),
                () => Hover(r, pen, c), () => Rate(r, pen), () => Tilt(r, pen) }[(int)kind]();
        }
        return r;
    }

    private static void Retry(TestResult r) {
        r.Scored = false; r.Retry = true;
        r.Headline = "Too little input"; r.Detail = "Run it again.";
    }

    /// <summary>
    /// A level of 0, 1 or 2 picks Good, Warn or Bad, plus the headline and detail at t[2·level] and
    /// t[2·level+1]. Callers therefore pass six strings in that order.
    /// </summary>
    private static void J(TestResult r, int level, params string[] t) {
        r.Tone = new[] { Tone.Good, Tone.Warn, Tone.Bad }[level];
        r.Headline = t[level * 2]; r.Detail = t[level * 2 + 1];
    }

    /// <summary>
    /// kv alternates metric name and value.
    /// </summary>
    private static void M(TestResult r, params string[] kv) { for (var i = 0; i < kv.Length; i += 2) r.Metrics.Add(new KeyValuePair<string, string>(kv[i], kv[i + 1])); }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal mark whatever the user's locale.
    /// </summary>
    private static string F(double v, string f = "0") { return v.ToString(f, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Resamples any series to 80 points by index. With n = 360, point 1 reads index 4 and point 79
    /// reads index 359, so the first and last samples are always kept.
    /// </summary>
    private static double[] Curve(int n, Func<int, double> f) { return Enumerable.Range(0, 80).Select(i => f(i * (n - 1) / 79)).ToArray(); }

    private static void Pressure(TestResult r, List<PenSample> s) {
        // Extremes are in percent. levels counts distinct pressures after rounding down to 1/1024
        // steps, so a driver that reports few steps shows few levels.
        double lo = s.Min(p => p.Pressure) * 100, hi = s.Max(p => p.Pressure) * 100;
        var levels = s.Select(p => (int)(p.Pressure * 1024)).Distinct().Count();
        r.Series = Curve(s.Count, i => s[i].Pressure * 100);
        r.Unit = "%"; r.Value = F(lo) + "–" + F(hi) + "%";
        M(r, "Range", F(hi - lo) + "%", "Levels seen", F(levels));
        // Good needs a range of 60 points and 20 levels, and Warn needs 25 points. A stroke from
        // 5% to 95% spans 90.
        J(r, hi - lo >= 60 && levels >= 20 ? 0 : hi - lo >= 25 ? 1 : 2, "Pressure follows the pen", "", "Narrow range", "Swap a worn nib.",
            "Pressure barely changes", "Install the pen maker's driver.");
    }

    private static void Jitter(TestResult r, List<PenSample> s, TestContext c) {
        // k converts pixels to millimetres when the size is known. The limit is 0.45 mm or 3 px,
        // and anything up to twice the limit only warns.
        double mx = s.Average(p => p.X), my = s.Average(p => p.Y), k = c.MmPerPixel ?? 1, limit = c.MmPerPixel != null ? .45 : 3;
        // The best-fit line runs through the mean along the points' main axis.
        var a = Math.Atan2(2 * s.Sum(p => (p.X - mx) * (p.Y - my)), s.Sum(p => (p.X - mx) * (p.X - mx) - (p.Y - my) * (p.Y - my))) / 2;
        // along is each point's position on that line, in pixels. d is its signed distance from
        // the line, in the result's unit.
        var along = s.Select(p => (p.X - mx) * Math.Cos(a) + (p.Y - my) * Math.Sin(a)).ToList();
        var d = s.Select(p => ((p.Y - my) * Math.Cos(a) - (p.X - mx) * Math.Sin(a)) * k).ToArray();
        var abs = d.Select(Math.Abs).OrderBy(v => v).ToList();
        // p95 is the 95th percentile deviation: with 721 samples it reads sorted index 684. A line
        // shorter than 150 px along its axis gives too little to judge.
        double len = along.Max() - along.Min(), p95 = abs[abs.Count * 19 / 20];
        if (len < 150) { Retry(r); return; }
        r.Series = Curve(s.Count, i => d[i]);
        r.Value = F(p95, "0.00") + " " + r.Unit;
        M(r, "Largest", F(abs.Last(), "0.00") + " " + r.Unit);
        J(r, p95 <= limit ? 0 : p95 <= limit * 2 ? 1 : 2, "Straight and steady", "", "Slight wobble", "Apps often smooth it.",
            "Wobbly line", "Check the battery and the nib.");
    }

    private static void Coverage(TestResult r, List<PenSample> s, TestContext c) {
        int cols = c.Cols, rows = c.Rows, n = cols * rows, dead = 0;
        var g = new int[n];
        // g marks each reached cell with 1. Other cells stay 0 until the flood fill below.
        foreach (var p in s) g[c.Cell(p.X, p.Y)] = 1;
        var reached = g.Sum();
        // Fewer than a quarter of cells reached asks for a retry, as with 26 of 108.
        if (reached * 4 < n) { Retry(r); return; }
        // Unreached cells walled off from the edge are dead zones.
        var todo = new Stack<int>(Enumerable.Range(0, n).Where(i => i % cols % (cols - 1) == 0 || i / cols % (rows - 1) == 0));
        // The stack starts with every cell in the first or last column or row. Each unreached cell
        // it pops becomes -1 and pushes its four neighbours, so only unreached cells enclosed by
        // reached ones stay 0.
        while (todo.Count > 0) {
            var i = todo.Pop();
            if (g[i] != 0) continue;
            g[i] = -1;
            if (i % cols > 0) todo.Push(i - 1); if (i % cols < cols - 1) todo.Push(i + 1); if (i >= cols) todo.Push(i - cols); if (i + cols < n) todo.Push(i + cols);
        }
        r.Coverage = new int[cols, rows];
        // Coverage holds 1 for reached cells, 0 for unreached cells open to the edge, and 2 for
        // dead cells.
        for (var i = 0; i < n; i++) { if (g[i] == 0) dead++; r.Coverage[i % cols, i / cols] = g[i] == 0 ? 2 : Math.Max(0, g[i]); }
        // The percentage is an integer, rounded down: 97 of 108 cells shows 89%.
        r.Value = reached * 100 / n + "%";
        M(r, "Reached", reached + " of " + n + " cells", "Dead zones", F(dead));
        // Any dead cell is Bad even at high coverage. Otherwise 85% reached is Good.
        J(r, dead > 0 ? 2 : reached * 100 >= 85 * n ? 0 : 1, "No dead zones", "", "Parts not reached", "Cover the edges too.",
            Fmt.Plural(dead, "dead cell", "dead cells"), "If a second pen fails there too, it is the screen.");
    }

    private static void Buttons(TestResult r, List<PenSample> s) {
        // Counts rising edges: a sample with the flag set whose previous sample lacks it. Flags
        // false, true, true, false, true count two presses.
        Func<Func<PenSample, bool>, int> presses = f => s.Where((p, i) => f(p) && (i == 0 || !f(s[i - 1]))).Count();
        int b = presses(p => p.Barrel), e = presses(p => p.Eraser);
        // Shows how many of the two controls were seen, not how often.
        r.Value = (b > 0 ? 1 : 0) + (e > 0 ? 1 : 0) + " of 2";
        M(r, "Barrel presses", F(b), "Eraser uses", F(e));
        J(r, b > 0 && e > 0 ? 0 : b + e > 0 ? 1 : 2, "Button and eraser work", "", (b > 0 ? "Eraser" : "Button") + " not seen",
            "If the pen has it, check Pen settings.", "Neither seen", "Check Pen settings and the battery.");
    }

    private static void Hover(TestResult r, List<PenSample> s, TestContext c) {
        var h = s.Where(p => !p.Contact).ToList();
        // span is the diagonal of the hover samples' bounding box, in pixels, or 0 when there are
        // none.
        var span = h.Count == 0 ? 0 : Math.Sqrt(Math.Pow(h.Max(p => p.X) - h.Min(p => p.X), 2) + Math.Pow(h.Max(p => p.Y) - h.Min(p => p.Y), 2));
        r.Value = F(h.Count) + " reports";
        M(r, "Followed", F(span * (c.MmPerPixel ?? 1)) + " " + r.Unit);
        // Good needs 30 hover reports spanning at least a fifth of the canvas diagonal. Any hover
        // at all only warns.
        J(r, h.Count >= 30 && span * 5 >= Math.Sqrt(c.Width * c.Width + c.Height * c.Height) ? 0 : h.Count > 0 ? 1 : 2, "Hover follows the pen", "",
            "Hover seen briefly", "Hover slowly over a wide area.", "No hover seen", "Check the battery.");
    }

    private static void Rate(TestResult r, List<PenSample> s) {
        // Over half a second between reports is the pen out of range, not a gap.
        var dt = s.Skip(1).Select((p, i) => p.Time - s[i].Time).Where(v => v > 0 && v <= 500).OrderBy(v => v).ToList();
        // Each interval pairs a sample with the one before it, and zero or negative ones are
        // dropped too. Under 50 usable intervals asks for a retry.
        if (dt.Count < 50) { Retry(r); return; }
        // The median of the sorted intervals; 240 reports per second gives about 4.17 ms.
        var med = dt[dt.Count / 2];
        // A long gap is over three medians and over 20 ms, and gaps is their share in percent.
        var gaps = dt.Count(v => v > Math.Max(3 * med, 20)) * 100.0 / dt.Count;
        var e = new[] { 0, 2.0, 4, 6, 8, 12, 17, 25, 50, 500 };
        // A histogram of nine buckets, each (e[b], e[b+1]]. The last one covers 50 to 500 ms and
        // is labelled >50.
        r.Series = e.Skip(1).Select((v, b) => dt.Count(x => x > e[b] && x <= v) * 100.0 / dt.Count).ToArray();
        r.Labels = e.Skip(1).Select((v, b) => b == 8 ? ">50" : "≤" + v).ToArray();
        // A median of 4.17 ms shows 240 Hz.
        r.Unit = "%"; r.Value = F(1000 / med) + " Hz";
        M(r, "Median interval", F(med, "0.0") + " ms", "Long gaps", F(gaps, "0.#") + "%");
        J(r, med <= 10 && gaps < 2 ? 0 : med <= 20 && gaps < 6 ? 1 : 2, "Fast and even", "", "Slow or uneven", "Busy apps or power saving.",
            "Slow or in bursts", "Plug in, close apps, update the driver.");
    }

    private static void Tilt(TestResult r, List<PenSample> s) {
        // Tilt spread per axis in degrees: a sweep from -40 to 40 gives 80.
        double x = s.Max(p => p.TiltX) - s.Min(p => p.TiltX), y = s.Max(p => p.TiltY) - s.Min(p => p.TiltY);
        r.Value = "X " + F(x) + "° · Y " + F(y) + "°";
        M(r, "Tilt X", F(s.Min(p => p.TiltX)) + "° to " + F(s.Max(p => p.TiltX)) + "°", "Tilt Y", F(s.Min(p => p.TiltY)) + "° to " + F(s.Max(p => p.TiltY)) + "°");
        // Good needs 40 degrees on both axes. Any tilt at all only warns.
        J(r, x >= 40 && y >= 40 ? 0 : x + y > 0 ? 1 : 2, "Tilt works both ways", "", "Little tilt seen", "Lean the pen further.",
            "No tilt reported", "Some pens have none.");
    }
}

}
