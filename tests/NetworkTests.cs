using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NorteRex.Tests
{
    // The PC side is pc0 (10.77.0.1); the units of tests/data/units.conf answer on .11-.20.
    public class NetworkTests
    {
        [Fact]
        public void SweepListsTheUnitsWithTheirMacs()
        {
            LanInfo lan = new LanInfo();
            lan.InitializeAdapters();
            AdapterInfo adapter = lan.GetDefaultAdapter();
            Assert.Equal("10.77.0.1", adapter.IpAddress.ToString());
            Assert.True(adapter.PingLan());
            while (!adapter.PingFinished)
                Thread.Sleep(50);
            adapter.GetUnitInfo();
            // Every unit but the DX, whose MAC names no model a sweep knows (UDP finds it).
            string conf = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "units.conf"));
            var expected = Regex.Matches(conf, @"address = (\S+)\s+model = (.+)\s+mac = (\S+)").Cast<Match>()
                .Where(m => m.Groups[2].Value.Trim() != "DX").Select(m => m.Groups[1] + " " + m.Groups[3]);
            Assert.Equal(expected, adapter.UnitList.Select(u => u.IpAddress + " " + u.MacString()));
            Assert.Equal("QMOD-HDMI2-1234", Assert.Single(lan.QmodUnitList()).Name);
            Assert.Same(adapter, lan.FindAdapterInfo(adapter.UnitList[0]));
        }

        [Fact]
        public void TypedInAddressIsPingedAndListed()
        {
            UserAddresses userAddresses = new UserAddresses();
            ComboBox comboBox = new ComboBox();
            userAddresses.AddToComboBox(comboBox, "10.77.0.20 DX");
            userAddresses.AddToComboBox(comboBox, "10.77.0.99 DX");     // nothing answers there
            Assert.True(userAddresses.PingAddresses());
            while (!userAddresses.PingFinished())
                Thread.Sleep(50);
            var units = userAddresses.GetUnitInfo();
            userAddresses.Remove("10.77.0.20");
            userAddresses.Remove("10.77.0.99");
            Assert.Equal(DeviceType.DX, Assert.Single(units, u => u.IpAddress.ToString() == "10.77.0.20").Device);
            Assert.DoesNotContain(units, u => u.IpAddress.ToString() == "10.77.0.99");
        }

        [Fact]
        public void DxBroadcastFromTheAdapterFindsTheDx()
        {
            LanInfo lan = new LanInfo();
            lan.InitializeAdapters();
            UdpThreadMgr.StartUdpBroadcasts(lan.GetDefaultAdapter().IpAddress);
            Thread.Sleep(500);
            UdpThreadMgr.SendBroadcasts();
            for (int i = 0; i < 100 && UdpThreadMgr.GetUnitList().Count == 0; i++)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
            UdpThreadMgr.StopUdpBroadcasts();
            UnitInfo dx = Assert.Single(UdpThreadMgr.GetUnitList());
            Assert.Equal("10.77.0.20", dx.IpAddress.ToString());
            Assert.Equal(DeviceType.DX, dx.Device);
        }
    }
}
