using System;
using System.Drawing;
using LanmeLio.Kit;
using LanmeLio.PenTester;
using Xunit;

public class JobTests {
    [Fact]
    public void DemoFillsEveryTestAndTheReport() {
        var c = new PenController();
        DemoData.FillResults(c);
        var text = Report.Text(c, DemoData.Device(), DemoData.Battery(), "PC", true, new DateTime(2026, 1, 2));
        Assert.Equal(7, c.Summary.Counted);
        Assert.DoesNotContain("[not run]", text);
        Assert.Contains("Pen battery: 18%", text);
        Assert.StartsWith("Charge", Advice.For(c.Results, DemoData.Device(), 18)[0].Title);
        using (var card = Report.Card(c, DemoData.Device(), DemoData.Battery(), "PC", true, MarkStyle.Parse("pen"), DateTime.Now))
            Assert.Equal(new Size(1200, 800), card.Size);
    }

    [Fact]
    public void BatteryGuideLinksCellsOnly() {
        Assert.True(BatteryGuide.Steps(PenPower.ButtonCells).Count >= 3);
        Assert.Equal("https://lanmelio.com/device-battery?type=button-cell&a=b%20c",
            SiteLinks.Go("device-battery", SiteLinks.Query(new[] { "type", BatteryGuide.LinkType(PenPower.ButtonCells), "a", "b c" })));
        Assert.Null(BatteryGuide.LinkType(PenPower.Rechargeable));
    }

    [Fact]
    public void NiceStepRoundsUp() {
        Assert.Equal(2.5, Ui.NiceStep(2.1));
        Assert.Equal(0.5, Ui.NiceStep(0.3));
        Assert.Equal(10, Ui.NiceStep(10));
    }
}
