/*
 * Runs TermThreadMgr jobs against the units listed in tests/data/units.conf at fixed 10.77.0.x
 * addresses, with TkForm's static controls and the QMOD pack directory set up in the constructor.
 * Run starts a job and pumps messages in 50 ms steps, for up to secs seconds, until ThreadFinished
 * hands back a ThreadResult. Jobs that move files first start the Tftpd32_CR service on the PC
 * address for a folder through Tftp, and stop it in finally. The tests cover unit lookups, a QMOD
 * update, a debug package, clone files, a channel map and a unit that never answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NorteRex.Tests
{
    // The Telnet/TCP jobs against the device stand-in (tests/data/units.conf), started as the form
    // starts them.
    public class TerminalTests : IDisposable
    {
        static readonly IPAddress PcAddr = IPAddress.Parse("10.77.0.1");
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own form, which is
        /// never shown and is freed in Dispose.
        /// </summary>
        readonly TkForm m_form = new TkForm(null);

        // The threads report through TkForm's static controls, which TkForm_Load takes from the form.
        public TerminalTests()
        {
            // InitStaticControls is private, so it is invoked by reflection.
            typeof(TkForm).GetMethod("InitStaticControls", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, null);
            ConfigTests.SetDir(DirType.QMOD_PACK, Path.Combine(Data, "qmodpack"));
        }

        public void Dispose()
        {
            m_form.Dispose();
        }

        // A unit typed in by address with its model, as PingTool makes it when the ARP table has no MAC.
        static UnitInfo Unit(string addr, DeviceType device, ModelType model = ModelType.INVALID)
        {
            // The second argument, the MAC, is null here.
            return new UnitInfo(addr, null) { Device = device, Model = model };
        }

        // Starts a job through the manager and pumps messages, as the form does, until it reports.
        static ThreadResult Run(Action<TermThreadMgr> start, int secs = 60)
        {
            TermThreadMgr mgr = new TermThreadMgr();
            ThreadResult result = null;
            mgr.ThreadFinished += (s, e) => result = (ThreadResult)s;
            start(mgr);
            // secs * 20 polls of 50 ms each; the default of 60 gives 1200 polls.
            for (int i = 0; i < secs * 20 && result == null; i++)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
            Assert.NotNull(result);
            return result;
        }

        // The TFTP server serves dir, as the form starts it before each job that moves files.
        static Tftpd32Mgr Tftp(string dir)
        {
            // First throws when the Tftpd32_CR service is not installed.
            Tftpd32Mgr tftp = new Tftpd32Mgr(ServiceController.GetServices().First(x => x.ServiceName == "Tftpd32_CR"));
            tftp.Start(PcAddr, dir);
            // Waits one second after starting before a job uses the server.
            Thread.Sleep(1000);
            return tftp;
        }

        [Theory]
        [InlineData(TermSequence.GET_TUNER_INFO, "10.77.0.12", DeviceType.TUNER, ModelType.ATSC_4, "Lobby Tuner", "2.10 / 3.7", "00-14-C8-0E-00-01")]
        [InlineData(TermSequence.GET_QIPD_INFO, "10.77.0.14", DeviceType.QIPD, ModelType.QIPD, "Lobby QIPD", "2.15", "00-14-C8-15-00-01")]
        [InlineData(TermSequence.GET_DX_INFO, "10.77.0.20", DeviceType.DX, ModelType.INVALID, "Lobby Sign", "1.4.7", "")]
        public void LookupFillsNameVersionsAndMac(TermSequence seq, string addr, DeviceType device, ModelType model,
            string name, string version, string mac)
        {
            UnitInfo unit = Unit(addr, device, model);
            // A QMOD at .11 comes first in the list; only the second unit, the one under test, is
            // checked.
            ThreadResult result = Run(m => m.StartUnitInfo(seq, PcAddr, new List<UnitInfo> { Unit("10.77.0.11", DeviceType.QMOD), unit }));
            Assert.Equal(seq, result.TermSequence);
            Assert.False(result.ErrFlag);
            Assert.True(unit.LookupDone);
            Assert.Equal(name, unit.Name);
            Assert.Equal(version, unit.Version1);
            // The DX row expects an empty MAC, since Unit passes no MAC and the lookup leaves it
            // unset.
            Assert.Equal(mac, unit.MacString());
        }

        [Fact]
        public void QmodUpdateReachesNewVersion()
        {
            string pack = Path.Combine(Data, "qmodpack");
            // Names the update configuration; it must read successfully before it is stored in the
            // static m_qmodConfig.
            File.WriteAllText(Path.Combine(TkDir.GetAppDataDirectory(), TkDir.UPDATE_CONFIG_FILE), "qmodconfig-2.5.7.txt");
            QmodConfiguration config = new QmodConfiguration();
            Assert.True(config.Read());
            typeof(TkForm).GetField("m_qmodConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config);
            Tftpd32Mgr tftp = Tftp(pack);
            try
            {
                UnitInfo unit = Unit("10.77.0.11", DeviceType.QMOD, ModelType.HDMI2);
                // An update gets up to 600 s, not the default 60.
                Assert.False(Run(m => m.Start(TermSequence.DO_UPDATE, PcAddr, unit, new[] { "T" }), 600).ErrFlag);
                Assert.Equal("2.5.7", unit.Version1);
            }
            finally
            {
                tftp.Stop();
            }

            // The unit itself now reports it, through the QMOD lookup.
            UnitInfo found = Unit("10.77.0.11", DeviceType.QMOD);
            Assert.False(Run(m => m.StartUnitInfo(TermSequence.GET_QMOD_INFO, PcAddr, new List<UnitInfo> { found })).ErrFlag);
            Assert.Equal("Studio A", found.Name);
            Assert.Equal("2.5.7", found.Version1);
            Assert.Equal("00-90-DF-04-12-34", found.MacString());
        }

        [Fact]
        public void DebugPackageArrivesInTftpFolder()
        {
            string data = TkForm.GetDir(DirType.DATA), file = Path.Combine(data, "debug.txt");
            Directory.CreateDirectory(data);
            // Deleted first, so the check below only sees a file from this run.
            File.Delete(file);
            Tftpd32Mgr tftp = Tftp(data);
            try
            {
                Assert.False(Run(m => m.Start(TermSequence.GET_DBG_FILE, PcAddr, Unit("10.77.0.11", DeviceType.QMOD))).ErrFlag);
            }
            finally
            {
                tftp.Stop();
            }
            Assert.Contains("** end of file **", File.ReadAllText(file));
        }

        [Fact]
        public void CloneFileCreatedArrivesAndSentOneReachesUnit()
        {
            string data = TkForm.GetDir(DirType.DATA), clo = Path.Combine(data, "custom_reset.clo");
            Directory.CreateDirectory(data);
            UnitInfo unit = Unit("10.77.0.11", DeviceType.QMOD);
            Tftpd32Mgr tftp = Tftp(data);
            try
            {
                File.Delete(clo);
                Assert.False(Run(m => m.Start(TermSequence.CREATE_CLONE_FILE, PcAddr, unit)).ErrFlag);
                string created = File.ReadAllText(clo);
                Assert.Contains("UNIT_NAME=Studio A\n", created);

                // "T" (omit IP) keeps the unit's own address in what it takes.
                File.WriteAllText(clo, created.Replace("10.77.0.11", "10.9.9.9") + "INPUT=2\n");
                Assert.False(Run(m => m.Start(TermSequence.SEND_CLONE_FILE, PcAddr, unit, new[] { "T" })).ErrFlag);
                // Deleted first, so the comparison below only sees what READ_CLONE_FILE wrote.
                File.Delete(clo);
                Assert.False(Run(m => m.Start(TermSequence.READ_CLONE_FILE, PcAddr, unit)).ErrFlag);
                Assert.Equal(created + "INPUT=2\n", File.ReadAllText(clo));
            }
            finally
            {
                tftp.Stop();
            }
        }

        [Fact]
        public void ChannelMapSentIsReadBack()
        {
            UnitInfo unit = Unit("10.77.0.14", DeviceType.QIPD, ModelType.QIPD);
            unit.ChannelMap = new QipdChannelMap();
            // Two channels separated by CRLF.
            unit.ChannelMap.Read("udp://@239.001.001.009:1234 :3 :9.1 :KNEW\r\nrtp://@239.001.001.010:5000 :1 :10.2 :KTWO");
            Assert.False(Run(m => m.Start(TermSequence.SEND_CH_MAP, PcAddr, unit)).ErrFlag);

            QipdChannelMap read = new QipdChannelMap();
            // Reads the list back straight from the unit, not from the map that was sent.
            read.Read(TkForm.SendCmd(unit, ">LC", true, 10));
            // Each channel read back must print the same text that was sent.
            Assert.Equal(new[] { "udp://@239.001.001.009:1234 :3 :9.1 :KNEW", "rtp://@239.001.001.010:5000 :1 :10.2 :KTWO" },
                Enumerable.Range(0, read.Count).Select(i => read.GetChannel(i).ToChString()));
        }

        [Fact]
        public void SilentUnitEndsWithErrFlag()
        {
            // Nothing answers at .99.
            UnitInfo unit = Unit("10.77.0.99", DeviceType.QMOD);
            ThreadResult result = Run(m => m.StartUnitInfo(TermSequence.GET_QMOD_INFO, PcAddr, new List<UnitInfo> { unit }));
            Assert.True(result.ErrFlag);
            Assert.False(unit.LookupDone);
        }
    }
}
