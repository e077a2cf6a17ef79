/*
 * Defines enums classifying digitizers, input sources, pen power sources and pen presence, plus an
 * interface that reports device properties by string id, returning null where a value is unknown.
 */
using System;
using System.Runtime.InteropServices;

namespace LanmeLio.PenTester {
internal enum DigitizerType { IntegratedPen = 1, ExternalPen = 2, Touch = 3, Touchpad = 4 }

internal enum InputKind { None, Mouse, Touch, Pen }

internal enum PenPower { Aaaa, ButtonCells, Rechargeable, Slot, None }

internal enum PenPresence { Integrated, External, Blocked, TouchOnly, None }

internal interface IPnp {
    string[] Ids();
    string Name(string id);
    Guid? Container(string id);
    bool? Connected(string id);
    bool? Present(string id);
    long? Battery(string id);
    long? ClassOfDevice(string id);
    string[] HardwareIds(string id);
}

}
