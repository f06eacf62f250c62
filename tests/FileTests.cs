/*
 * Writes and reads back three of the toolbox's files: the QMOD update log, a decoder channel map
 * and the user address list. Each is written by one instance and then read either by a new
 * instance or straight from disk. The constructor creates the app-data folder that all three files
 * live in. The address test drives the address dialog's OK handler by reflection and lets
 * FormTests.WithDialogsClosed close the message box it raises.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NorteRex.Tests
{
    public class FileTests
    {
        static readonly string AppData = TkDir.GetAppDataDirectory();

        public FileTests()
        {
            Directory.CreateDirectory(AppData);
        }

        [Fact]
        public void QmodUpdateLogReadWhereLogButtonsRead()
        {
            // The second UpdateLog's Initialize starts the file over, because the regex is
            // anchored with ^ and $ and has no room for "earlier batch".
            UpdateLog log = new UpdateLog();
            log.Initialize();
            log.Add("earlier batch");
            log = new UpdateLog();
            log.Initialize();
            log.Add("DoSequence(), starting.");
            // According to the expected text, an empty entry becomes a bare CRLF with no stamp,
            // and an entry that already ends in CRLF gets no second one. The other entries begin
            // with a stamp such as "01-02-2024 10:00:00 ".
            log.Add("");
            log.Add("qmodconfig-2.5.7.txt\r\nVersionUbiFS QMOD_v2.5.7\r\n");

            string stamp = @"\d\d-\d\d-\d{4} \d\d:\d\d:\d\d ";
            Assert.Matches("^" + stamp + @"DoSequence\(\), starting\.\r\n\r\n" + stamp + @"qmodconfig-2\.5\.7\.txt\r\nVersionUbiFS QMOD_v2\.5\.7\r\n$",
                File.ReadAllText(TkDir.GetLogFilePath(LogFileType.QMOD_LOG)));
        }

        // As FillQipdChannel fills a channel from the form's boxes.
        static QipdChannel Channel(string mode, string ip, string port, string program, string ch, string name)
        {
            QipdChannel qCh = new QipdChannel();
            qCh.TcpMode = mode;
            qCh.IpAddress = ip;
            qCh.Port = port;
            qCh.Program = program;
            qCh.Channel = ch;
            qCh.ChName = name;
            return qCh;
        }

        [Fact]
        public void ChannelMapFileWrittenAndReadBack()
        {
            QipdChannelMap map = new QipdChannelMap();
            map.FilePath = Path.Combine(AppData, "chmap.txt");
            map.AddQipdCh(Channel("UDP", "239.1.1.10", "5000", "3", "5-10", "News HD"));
            map.AddQipdCh(Channel("RTP", "239.1.1.2", "5002", "4", "5-2", "Weather"));
            Assert.True(map.WriteToFile());
            // A line too short to be a channel is passed over.
            File.AppendAllText(map.FilePath, "u239.1.1.3:5000\r\n");

            QipdChannelMap read = new QipdChannelMap();
            read.FilePath = map.FilePath;
            Assert.True(read.ReadFromFile());
            Assert.Equal(2, read.Count);
            // The channel added second comes back first, so the order in the file is not the order
            // of adding; index 1 holds the first channel with all six fields unchanged.
            Assert.Equal("5-2", read.GetChannel(0).Channel);
            QipdChannel ch = read.GetChannel(1);
            Assert.Equal(new[] { "UDP", "239.1.1.10", "5000", "3", "5-10", "News HD" },
                new[] { ch.TcpMode, ch.IpAddress, ch.Port, ch.Program, ch.Channel, ch.ChName });
        }

        [Fact]
        public void UserAddressesSavedAndReadBack()
        {
            File.Delete(Path.Combine(AppData, TkDir.USER_ADDRESSES));
            UserAddresses addresses = new UserAddresses();
            ComboBox combo = new ComboBox();
            // As buttonAddIp_Click: the dialog's line, then Write. OK before a device is chosen
            // asks for one.
            UserAddrDialog dialog = new UserAddrDialog();
            // The leading zero in "012" does not survive: the address comes back as 10.77.0.12.
            dialog.Controls["textBoxOaIpAddr"].Text = "10.77.0.012";
            MethodInfo ok = typeof(UserAddrDialog).GetMethod("buttonUaOk_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            // WithDialogsClosed returns the caption and text of the message box it closed.
            Assert.Equal("RalsaRa: Please select a device.", FormTests.WithDialogsClosed(() => ok.Invoke(dialog, new object[] { null, EventArgs.Empty })));
            ((ComboBox)dialog.Controls["comboBoxOaDevice"]).SelectedItem = "QIP-D";
            ok.Invoke(dialog, new object[] { null, EventArgs.Empty });
            // OtherLine is the address line that the OK handler built from the address and the
            // chosen device.
            addresses.AddToComboBox(combo, dialog.OtherLine);
            addresses.AddToComboBox(combo, "10.77.0.11 ICE-HE-DXL");
            addresses.Write();

            UserAddress[] read = new UserAddresses().UserList.ToArray();
            Assert.Equal(2, read.Length);
            Assert.Equal("10.77.0.11", read[0].IpAddressStr);
            Assert.Equal(DeviceType.DXL, read[0].Device);
            Assert.Equal("10.77.0.12", read[1].IpAddressStr);
            Assert.Equal(DeviceType.QIPD, read[1].Device);
        }
    }
}
