/*
 * Plain data holders for one scan of the machine: digitizers with their capabilities, a blocked
 * pen node, and Bluetooth battery levels. They also provide the derived views the UI reads.
 */
using System.Collections.Generic;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal sealed class Scan {
    public DigitizerReport Digitizers;
    public BtReport Bluetooth;
    public MachineInfo Machine;
}

internal sealed class Digitizer {
    public string Name;
    public DigitizerType Type;
    public int PressureLevels, MaxContacts;
    public bool Tilt, Twist, Barrel, Eraser;
    public double? MmPerPixel;
    /// <summary>
    /// Both built-in and external pens count as pens.
    /// </summary>
    public bool IsPen { get { return Type == DigitizerType.IntegratedPen || Type == DigitizerType.ExternalPen; } }
}

// A pen's device node that Windows knows but does not run; Problem is its problem code.
internal sealed class PnpNode {
    public string Name;
    public int Problem;
}

internal sealed class DigitizerReport {
    public List<Digitizer> Devices = new List<Digitizer>();
    public PnpNode BlockedPen;
    public bool Remote;
    public Digitizer Pen { get { return Devices.FirstOrDefault(d => d.IsPen); } }
    public bool HasPen { get { return Pen != null; } }
    /// <summary>
    /// A working pen wins over a blocked node, which in turn wins over a touchscreen.
    /// </summary>
    public PenPresence Presence {
        get {
            if (HasPen) return Pen.Type == DigitizerType.IntegratedPen ? PenPresence.Integrated : PenPresence.External;
            if (BlockedPen != null) return PenPresence.Blocked;
            return Devices.Any(d => d.Type == DigitizerType.Touch) ? PenPresence.TouchOnly : PenPresence.None;
        }
    }
}

internal sealed class BtDevice {
    public string Name;
    public int? Level;
    public bool? Connected;
    /// <summary>
    /// At most 10% is Bad and at most 25% is Warn, so 18 shows a warning. A missing level is
    /// Neutral.
    /// </summary>
    public Tone Tone { get { return Level == null ? Tone.Neutral : Level <= 10 ? Tone.Bad : Level <= 25 ? Tone.Warn : Tone.Good; } }
}

internal sealed class BtReport {
    /// <summary>
    /// Min over an empty set of nullable levels yields null, so PenLevel is null when no pen
    /// reports one.
    /// </summary>
    public List<BtDevice> Pens = new List<BtDevice>();
    public List<BtDevice> OthersWithLevel = new List<BtDevice>();
    // The lowest level among the pens that report one.
    public int? PenLevel { get { return Pens.Where(p => p.Level != null).Select(p => p.Level).Min(); } }
}

}
