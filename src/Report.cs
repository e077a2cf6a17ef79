/*
 * Builds two renderings of one pen-test outcome from the same inputs: a plain-text report and a
 * fixed 1200×800 bitmap card. Both walk PenController.Order, fetch each test's result with
 * ResultOf and treat missing, skipped and retry results the same way, so the text and the picture
 * agree. Text appends lines to a StringBuilder in a fixed sequence: header, summary, digitizer
 * capabilities, battery, tests and footer. Card paints on a Graphics at absolute pixel positions:
 * the head with a headline badge, tests on the left, the pressure curve and coverage map on the
 * right, and digitizer facts along the bottom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text;
using LanmeLio.Kit;

namespace LanmeLio.PenTester
{
    /// <summary>
    /// The written result: a plain-text report and the picture shown beside it,
    /// both worded the same way from the same results.
    /// </summary>
    static class Report
    {
        /// <summary>
        /// The invariant culture keeps dates and number grouping the same on every machine; for
        /// example, 4096 with "N0" always becomes "4,096".
        /// </summary>
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>The result as plain text: easy to keep, paste or file.</summary>
        public static string Text(PenController c, DigitizerReport d, BtReport bt, string pc, bool demo, DateTime now)
        {
            var t = new StringBuilder();
            t.AppendLine(AppInfo.ProductName + ": pen test report" + (demo ? " (DEMO DATA)" : ""));
            // The machine name is appended after a middle dot only when one is given.
            t.AppendLine(now.ToString("d MMMM yyyy, HH:mm", C) + (string.IsNullOrEmpty(pc) ? "" : " · " + pc));
            t.AppendLine();
            var s = c.Summary;
            t.AppendLine("Result: " + s.Headline + ". " + s.Text);
            t.AppendLine();
            t.AppendLine("Digitizers");
            // An empty device list still gets one line, so the heading never stands alone.
            if (d.Devices.Count == 0) t.AppendLine("  none found by Windows");
            foreach (var dg in d.Devices)
            {
                var bits = new List<string>();
                // Pressure levels are listed only for pens and contact counts only for non-pen
                // devices; a pen reporting 0 levels gets no pressure entry.
                if (dg.IsPen && dg.PressureLevels > 0) bits.Add(dg.PressureLevels.ToString("N0", C) + " pressure levels");
                if (dg.Tilt) bits.Add("tilt");
                if (dg.Twist) bits.Add("rotation");
                if (dg.Barrel) bits.Add("barrel button");
                if (dg.Eraser) bits.Add("eraser");
                if (!dg.IsPen && dg.MaxContacts > 0) bits.Add(Fmt.Plural(dg.MaxContacts, "contact", "contacts"));
                // With no capability bits, the line is just the type name, with no trailing colon.
                t.AppendLine("  " + Digitizers.TypeName(dg.Type) + (bits.Count > 0 ? ": " + string.Join(", ", bits) : ""));
            }
            // A null PenLevel fails the pattern and falls to the "not reported" line.
            if (bt.PenLevel is int lv) t.AppendLine("Pen battery: " + lv + "% (as Windows reports it)");
            else t.AppendLine("Pen battery: not reported to Windows");
            t.AppendLine();
            t.AppendLine("Tests");
            foreach (var k in PenController.Order)
            {
                var r = c.ResultOf(k);
                // A null result means the test never ran, and continue also skips its metrics
                // line.
                if (r == null) { t.AppendLine("  [not run]  " + Names.Of(k)); continue; }
                // Tags are padded to 10 columns so the names line up; "[problem]", at 9
                // characters, is the longest. The value in brackets is left out when it is empty
                // or the result is marked for retry.
                t.AppendLine("  " + Tag(r).PadRight(10) + " " + Names.Of(k) + ": " + r.Headline + ((string.IsNullOrEmpty(r.Value) || r.Retry) ? "" : " (" + r.Value + ")"));
                // Metrics go on an indented line (2 + 10 + 1 = 13 spaces, under the name), only
                // for finished, non-retry results that have any.
                if (r.State == TestState.Done && !r.Retry && r.Metrics.Count > 0)
                    t.AppendLine("             " + string.Join("; ", Pairs(r.Metrics)));
            }
            t.AppendLine();
            t.AppendLine("Tests done by hand show how the pen behaves; they are not a lab measurement.");
            t.AppendLine("Made with " + AppInfo.Banner);
            return t.ToString();
        }

        /// <summary>Short status words for the written report.</summary>
        public static string Tag(TestResult r)
        {
            // The checks run in order, so a skipped result also marked Retry reads "[skipped]",
            // and tone matters only for scored results.
            if (r == null) return "[not run]";
            if (r.State == TestState.Skipped) return "[skipped]";
            if (r.Retry) return "[repeat]";
            if (!r.Scored) return "[no pen]";
            switch (r.Tone)
            {
                case Tone.Good: return "[OK]";
                case Tone.Warn: return "[check]";
                case Tone.Bad: return "[problem]";
                default: return "[note]";
            }
        }

        /// <summary>The word that goes with a test's symbol on the result card.</summary>
        public static string Verdict(TestResult r)
        {
            // Strips the brackets and capitalises the first letter: "[not run]" becomes "Not run"
            // and "[OK]" stays "OK". Tag never returns an empty string, so t[0] exists.
            var t = Tag(r).Trim('[', ']');
            return char.ToUpperInvariant(t[0]) + t.Substring(1);
        }

        /// <summary>
        /// The test card: one picture with the headline, each test's result, the
        /// prints of the two tests the kit records (the coverage map and the
        /// pressure curve), and the digitizer's account of itself.
        /// </summary>
        public static Bitmap Card(PenController c, DigitizerReport d, BtReport bt, string pc, bool demo, MarkStyle mark, DateTime now)
        {
            // Every coordinate below is an absolute pixel on this fixed canvas.
            var bmp = new Bitmap(1200, 800, PixelFormat.Format32bppRgb);
            using (var th = new Theme(144))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Palette.Page);
                Ui.Smooth(g);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                var r = new RectangleF(28, 28, 1144, 744);
                Ui.Fill(g, Palette.Card, r, 22);
                Ui.Stroke(g, Palette.Border, 1.5f, r, 22);

                // The head: the mark, the name of the test, and the headline.
                Ui.Mark(g, new RectangleF(58, 56, 62, 62), mark);
                Ui.TextFit(g, "Pen test result" + (demo ? " (demo data)" : ""), th.AppTitle, Palette.Text, 138, 54, 640);
                Ui.TextFit(g, (string.IsNullOrEmpty(pc) ? "" : pc + " · ") + now.ToString("d MMM yyyy", C), th.Subtitle, Palette.Muted, 138, 88, 640);

                var s = c.Summary;
                // A neutral summary is drawn with the Info tone's colours and icon.
                var tone = s.Tone == Tone.Neutral ? Tone.Info : s.Tone;
                var hr = new RectangleF(800, 56, 342, 62);
                Ui.Fill(g, Palette.Soft(tone), hr, 14);
                Ui.StatusIcon(g, tone, new RectangleF(hr.X + 16, hr.Y + 15, 32, 32));
                // The headline's top is placed at hr.Y + (62 − height of "A") / 2, which centres
                // one line in the 62 px badge; a height of 30 gives 56 + 16 = 72.
                Ui.TextFit(g, s.Headline, th.AppTitle, Palette.Ink(tone), (int)hr.X + 62, (int)hr.Y + (62 - Ui.Measure("A", th.AppTitle).Height) / 2, (int)hr.Width - 74);

                // The left column: the tests, one per line.
                int y = 150;
                foreach (var k in PenController.Order)
                {
                    var res = c.ResultOf(k);
                    // Missing or unscored results get the neutral icon, and an unscored value is
                    // later drawn in the faint colour.
                    var scored = res != null && res.Scored;
                    Ui.StatusIcon(g, scored ? res.Tone : Tone.Neutral, new RectangleF(60, y + 5, 30, 30));
                    Ui.TextFit(g, Names.Of(k), th.BodyBold, Palette.Text, 108, y - 2, 560);
                    // The status line reads "Not run", "Skipped", "Not judged: " plus the headline
                    // for a retry, or just the headline.
                    Ui.TextFit(g, res == null ? "Not run" : (res.State == TestState.Skipped ? "Skipped" : (res.Retry ? "Not judged: " + res.Headline : res.Headline)), th.Small, Palette.Muted, 108, y + 22, 420);
                    if (res != null && res.State == TestState.Done && !res.Retry && !string.IsNullOrEmpty(res.Value))
                    {
                        // Measure the right edge from the text itself, so the value sits
                        // against the card whatever its length.
                        var vw = Ui.Measure(res.Value, th.BodyBold).Width;
                        // Starting at 720 minus the measured width makes every value end at x =
                        // 720.
                        Ui.TextAt(g, res.Value, th.BodyBold, scored ? Palette.Text : Palette.Faint, 720 - vw, y + 8);
                    }
                    // Rows are 66 px apart; each divider sits 10 px above the next row's top and
                    // is left out after the final row.
                    y += 66;
                    if (k != PenController.Order[PenController.Order.Length - 1])
                        using (var track = new Pen(Palette.Track, 1.5f)) g.DrawLine(track, 108, y - 10, 720, y - 10);
                }

                // The right column: the records the kit keeps - the pressure curve
                // and the coverage map.
                int px = 770, pw = 372;
                Ui.TextAt(g, "PRESSURE", th.Label, Palette.Muted, px, 150);
                var plot = new RectangleF(px, 178, pw, 170);
                Ui.Fill(g, Palette.GreySoft, plot, 10);
                var pr = c.ResultOf(TestKind.Pressure);
                // At least two points are needed, because each x position divides by Series.Length
                // − 1.
                if (pr != null && pr.Series != null && pr.Series.Length > 1)
                {
                    // The points are spread evenly between 12 px margins, and each value is
                    // clamped to 0–100 with 100 at the top. With a plot bottom of 348 and height
                    // 170, a value of 50 lands at 348 − 12 − 73 = 263.
                    using (var line = new Pen(Palette.Indigo, 3f) { LineJoin = LineJoin.Round })
                        g.DrawLines(line, pr.Series.Select((v, i) => new PointF(plot.X + 12 + (plot.Width - 24) * i / (pr.Series.Length - 1), plot.Bottom - 12 - (float)(Math.Max(0, Math.Min(100, v)) / 100 * (plot.Height - 24)))).ToArray());
                }
                else Ui.TextCentered(g, "Not measured", th.Small, Palette.Faint, px, 250, pw);
                Ui.TextAt(g, "DEAD-ZONE MAP", th.Label, Palette.Muted, px, 372);
                var cov = c.ResultOf(TestKind.Coverage);
                // Both the coverage card and the placeholder fill the same 372×206 box, so the
                // layout below does not shift.
                if (cov != null && cov.Coverage != null) CoverageCard.Draw(g, th, cov.Coverage, new RectangleF(px, 400, pw, 206));
                else { Ui.Fill(g, Palette.GreySoft, new RectangleF(px, 400, pw, 206), 10); Ui.TextCentered(g, "Not measured", th.Small, Palette.Faint, px, 490, pw); }

                // The pen and its battery: facts the digitizer reports itself.
                var pen = d.Pen;
                // The level count is appended only when the pen reports more than zero levels.
                var pendesc = pen == null ? "No pen digitizer reported" : Digitizers.TypeName(pen.Type) + (pen.PressureLevels > 0 ? ", " + pen.PressureLevels.ToString("N0", C) + " levels" : "");
                var battery = bt.PenLevel is int l ? "Pen battery " + l + "%" : "Pen battery not reported to Windows";
                using (var line = new Pen(Palette.Border, 1.5f)) g.DrawLine(line, 58, 634, 1142, 634);
                Ui.TextFit(g, pendesc + " · " + battery, th.Body, Palette.Text, 60, 652, 1080);
                Ui.TextFit(g, "Tested by hand: a check of how the pen behaves, not a lab measurement.", th.Small, Palette.Muted, 60, 684, 1080);
                Ui.TextFit(g, "Made with " + AppInfo.Banner, th.SmallBold, Palette.Ink(Tone.Info), 60, 716, 1080);
            }
            // Theme and Graphics are disposed before the bitmap is returned; the caller owns the
            // bitmap and must dispose it.
            return bmp;
        }

        /// <summary>
        /// Joins each key and value with a space, so Text prints metrics as "key value; key value".
        /// </summary>
        static IEnumerable<string> Pairs(IEnumerable<KeyValuePair<string, string>> m) { foreach (var kv in m) yield return kv.Key + " " + kv.Value; }
    }
}
