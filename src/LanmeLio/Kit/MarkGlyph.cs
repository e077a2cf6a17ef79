/*
 * Lists the glyphs a status card can draw in its corner and pairs one with two colors, defaulting
 * to the analyzer style.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LanmeLio.Kit {
// The status card's top-right glyph.
internal enum MarkGlyph {
    Bolt, Magnifier, ArrowUp, Disk, Plug, Thermo, Usb, Wifi, Display, Info, Gauge, Pie, Chip, Alert, Keys, Scan, Bell, Pulse, Moon, Calibrate,
    BatteryCheck, Fleet, Clock, Stopwatch, BtBattery, Swap, Hourglass, NoBattery, Stylus, Leaf
}

internal sealed class MarkStyle {
    public static readonly MarkStyle Analyzer = new MarkStyle(MarkGlyph.Magnifier, Color.FromArgb(0x3B, 0x82, 0xF6), Color.FromArgb(0x4F, 0x46, 0xE5));
    public readonly MarkGlyph Glyph;
    public readonly Color From, To;

    public MarkStyle(MarkGlyph glyph, Color from, Color to) { Glyph = glyph; From = from; To = to; }

    /// <summary>
    /// Case-insensitive; a matched name gets the analyzer colors, and anything else returns the
    /// shared Analyzer instance itself.
    /// </summary>
    public static MarkStyle Parse(string name) {
        MarkGlyph g;
        return Enum.TryParse(name, true, out g) ? new MarkStyle(g, Analyzer.From, Analyzer.To) : Analyzer;
    }
}

}
