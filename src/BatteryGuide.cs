/*
 * Supplies the battery help rows: numbered steps for each kind of pen power and a shared list of
 * warning signs. Both tables hold title and detail strings in alternating order, and Rows turns
 * each pair into an Item with one tone.
 */
using System.Collections.Generic;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal static class BatteryGuide {
    /// <summary>
    /// One step list per PenPower value, indexed by its integer value, so the row order follows the
    /// enum order. Each array must hold whole title and detail pairs.
    /// </summary>
    private static readonly string[][] steps = {
        new[] { "Open the top end", "Twist or pull off the eraser end.",
            "Note which way it sits", "The flat minus end usually points to the tip.",
            "Fit a fresh AAAA cell", "AAAA is thinner than AAA. A plain alkaline cell is fine.",
            "Try it", "Draw on the canvas and run the tests again." },
        new[] { "Open the battery end", "Unscrew the top over a tray, so no tiny part gets lost.",
            "Note the order", "See which way each faces and read the code on it.",
            "Fit new cells of the same code", "Change all at once; never mix old and new.",
            "Keep cells away from children", "A swallowed button cell is an emergency. Recycle the old ones." },
        new[] { "Use its own charger", "Plug in its cable or a USB-C cable for 30 minutes.",
            "Watch the light", "Most pens light up while charging. No light: try another cable.",
            "Wake it up", "Press the top button or touch the screen with the tip." },
        new[] { "Dock the pen", "Put it in its slot or on its magnet. Some devices charge only while on.",
            "Give it time", "An empty pen may need 15 minutes to write again.",
            "Check the contacts", "Clean the slot and make sure the pen sits firmly." },
        new[] { "Nothing to change", "This pen takes its power from the screen itself.",
            "Check the nib", "A worn nib makes strokes break off. Fit the spare.",
            "Check the pen fits the screen", "Pens of one system don't write on screens of another." },
    };

    /// <summary>
    /// Signs of a weak battery, shown with a warning tone and no numbers.
    /// </summary>
    private static readonly string[] signs = {
        "Strokes break off", "Lines have gaps or start late.",
        "Light touches are lost", "Soft strokes don't show, firm ones do.",
        "Buttons stop working", "The side button and eraser often fail first.",
        "The pen drops out", "It disconnects or needs a tap to wake.",
    };

    /// <summary>
    /// Numbers the steps from 1, as in "1. Open the top end".
    /// </summary>
    public static List<Item> Steps(PenPower p) { return Rows(steps[(int)p], Tone.Info, true); }

    /// <summary>
    /// Returns a key only for AAAA and button cells; every other power kind gets null.
    /// </summary>
    public static string LinkType(PenPower p) {
        return p == PenPower.Aaaa ? "aaaa" : p == PenPower.ButtonCells ? "button-cell" : null;
    }

    public static List<Item> Symptoms() { return Rows(signs, Tone.Warn, false); }

    private static List<Item> Rows(string[] s, Tone tone, bool numbered) {
        var rows = new List<Item>();
        // Steps through the array two at a time, so each title sits at an even index with its
        // detail right after.
        for (var i = 0; i < s.Length; i += 2) rows.Add(new Item(tone, (numbered ? i / 2 + 1 + ". " : "") + s[i], s[i + 1]));
        return rows;
    }
}

}
