using System;
using System.Collections.Generic;
using System.Linq;
using LanmeLio.Kit;
using LanmeLio.PenTester;
using Xunit;

public class DeviceTests {
    sealed class Node { public string Name; public int Box; public long? Cod, Level; public bool? On, Present = true; }

    sealed class FakePnp : IPnp {
        public readonly Dictionary<string, Node> D = new Dictionary<string, Node>();
        public string[] Ids() => D.Keys.ToArray();
        public string Name(string id) => D[id].Name;
        public Guid? Container(string id) => D[id].Box == 0 ? (Guid?)null : new Guid(D[id].Box, 0, 0, new byte[8]);
        public bool? Connected(string id) => D[id].On;
        public bool? Present(string id) => D[id].Present;
        public long? Battery(string id) => D[id].Level;
        public long? ClassOfDevice(string id) => D[id].Cod;
        public string[] HardwareIds(string id) => new string[0];
    }

    [Fact]
    public void BatteryTellsPensAndMergesContainers() {
        var p = new FakePnp();
        p.D["a"] = new Node { Name = "BT device", Box = 1, Cod = 0x059C, On = true };
        p.D["a2"] = new Node { Name = "Battery service", Box = 1, Level = 9 };
        p.D["b"] = new Node { Name = "Active Pen", Box = 2, Level = 25, On = false };
        p.D["c"] = new Node { Name = "Headphones", Box = 3, Cod = 0x240404, Level = 60 };
        p.D["d"] = new Node { Name = "Mouse", Box = 4, Cod = 0x2580, Level = 30 };
        p.D["f"] = new Node { Name = "Old Pen", Box = 6, Level = 5, Present = false };
        p.D["g"] = new Node { Name = "USB hub" };
        var r = PenBattery.Collect(p);
        Assert.Equal(new[] { "BT device", "Active Pen" }, r.Pens.Select(x => x.Name));
        Assert.Equal(9, r.Pens[0].Level);
        Assert.True(r.Pens[0].Connected);
        Assert.Equal(Tone.Bad, r.Pens[0].Tone);
        Assert.Equal(Tone.Warn, r.Pens[1].Tone);
        Assert.Equal(new[] { "Headphones", "Mouse" }, r.OthersWithLevel.Select(x => x.Name));
    }

    [Fact]
    public void BlockedPenGetsBadRow() {
        var r = new DigitizerReport { BlockedPen = new PnpNode { Name = "Pen", Problem = 22 } };
        r.Devices.Add(new Digitizer { Type = DigitizerType.Touch, MaxContacts = 10, Name = "Touch" });
        var rows = Digitizers.Items(r);
        Assert.Equal(PenPresence.Blocked, r.Presence);
        Assert.Equal(2, rows.Count);
        Assert.Equal(Tone.Bad, rows[1].Tone);
        Assert.Single(Digitizers.Items(new DigitizerReport()));
    }
}
