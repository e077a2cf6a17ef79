/*
 * Lists the pen tests and whether each has been run or skipped.
 */
using System.Windows.Forms;

namespace LanmeLio.PenTester {
internal enum TestKind { Pressure, Jitter, Coverage, Buttons, Hover, Rate, Tilt }

internal enum TestState { NotRun, Done, Skipped }

}
