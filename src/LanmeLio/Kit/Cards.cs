using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace LanmeLio.Kit {

internal abstract class CardBase : Control {
    protected readonly Theme T;
    private string title;

    protected CardBase(Theme t, string title = null) { T = t; this.title = title; Span = 12; DoubleBuffered = ResizeRedraw = true; BackColor = Palette.Card; }

    public int Span { get; set; }
    public string Title { get { return title; } set { title = value; Changed(); } }
    public string TitleNote { get; set; }
    private int Pad { get { return T.S(16); } }
    private int Head { get { return Pad + (string.IsNullOrEmpty(title) ? 0 : Ui.Measure("A", T.BodyBold).Height + T.S(10)); } }

    public int MeasureHeight(int width) { return Head + Pad + ContentHeight(width - 2 * Pad); }

    protected Rectangle ContentRect { get { return new Rectangle(Pad, Head, Width - 2 * Pad, Height - Head - Pad); } }

    protected abstract int ContentHeight(int width);
    protected virtual void PaintContent(Graphics g, Rectangle r) { }
    protected virtual void LayoutContent(Rectangle r) { }

    protected void Changed() {
        LayoutContent(ContentRect);
        Invalidate(true);
        (FindForm() as AppWindow)?.Relayout();
    }

    protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); LayoutContent(ContentRect); }

    protected override void OnPaint(PaintEventArgs e) {
        var g = e.Graphics;
        Ui.Panel(g, this, BackColor, Palette.Border, T.S(10));
        var nw = Ui.Measure(TitleNote, T.Small).Width;
        Ui.TextAt(g, TitleNote, T.Small, Palette.Muted, Width - Pad - nw, Pad + T.S(1));
        Ui.TextFit(g, title, T.BodyBold, Palette.Text, Pad, Pad, Width - 2 * Pad - nw - T.S(8));
        PaintContent(g, ContentRect);
    }

    protected FlatButton Button(string text, string glyph, ButtonKind kind, Action a) {
        if (a == null) return null;
        var b = new FlatButton(T, text, glyph, kind, a);
        Controls.Add(b);
        return b;
    }
}

internal sealed class FlatButton : Control {
    private readonly Theme T;
    private readonly Action click;
    public Color Accent = Palette.Indigo;

    public FlatButton(Theme t, string text, string glyph, ButtonKind kind, Action click) {
        T = t; Glyph = glyph; Kind = kind; this.click = click; Text = text;
        DoubleBuffered = ResizeRedraw = true; Cursor = Cursors.Hand; Font = t.SmallBold; Size = Preferred;
    }

    public string Glyph { get; set; }
    public ButtonKind Kind { get; set; }
    private int GlyphW { get { return Ui.Icons == null || Glyph == null ? 0 : T.S(Text == "" ? 16 : 22); } }
    public Size Preferred { get { return new Size(T.S(24) + GlyphW + Ui.Measure(Text, Font).Width, T.S(32)); } }

    protected override void OnClick(EventArgs e) { base.OnClick(e); click(); }

    protected override void OnPaint(PaintEventArgs e) {
        bool p = Kind == ButtonKind.Primary, s = Kind == ButtonKind.Secondary;
        var ink = p ? Color.White : s ? Palette.Text : Accent;
        Ui.Panel(e.Graphics, this, p ? Accent : s ? Palette.Card : Parent.BackColor, s ? Palette.Border : Color.Empty, T.S(6));
        var ts = Ui.Measure(Text, Font);
        var x = (Width - GlyphW - ts.Width) / 2;
        Ui.Glyph(e.Graphics, Glyph, ink, new RectangleF(x, (Height - T.S(16)) / 2, T.S(16), T.S(16)));
        Ui.TextAt(e.Graphics, Text, Font, ink, x + GlyphW, (Height - ts.Height) / 2);
    }
}

internal sealed class Item {
    public string Title, Glyph, Detail, Value, ActionText, ActionGlyph;
    public Tone Tone;
    public bool PlainValue, Running;
    public Action Action;
    public readonly List<Tuple<string, Tone>> Chips = new List<Tuple<string, Tone>>();

    public Item() { }
    public Item(Tone tone, string title, string detail) { Tone = tone; Title = title; Detail = detail; }

    public Item Chip(string text, Tone tone) { Chips.Add(Tuple.Create(text, tone)); return this; }
    public Item WithAction(string text, string glyph, Action action) { ActionText = text; ActionGlyph = glyph; Action = action; return this; }
}

internal sealed class ItemsCard : CardBase {
    private List<Item> items = new List<Item>();
    private List<FlatButton> buttons = new List<FlatButton>();

    public ItemsCard(Theme t, string title) : base(t, title) { }

    public void SetItems(IEnumerable<Item> list) {
        foreach (var b in buttons) b?.Dispose();
        items = list.ToList();
        buttons = items.Select(i => Button(i.ActionText, i.ActionGlyph, ButtonKind.Secondary, i.Action)).ToList();
        Changed();
    }

    protected override int ContentHeight(int width) { return Rows(null, new Rectangle(0, 0, width, 0)); }
    protected override void PaintContent(Graphics g, Rectangle r) { Rows(g, r); }
    protected override void LayoutContent(Rectangle r) { Rows(null, r); }

    private int Rows(Graphics g, Rectangle r) {
        int y = r.Y, x = r.X, w = r.Width, pad = T.S(10), icon = T.S(28), gap = T.S(12), lh = Ui.Measure("A", T.BodyBold).Height;
        for (var i = 0; i < items.Count; i++) {
            var it = items[i]; var b = buttons[i];
            var vs = Ui.Measure(it.Value, T.BodyBold);
            int bw = b == null ? 0 : b.Preferred.Width + gap, tx = x + icon + gap, tw = Math.Max(T.S(80), w - icon - 2 * gap - bw - vs.Width);
            int dh = Ui.Height(it.Detail, T.Small, tw), dy = y + pad + lh + T.S(2), h = Math.Max(icon, dy + dh + Chips(g, it, tx, dy + dh, tw) - y - pad) + 2 * pad;
            if (b != null && r.Height > 0) b.Bounds = new Rectangle(new Point(x + w - b.Preferred.Width, y + (h - T.S(32)) / 2), b.Preferred);
            if (g != null) {
                var ir = new RectangleF(x, y + pad, icon, icon);
                if (Ui.Icons != null && it.Glyph != null) {
                    Ui.Fill(g, Palette.Soft(it.Tone), ir, icon / 2);
                    Ui.Glyph(g, it.Glyph, Palette.Ink(it.Tone), RectangleF.Inflate(ir, -T.S(6), -T.S(6)));
                } else Ui.StatusIcon(g, it.Tone, RectangleF.Inflate(ir, -T.S(4), -T.S(4)));
                Ui.TextFit(g, it.Title, T.BodyBold, it.Running ? Palette.Indigo : Palette.Text, tx, y + pad, tw);
                Ui.TextBox(g, it.Detail, T.Small, Palette.Muted, new RectangleF(tx, dy, tw, dh + 2));
                Ui.TextAt(g, it.Value, T.BodyBold, it.PlainValue ? Palette.Text : Palette.Ink(it.Tone), x + w - bw - vs.Width, y + (h - vs.Height) / 2);
            }
            y += h;
        }
        return y - r.Y;
    }

    private int Chips(Graphics g, Item it, int x, int y, int w) {
        int ch = Ui.Measure("A", T.Small).Height + T.S(4), cx = 0, cy = 0;
        foreach (var c in it.Chips) {
            var cw = Ui.Measure(c.Item1, T.Small).Width + T.S(16);
            if (cx > 0 && cx + cw > w) { cx = 0; cy += ch + T.S(6); }
            if (g != null) {
                Ui.Fill(g, Palette.Soft(c.Item2), new RectangleF(x + cx, y + cy + T.S(6), cw, ch), ch / 2f);
                Ui.TextAt(g, c.Item1, T.Small, Palette.Ink(c.Item2), x + cx + T.S(8), y + cy + T.S(8));
            }
            cx += cw + T.S(6);
        }
        return it.Chips.Count == 0 ? 0 : cy + ch + T.S(6);
    }
}

// Span 0: the window's message.
internal class MessageCard : CardBase {
    private string text;
    private readonly List<FlatButton> buttons = new List<FlatButton>();
    public Color Accent = Palette.Green;

    public MessageCard(Theme t) : base(t) { }
    public MessageCard(Theme t, Tone tone, string title, string text) : base(t) { Span = 0; Accent = Palette.Ink(tone); Say(title, text); }

    public FlatButton AddAction(string text, ButtonKind kind, string glyph, Action action) {
        var b = Button(text, glyph, kind, action);
        b.Accent = Accent; buttons.Add(b); Changed();
        return b;
    }

    protected void Say(string title, string text) {
        foreach (var b in buttons) b.Dispose();
        buttons.Clear(); this.text = text; Title = title;
    }

    protected override int ContentHeight(int width) { return Ui.Height(text, T.Body, width) + T.S(buttons.Count > 0 ? 44 : 0); }

    protected override void PaintContent(Graphics g, Rectangle r) {
        Ui.Fill(g, Accent, new RectangleF(T.S(6), T.S(16), T.S(4), Height - T.S(32)), T.S(2));
        Ui.TextBox(g, text, T.Body, Palette.Text, r);
    }

    protected override void LayoutContent(Rectangle r) {
        var x = r.X;
        foreach (var b in buttons) { b.Location = new Point(x, r.Y + Ui.Height(text, T.Body, r.Width) + T.S(12)); x += b.Width + T.S(8); }
    }
}

internal sealed class NoticeCard : MessageCard {
    public NoticeCard(Theme t) : base(t) { }
    public bool HasContent { get; private set; }

    public void Set(Tone tone, string text, string actionText = null, Action action = null) {
        HasContent = text != null; BackColor = Palette.Soft(tone); Accent = Palette.Ink(tone); Say(null, text);
        if (action != null) AddAction(actionText, ButtonKind.Secondary, null, action);
    }
}

internal sealed class CtaCard : MessageCard {
    public Action PrimaryAction;

    public CtaCard(Theme t) : base(t) { Span = 6; }
    public void Set(string title, string text, string buttonText) { Say(title, text); AddAction(buttonText, ButtonKind.Primary, Glyphs.Open, () => PrimaryAction()); }
}

internal sealed class ToolsCard : MessageCard {
    public ToolsCard(Theme t, AppWindow owner) : base(t) {
        Span = 6; Accent = Palette.Indigo;
        Say("More free tools", "Free Windows tools for the battery, screen, storage, sound and more.");
        AddAction("See all tools", ButtonKind.Link, Glyphs.Open, () => Links.Open(owner, SiteLinks.Go("apps", "")));
    }
}

internal sealed class ChartSeries {
    public readonly Color Color; public readonly double[] Values;
    public ChartSeries(string name, Color color, double[] values) { Color = color; Values = values; }
}

internal sealed class ChartLine {
    public readonly double Value; public readonly string Label; public readonly Color Color;
    public ChartLine(double value, string label, Color color) { Value = value; Label = label; Color = color; }
}

internal sealed class ChartCard : CardBase {
    private ChartSeries[] series = { };
    private string[] labels;
    private ChartLine[] lines = { };
    public ChartKind Kind;
    public string YUnit = "", YFormat = "0.##", EmptyText;
    public double? YMin, YMax;

    public ChartCard(Theme t, string title) : base(t, title) { Span = 6; }

    public void SetData(ChartSeries[] s, string[] l) { series = s ?? new ChartSeries[0]; labels = l; Invalidate(); }
    public void SetLines(ChartLine[] l) { lines = l ?? new ChartLine[0]; Invalidate(); }
    protected override int ContentHeight(int width) { return T.S(190); }

    private void Say(Graphics g, string s, Color c, float x, float y, float a = 1) { Ui.TextAt(g, s, T.Small, c, (int)(x - a * Ui.Measure(s, T.Small).Width), (int)y); }

    protected override void PaintContent(Graphics g, Rectangle r) {
        int lh = Ui.Measure("A", T.Small).Height, n = series.Max(s => (int?)s.Values.Length) ?? 0, k = 1;
        if (n == 0) {
            Ui.Fill(g, Palette.GreySoft, r, T.S(8));
            Ui.TextCentered(g, EmptyText, T.Small, Palette.Faint, r.X, r.Y + (r.Height - lh) / 2, r.Width);
            return;
        }
        var all = series.SelectMany(s => s.Values).Concat(lines.Select(l => l.Value));
        double lo = YMin ?? Math.Min(0, all.Min()), hi = YMax ?? all.Max(), step = Ui.NiceStep(Math.Max(hi - lo, 1e-9) / 4);
        if (YMax == null) hi = Math.Max(lo + step, Math.Ceiling(hi / step - 1e-9) * step);
        var ticks = Enumerable.Range(0, 40).Select(i => Math.Ceiling(lo / step - 1e-9) * step + i * step).TakeWhile(v => v <= hi + step / 1e6).ToDictionary(v => v, v => v.ToString(YFormat) + YUnit);
        var lw = ticks.Values.Max(s => Ui.Measure(s, T.Small).Width) + T.S(8);
        var p = new Rectangle(r.X + lw, r.Y + lh / 2, r.Width - lw, r.Height - lh * (labels == null ? 1 : 2) - T.S(6));
        Func<double, float> Y = v => p.Bottom - (float)((Math.Max(lo, Math.Min(hi, v)) - lo) / (hi - lo) * p.Height);
        var bars = Kind == ChartKind.Bars || n == 1;
        var slot = p.Width / (float)(bars ? n : n - 1);
        Func<int, float> X = i => p.X + slot * (bars ? i + .5f : i);
        foreach (var v in ticks) {
            using (var pen = new Pen(Palette.Track)) g.DrawLine(pen, p.X, Y(v.Key), p.Right, Y(v.Key));
            Say(g, v.Value, Palette.Muted, p.X - T.S(8), Y(v.Key) - lh / 2);
        }
        foreach (var s in series)
            if (bars) for (var i = 0; i < s.Values.Length; i++) {
                float y = Y(s.Values[i]), y0 = Y(0);
                Ui.Fill(g, s.Color, new RectangleF(X(i) - slot * .35f, Math.Min(y, y0), slot * .7f, Math.Abs(y0 - y) + 1), T.S(2));
            } else using (var pen = new Pen(s.Color, T.S(2)) { LineJoin = LineJoin.Round }) g.DrawLines(pen, s.Values.Select((v, i) => new PointF(X(i), Y(v))).ToArray());
        foreach (var l in lines) {
            using (var pen = new Pen(l.Color, T.S(3) / 2f) { DashStyle = DashStyle.Dash }) g.DrawLine(pen, p.X, Y(l.Value), p.Right, Y(l.Value));
            Say(g, l.Label, l.Color, p.Right, Y(l.Value) - lh - T.S(2));
        }
        if (labels != null) k = (int)Math.Ceiling((labels.Max(s => Ui.Measure(s, T.Small).Width) + T.S(8)) / slot);
        for (var i = 0; labels != null && i < Math.Min(n, labels.Length); i += Math.Max(1, k)) Say(g, labels[i], Palette.Muted, X(i), p.Bottom + T.S(6), .5f);
    }
}

}
