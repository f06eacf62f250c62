/*
 * Tests a TFTP service manager end to end. It starts the service twice on different folders, then
 * uses a raw UDP client to read one file from the second folder and write one into it. It also
 * checks that a message sent through the manager becomes the newest event log entry. After the
 * service stops, a read must get no answer. Get and Put each move one data block through Exchange,
 * which follows the server's reply port.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Xunit;

namespace NorteRex.Tests
{
    public class TftpTests
    {
        static readonly IPAddress PcAddr = IPAddress.Parse("10.77.0.1");

        // Sends a TFTP packet (the request to port 69, the rest to the transfer's port) and returns the answer.
        static byte[] Exchange(UdpClient udp, ref IPEndPoint server, byte[] pkt)
        {
            udp.Send(pkt, pkt.Length, server);
            // Receive replaces server with the sender's endpoint, so later sends go to the
            // transfer's port instead of 69.
            return udp.Receive(ref server);
        }

        /// <summary>
        /// A zero byte and the opcode as a char make the two-byte opcode: 1 reads, 2 writes.
        /// Request(1, "a") gives 0,1,'a',0,"octet",0.
        /// </summary>
        static byte[] Request(int op, string file) => Encoding.ASCII.GetBytes("\0" + (char)op + file + "\0octet\0");

        // Gets and puts files of one data block (under 512 bytes).
        static string Get(string file)
        {
            using (var udp = new UdpClient { Client = { ReceiveTimeout = 2000 } })
            {
                var server = new IPEndPoint(PcAddr, 69);
                byte[] data = Exchange(udp, ref server, Request(1, file));
                // Opcode 3 is DATA, and bytes 2 and 3 hold the block number, so the payload starts
                // at byte 4.
                Assert.Equal(3, data[1]);
                udp.Send(new byte[] { 0, 4, 0, 1 }, 4, server);
                return Encoding.ASCII.GetString(data, 4, data.Length - 4);
            }
        }

        static void Put(string file, string text)
        {
            using (var udp = new UdpClient { Client = { ReceiveTimeout = 2000 } })
            {
                var server = new IPEndPoint(PcAddr, 69);
                // The write request must be answered with an ACK (opcode 4) before data is sent.
                Assert.Equal(4, Exchange(udp, ref server, Request(2, file))[1]);
                byte[] data = new byte[] { 0, 3, 0, 1 }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
                Assert.Equal(4, Exchange(udp, ref server, data)[1]);
            }
        }

        [Fact]
        public void ServesTheFolderItWasLastStartedOnUntilStopped()
        {
            string appData = TkDir.GetAppDataDirectory(), dir = Path.Combine(appData, "tftproot");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "fw.bin"), "firmware");
            var mgr = new Tftpd32Mgr(ServiceController.GetServices().First(x => x.ServiceName == "Tftpd32_CR"));
            mgr.Initialize();
            mgr.Start(PcAddr, appData);
            // fw.bin is only found if this later root replaces appData.
            mgr.Start(PcAddr, dir);
            Thread.Sleep(1000);
            try
            {
                Assert.Equal("firmware", Get("fw.bin"));
                Put("debug.txt", "debug");
                Assert.Equal("debug", File.ReadAllText(Path.Combine(dir, "debug.txt")));
                mgr.WriteTftpMsg("TFTP transfer test");
                using (var log = new EventLog("CR Toolbox"))
                {
                    Assert.Equal("TFTP transfer test", log.Entries[log.Entries.Count - 1].Message);
                }
            }
            finally
            {
                Thread.Sleep(1000);     // lets the put's transfer process end: OnStop gives up if a process ends while it looks
                mgr.Stop();
            }
            // With no reply, Receive times out after 2000 ms and throws SocketException.
            Assert.Throws<SocketException>(() => Get("fw.bin"));
        }
    }
}
