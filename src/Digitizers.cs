/*
 * Reads the machine's digitizers from the Windows pointer API and the device configuration
 * manager, then turns them into display rows. Collect lists pointer devices, reads each one's
 * capabilities once through Read, and caches them by handle in PenNative.Map. It also looks for a
 * pen or digitizer node with a problem code. Items and NoPenHelp turn the report into Item rows.
 * PenNative holds the native calls and the structs they fill, whose field order must match the
 * native layouts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal static class Digitizers {
    public static DigitizerReport Collect() {
        var r = new DigitizerReport { Remote = PenNative.GetSystemMetrics(0x1000) != 0 };
        // Asks for up to 32 devices. The call lowers n to the number it returned, and only that
        // many entries are read.
        uint n = 32;
        var all = new PenNative.POINTER_DEVICE_INFO[n];
        PenNative.GetPointerDevices(ref n, all);
        // A handle seen before reuses its cached Digitizer, so Read runs once per handle until
        // ForgetMaps.
        foreach (var i in all.Take((int)n)) r.Devices.Add(PenNative.Map.GetOrAdd(i.device, h => Read(i)));
        // The first matching node with a nonzero problem code becomes BlockedPen; it is null when
        // none has one.
        var pnp = new RealPnp();
        // A HID pen or digitizer node that Windows does not run.
        r.BlockedPen = pnp.Ids().Where(id => pnp.HardwareIds(id).Any(h => h.ToUpperInvariant() is "HID_DEVICE_UP:000D_U:0001" or "HID_DEVICE_UP:000D_U:0002"))
            .Select(id => new PnpNode { Name = pnp.Name(id), Problem = PenNative.Problem(id) }).FirstOrDefault(b => b.Problem != 0);
        return r;
    }

    static Digitizer Read(PenNative.POINTER_DEVICE_INFO i) {
        // The native device type is cast straight to DigitizerType, so the enum and Names follow
        // that numbering.
        var d = new Digitizer { Name = i.productString, Type = (DigitizerType)i.pointerDeviceType, MaxContacts = i.maxActiveContacts };
        uint n = 64;
        var ps = new PenNative.POINTER_DEVICE_PROPERTY[n];
        PenNative.GetPointerDeviceProperties(i.device, ref n, ps);
        // Only properties on usage page 0x0D are read. Each usage sets the capability it is
        // compared with, and one matching property is enough.
        foreach (var p in ps.Where(p => p.usagePageId == 0x0D)) {
            var u = p.usageId;
            // Levels count both ends: a logical range of 0 to 4095 gives 4096.
            if (u == 0x30) d.PressureLevels = p.logicalMax - p.logicalMin + 1;
            d.Tilt |= u == 0x3D || u == 0x3E;
            d.Twist |= u == 0x41;
            d.Barrel |= u == 0x44;
            d.Eraser |= u == 0x45;
        }
        // Himetric: 0.01 mm.
        if (PenNative.GetPointerDeviceRects(i.device, out var hi, out var px) && px.right > px.left)
            d.MmPerPixel = (hi.right - hi.left) / 100.0 / (px.right - px.left);
        // MmPerPixel stays null when the rectangles are missing or have no pixel width. 29,400
        // himetric over 2,880 px gives about 0.102 mm.
        return d;
    }

    /// <summary>
    /// Indexed by DigitizerType's integer value.
    /// </summary>
    static readonly string[] Names = { "Digitizer", "Built-in pen", "Pen tablet", "Touchscreen", "Touchpad" };
    public static string TypeName(DigitizerType t) { return Names[(int)t]; }

    public static List<Item> Items(DigitizerReport r) {
        // Null or empty parts are dropped before joining, so a pen without extras shows just its
        // name.
        var rows = r.Devices.Select(d => new Item(d.IsPen ? Tone.Good : Tone.Neutral, TypeName(d.Type), string.Join(" · ", new[] {
                d.Name, d.Tilt ? "tilt" : null, d.Twist ? "rotation" : null, d.Barrel ? "barrel button" : null, d.Eraser ? "eraser" : null,
                d.IsPen ? null : Fmt.Plural(d.MaxContacts, "contact", "contacts"),
                d.MmPerPixel?.ToString("0.000 mm per pixel") }.Where(s => !string.IsNullOrEmpty(s)))) {
            // Pens with a known pressure range show it with digit grouping, such as 4,096 levels.
            Value = d.IsPen && d.PressureLevels > 0 ? d.PressureLevels.ToString("N0") + " levels" : null
        }).ToList();
        var b = r.BlockedPen;
        // Problem code 22 is worded as turned off, and any other code as not started.
        if (b != null) rows.Add(new Item(Tone.Bad, b.Problem == 22 ? "Pen digitizer turned off" : "Pen digitizer not started",
            b.Name + " · code " + b.Problem));
        // A machine with no digitizer still gets one row.
        if (rows.Count == 0) rows.Add(new Item(Tone.Warn, "No digitizer", "Windows reports no pen, touchscreen or touchpad."));
        return rows;
    }

    public static List<Item> NoPenHelp(DigitizerReport r) {
        var b = r.BlockedPen;
        // Rows that don't apply are null and get filtered out. The model check always appears.
        return new[] {
            b == null ? null : new Item(Tone.Bad, "Fix it in Device Manager", b.Problem == 22 ? "Under Human Interface Devices, right-click the pen, Enable device."
                : "Reinstall the pen's driver from the PC maker, then restart."),
            r.Remote ? new Item(Tone.Warn, "Remote Desktop", "Run the app on the pen's device.") : null,
            r.Presence == PenPresence.TouchOnly ? new Item(Tone.Info, "A touchscreen is not a pen digitizer", "A rubber-tip stylus works like a finger; a pen needs a pen screen.") : null,
            new Item(Tone.Info, "Check the exact model", "Its specs say whether the screen takes a pen. Tablets need their driver.")
        }.Where(i => i != null).ToList();
    }
}

internal static class PenNative {
    const string U = "user32.dll", C = "cfgmgr32.dll";
    public const uint PT_TOUCH = 2, PT_PEN = 3, PT_MOUSE = 4;
    // Digitizers by device handle.
    public static readonly ConcurrentDictionary<IntPtr, Digitizer> Map = new ConcurrentDictionary<IntPtr, Digitizer>();
    /// <summary>
    /// Clearing makes the next Collect read every device again.
    /// </summary>
    public static void ForgetMaps() { Map.Clear(); }

    [DllImport(U)] public static extern bool GetPointerType(uint pointerId, out uint type);
    [DllImport(U)] public static extern bool GetPointerPenInfo(uint pointerId, out POINTER_PEN_INFO info);
    [DllImport(U)] public static extern bool GetPointerInfo(uint pointerId, out POINTER_INFO info);
    [DllImport(U)] public static extern int GetSystemMetrics(int index);
    [DllImport(U)] public static extern bool GetPointerDevices(ref uint count, [In, Out] POINTER_DEVICE_INFO[] list);
    [DllImport(U)] public static extern bool GetPointerDeviceProperties(IntPtr device, ref uint count, POINTER_DEVICE_PROPERTY[] list);
    [DllImport(U)] public static extern bool GetPointerDeviceRects(IntPtr device, out RECT himetric, out RECT pixels);
    [DllImport(C, CharSet = CharSet.Unicode)] static extern int CM_Get_Device_ID_List_SizeW(out uint n, string filter, uint flags);
    [DllImport(C, CharSet = CharSet.Unicode)] static extern int CM_Get_Device_ID_ListW(string filter, [Out] char[] list, uint n, uint flags);
    [DllImport(C, CharSet = CharSet.Unicode)] static extern int CM_Locate_DevNodeW(out uint node, string id, uint flags);
    [DllImport(C)] static extern int CM_Get_DevNode_Status(out uint status, out uint problem, uint node, uint flags);
    [DllImport(C)] static extern int CM_Get_DevNode_PropertyW(uint node, ref DEVPROPKEY key, out uint type, byte[] data, ref uint n, uint flags);

#pragma warning disable 649
    /// <summary>
    /// Each layout mirrors the native structure field for field, and reordering fields breaks the
    /// marshalling.
    /// </summary>
    public struct POINTER_INFO {
        public uint pointerType, pointerId, frameId, pointerFlags; public IntPtr sourceDevice, hwndTarget;
        public Point ptPixelLocation, ptHimetricLocation, ptPixelLocationRaw, ptHimetricLocationRaw;
        public uint dwTime, historyCount; public int InputData; public uint dwKeyStates; public ulong PerformanceCount; public int ButtonChangeType;
    }

    public struct POINTER_PEN_INFO { public POINTER_INFO pointerInfo; public uint penFlags, penMask, pressure, rotation; public int tiltX, tiltY; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct POINTER_DEVICE_INFO {
        public uint displayOrientation; public IntPtr device; public uint pointerDeviceType; public IntPtr monitor;
        public uint startingCursorId; public ushort maxActiveContacts;
        /// <summary>
        /// The product name is an inline buffer of 520 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 520)] public string productString;
    }

    public struct POINTER_DEVICE_PROPERTY { public int logicalMin, logicalMax, physicalMin, physicalMax; public uint unit, unitExponent; public ushort usagePageId, usageId; }
    public struct RECT { public int left, top, right, bottom; }
    struct DEVPROPKEY { public Guid fmtid; public uint pid; }

    public static string[] Ids() {
        // Asks for the buffer size first, then fills the buffer. The result is a NUL-separated
        // list ending in an extra NUL.
        CM_Get_Device_ID_List_SizeW(out var n, null, 0);
        var b = new char[n];
        CM_Get_Device_ID_ListW(null, b, n, 0);
        return Split(new string(b));
    }

    /// <summary>
    /// Removing empty entries drops the trailing NULs.
    /// </summary>
    public static string[] Split(string s) { return s.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries); }

    // 1: CM_LOCATE_DEVNODE_PHANTOM, nodes not present too.
    static uint Node(string id) { return CM_Locate_DevNodeW(out var n, id, 1) == 0 ? n : 0; }

    // 0x400: DN_HAS_PROBLEM.
    public static int Problem(string id) { return CM_Get_DevNode_Status(out var s, out var p, Node(id), 0) == 0 && (s & 0x400) != 0 ? (int)p : 0; }

    /// <summary>
    /// Reads one device property into a 4096-byte buffer and trims it to the size returned, or
    /// returns null when the call fails. An id that cannot be located maps to node 0.
    /// </summary>
    public static byte[] Prop(string id, string fmtid, uint pid) {
        var k = new DEVPROPKEY { fmtid = new Guid(fmtid), pid = pid };
        var b = new byte[4096];
        var n = 4096u;
        return CM_Get_DevNode_PropertyW(Node(id), ref k, out _, b, ref n, 0) == 0 ? b.Take((int)n).ToArray() : null;
    }
}

}
