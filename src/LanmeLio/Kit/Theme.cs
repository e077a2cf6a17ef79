/*
 * Holds the UI's shared visual vocabulary: named icon-font codepoints, DPI-scaled Segoe UI fonts
 * and pixel sizes, and fixed colors with a soft and an ink shade per Tone. A Theme is built for
 * one DPI and owns the fonts it creates, so disposing it releases them; Palette and Glyphs are
 * static and need no setup.
 */
using System;
using System.Drawing;

namespace LanmeLio.Kit {

internal enum Tone { Neutral, Good, Warn, Bad, Info }
internal enum ButtonKind { Primary, Secondary, Link }
internal enum ChartKind { Line, Bars }

// Named glyph constants, so call sites read as Glyphs.Battery instead of a bare icon-font codepoint.
internal static class Glyphs {
    public const string Refresh    = "\uE72C"; public const string Play    = "\uE768"; public const string Stop    = "\uE71A";
    public const string Globe      = "\uE774"; public const string More    = "\uE712"; public const string Save    = "\uE74E";
    public const string Share      = "\uE72D"; public const string Copy    = "\uE8C8"; public const string Open    = "\uE8E5";
    public const string Computer   = "\uE7F8"; public const string Battery = "\uE850"; public const string Keyboard= "\uE765";
    public const string Camera     = "\uE714"; public const string Microphone="\uE720"; public const string Speaker="\uE767"; public const string Display = "\uE7F4";
    public const string Wifi       = "\uE701"; public const string Bluetooth="\uE702"; public const string Usb     = "\uE88E";
    public const string HardDrive  = "\uEDA2"; public const string Memory  = "\uE964"; public const string Processor="\uE950"; public const string Settings = "\uE713";
    public const string Shield     = "\uEA18"; public const string Warning = "\uE7BA"; public const string Info    = "\uE946";
    public const string CheckMark  = "\uE73E"; public const string Cancel  = "\uE711"; public const string Cart    = "\uE7BF";
    public const string Link       = "\uE71B"; public const string Plug    = "\uE83E"; public const string Lightning="\uE945";
    public const string Fan        = "\uE9CA"; public const string Temperature="\uE9CA"; public const string Chart="\uE9D2"; public const string Clock = "\uE823";
    public const string Mouse      = "\uE962"; public const string Touchpad="\uEFA5"; public const string Upload  = "\uE898"; public const string Download = "\uE896"; public const string Help = "\uE897"; public const string Star = "\uE734";
}

internal sealed class Theme : IDisposable {
    public readonly Font AppTitle, Subtitle, Body, BodyBold, Small, SmallBold, Label;
    public int Dpi { get; }

    public Theme(int dpi) {
        Dpi = dpi;
        // Subtitle and Body refer to one shared Font object.
        AppTitle = F(14, FontStyle.Bold); Subtitle = Body = F(10, FontStyle.Regular); BodyBold = F(10, FontStyle.Bold);
        Small = F(9, FontStyle.Regular); SmallBold = F(9, FontStyle.Bold); Label = F(7.5f, FontStyle.Bold);
    }

    /// <summary>
    /// Scales a size given at 96 DPI to this theme's DPI, rounding to the nearest pixel: S(10) at
    /// 144 DPI is 15.
    /// </summary>
    public int S(int px) { return (int)Math.Round(px * Dpi / 96.0); }
    /// <summary>
    /// Converts points to pixels at this DPI (72 points per inch), so 10 pt at 96 DPI becomes a
    /// 13.33 px font.
    /// </summary>
    private Font F(float pt, FontStyle s) { return new Font("Segoe UI", pt * Dpi / 72f, s, GraphicsUnit.Pixel); }

    /// <summary>
    /// Subtitle is not listed because it is the same object as Body, which is disposed once here.
    /// </summary>
    public void Dispose() { foreach (var f in new[] { AppTitle, Body, BodyBold, Small, SmallBold, Label }) f.Dispose(); }
}

internal static class Palette {
    public static readonly Color Page = C(0xF3F4F6), Card = Color.White, Border = C(0xE2E5EA), Text = C(0x111827), Muted = C(0x5F6673),
        Faint = C(0x9CA3AF), Track = C(0xECEEF1), GreySoft = C(0xF5F6F8), Indigo = C(0x4F46E5), Green = C(0x16A34A), Amber = C(0xD97706);
    // By Tone.
    private static readonly Color[] soft = { GreySoft, C(0xDCFCE7), C(0xFEF3C7), C(0xFEE2E2), C(0xE0E7FF) },
        ink = { Muted, C(0x15803D), C(0xB45309), C(0xB91C1C), C(0x4338CA) };

    /// <summary>
    /// Subtracting 0x1000000 sets the alpha byte to 0xFF in the 32-bit ARGB value, giving an opaque
    /// color: 0xF3F4F6 becomes 0xFFF3F4F6.
    /// </summary>
    private static Color C(int rgb) { return Color.FromArgb(rgb - 0x1000000); }

    /// <summary>
    /// Indexes by the Tone's ordinal, so the soft and ink arrays must stay in Tone order: Neutral,
    /// Good, Warn, Bad, Info.
    /// </summary>
    public static Color Soft(Tone t) { return soft[(int)t]; }
    public static Color Ink(Tone t) { return ink[(int)t]; }
}

}
