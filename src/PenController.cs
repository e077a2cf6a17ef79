using System;
using System.Collections.Generic;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.PenTester {
internal sealed class TestResult {
    public TestState State;
    public bool Scored, Retry;
    public Tone Tone;
    public string Headline, Value, Detail, Unit;
    public List<KeyValuePair<string, string>> Metrics = new List<KeyValuePair<string, string>>();
    public double[] Series;
    public string[] Labels;
    public int[,] Coverage;
}

internal sealed class TestSummary {
    public string Headline, Text;
    public Tone Tone;
    public int Counted, Skipped;
}

internal sealed class PenController {
    public static readonly TestKind[] Order = (TestKind[])Enum.GetValues(typeof(TestKind));
    public readonly Dictionary<TestKind, TestResult> Results = new Dictionary<TestKind, TestResult>();
    public Func<TestContext> ContextSource;
    public event Action Changed;
    private readonly List<PenSample> test = new List<PenSample>();
    private readonly Queue<double> times = new Queue<double>();

    public TestKind? Running { get; private set; }
    public TestKind? Shown { get; private set; }
    public List<PenSample> Free { get; } = new List<PenSample>();
    public List<PenSample> Samples { get { return Running != null || Shown != null ? test : Free; } }
    public TestContext Context { get; private set; }
    public PenSample Last { get; private set; }
    public int Rate { get { return times.Count; } }

    public TestResult ResultOf(TestKind k) { TestResult r; return Results.TryGetValue(k, out r) ? r : null; }

    public TestSummary Summary {
        get {
            var done = Results.Where(r => r.Value.Scored).ToList();
            var look = string.Join(", ", done.Where(r => r.Value.Tone != Tone.Good).Select(r => Names.Of(r.Key)));
            var s = new TestSummary { Counted = done.Count, Skipped = Results.Values.Count(r => r.State == TestState.Skipped) };
            s.Tone = done.Count == 0 ? Tone.Neutral : done.Max(r => r.Value.Tone);
            s.Headline = new[] { "Not tested yet", "Pen works well", "Worth a check", "Problem found" }[(int)s.Tone];
            s.Text = done.Count == 0 ? "Run the guided tests with the pen." : done.Count + " of " + Order.Length + " tests done with a pen" + (look != "" ? ". Look at: " + look + "." : ", all fine.");
            return s;
        }
    }

    public void Feed(PenSample p) {
        while (times.Count > 0 && Math.Abs(p.Time - times.Peek()) > 1000) times.Dequeue();
        times.Enqueue(p.Time);
        if (Running == null && p.Contact) Shown = null;
        // Free drawing keeps strokes: contacts and the lift after each.
        if (Running != null) test.Add(p);
        else if (p.Contact || Last != null && Last.Contact) Free.Add(p);
        Last = p;
    }

    // The surface tests measure on: the canvas's when known.
    public TestContext NewContext() { return ContextSource?.Invoke() ?? new TestContext { Width = 900, Height = 420, Cols = 24, Rows = 8 }; }

    public void Start(TestKind k) {
        Context = NewContext();
        test.Clear();
        Running = k; Shown = null;
        Changed?.Invoke();
    }

    public void Finish() {
        if (Running == null) return;
        Results[Running.Value] = Analyses.Run(Running.Value, test, Context);
        Shown = Running; Running = null;
        Changed?.Invoke();
    }

    public void Skip() {
        if (Running != null) Results[Running.Value] = new TestResult { State = TestState.Skipped, Headline = "Skipped", Detail = "Run it with the pen at hand." };
        Stop();
    }

    public void Stop() {
        if (Running != null) test.Clear();
        Running = null;
        Changed?.Invoke();
    }

    public void Restart() { if (Running != null) Start(Running.Value); }

    public void Reset() {
        Results.Clear(); times.Clear();
        Last = null;
        Running = null;
        ClearDrawing();
    }

    public void ClearDrawing() {
        Free.Clear(); test.Clear();
        Shown = null;
        Changed?.Invoke();
    }
}

}
