using System;
using System.Drawing;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {

    internal sealed class PenTypeCard : CardBase {
        private static readonly string[] names = { "AAAA", "Button cells", "Rechargeable", "Charges in a slot", "No battery" };
        private static readonly string[] tells = {
            "A long pen whose top end twists off.",
            "A slim pen with tiny cells under the top.",
            "It has a USB-C port or came with a cable.",
            "It charges in a slot or on a magnet.",
            "It never needed charging or a battery.",
        };
        private readonly FlatButton[] buttons = new FlatButton[names.Length];
        private PenPower selected;
        public Action<PenPower> Picked;

        public PenTypeCard(Theme t) : base(t, "What powers your pen?") {
            Span = 6;
            for (var i = 0; i < names.Length; i++) {
                var p = (PenPower)i;
                var b = new FlatButton(t, names[i], null, i == 0 ? ButtonKind.Primary : ButtonKind.Secondary, () => { Selected = p; Picked?.Invoke(p); });
                Controls.Add(buttons[i] = b);
            }
        }

        public PenPower Selected {
            get { return selected; }
            set {
                selected = value;
                for (var i = 0; i < buttons.Length; i++) buttons[i].Kind = i == (int)value ? ButtonKind.Primary : ButtonKind.Secondary;
                Changed();
            }
        }

        private string Tell { get { return "How to tell: " + tells[(int)selected]; } }

        private int Flow(Rectangle r, bool place) {
            int x = 0, y = 0, h = 0, gap = T.S(8);
            foreach (var b in buttons) {
                var s = b.Preferred;
                if (x > 0 && x + s.Width > r.Width) { x = 0; y += h + gap; }
                if (place) b.SetBounds(r.X + x, r.Y + y, s.Width, s.Height);
                x += s.Width + gap;
                h = s.Height;
            }
            return y + h + T.S(12);
        }

        protected override int ContentHeight(int width) {
            return Flow(new Rectangle(0, 0, width, 0), false) + Ui.Height(Tell, T.Body, width);
        }

        protected override void LayoutContent(Rectangle r) { Flow(r, true); }

        protected override void PaintContent(Graphics g, Rectangle r) {
            var y = r.Y + Flow(r, false);
            Ui.TextBox(g, Tell, T.Body, Palette.Muted, new RectangleF(r.X, y, r.Width, r.Bottom - y));
        }
    }
}
