using System.Drawing.Drawing2D;

namespace LanmeLio.Kit {
// The status card's top-right glyph.
internal enum MarkGlyph {
    /// <summary>
    /// Members are numbered by position, so reordering changes their integer values.
    /// </summary>
    Bolt, Magnifier, ArrowUp, Disk, Plug, Thermo, Usb, Wifi, Display, Info, Gauge, Pie, Chip, Alert, Keys, Scan, Bell, Pulse, Moon, Calibrate,
    BatteryCheck, Fleet, Clock, Stopwatch, BtBattery, Swap, Hourglass, NoBattery, Stylus, Leaf
}

}
