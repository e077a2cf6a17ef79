using System;
using System.Drawing;

namespace LanmeLio.PenTester {
// One input report: position in sheet pixels, pressure 0-1, tilt in degrees, time in ms.
internal sealed class PenSample {
    public float X, Y, Pressure, TiltX, TiltY;
    public int Twist;
    public InputKind Kind;
    public bool Contact, Barrel, Eraser;
    public double Time;
}

// The surface a test runs on, in pixels, and its grid for the coverage test.
internal sealed class TestContext {
    public float Width, Height;
    public int Cols, Rows;
    public double? MmPerPixel;

    // The grid cell a point falls in, row by row; points past the edge count in the edge cell.
    public int Cell(float x, float y) { return Math.Min(Rows - 1, Math.Max(0, (int)(y * Rows / Height))) * Cols + Math.Min(Cols - 1, Math.Max(0, (int)(x * Cols / Width))); }
}

// A text over the sample drawing, at its place on the sheet.
internal sealed class DemoLabel {
    public string Text;
    public PointF At;
}

}
