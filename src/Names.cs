using System.Collections.Generic;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal static class Names {
    private static readonly string[] T = {
        "Pressure|\uEDC6|Does pressure follow the hand?|Draw one stroke, from very light to firm.",
        "Slow line|\uE70F|Does a slow line stay straight?|Draw a long diagonal line very slowly along a ruler.",
        "Coverage|\uE80A|Does the pen work everywhere?|Scribble until every cell of the grid is green.",
        "Buttons and eraser|\uE75C|Do the button and eraser work?|Draw holding the button, then use the eraser end.",
        "Hover|\uE7C9|Is the pen seen in the air?|Move the pen just above the canvas, not touching it.",
        "Report rate|\uE916|How often does the pen report?|Draw quick circles for a few seconds.",
        "Tilt|\uE8AD|Does the pen report its angle?|Draw while leaning the pen left, right, forward and back.",
    };

    private static string P(TestKind k, int i) { return T[(int)k].Split('|')[i]; }

    public static string Of(TestKind k) { return P(k, 0); }
    public static string Glyph(TestKind k) { return P(k, 1); }
    public static string What(TestKind k) { return P(k, 2); }
    public static string How(TestKind k) { return P(k, 3) + " Then click Done."; }
}

internal static class Advice {
    public static List<Item> For(Dictionary<TestKind, TestResult> results, DigitizerReport d, int? battery) {
        var list = new List<Item>();
        if (battery <= 25) list.Add(new Item(battery <= 10 ? Tone.Bad : Tone.Warn, "Charge or change the pen battery", "At " + battery + "% pens skip and wobble first."));
        if (d.BlockedPen != null) list.Add(new Item(Tone.Bad, "Turn the pen digitizer on", "Device Manager: enable " + d.BlockedPen.Name + "."));
        foreach (var r in results.Where(r => r.Value.Scored && r.Value.Tone != Tone.Good).OrderByDescending(r => r.Value.Tone))
            list.Add(new Item(r.Value.Tone, Names.Of(r.Key) + ": " + r.Value.Headline, r.Value.Detail));
        if (list.Count == 0) list.Add(new Item(Tone.Good, "Nothing to fix", "Every test run went well."));
        return list;
    }

    public static List<Item> NotWorking() {
        return new List<Item> {
            new Item(Tone.Info, "Change or charge the battery", "The most common cause."),
            new Item(Tone.Info, "Check the pen suits the screen", "MPP, AES and EMR pens don't mix."),
            new Item(Tone.Info, "Restart the digitizer", "Disable and enable it in Device Manager."),
            new Item(Tone.Info, "Swap the nib", "A worn or loose nib writes patchily."),
        };
    }
}

}
