/*
 * Discovers units on the local network by broadcasting a command and collecting replies, for one
 * of three discovery sequences chosen in the constructor. Start binds a UdpClient to the
 * sequence's local port on all interfaces and blocks in a receive loop, so it needs its own
 * thread; its object parameter fits a thread-pool work item. Send clears the manager's unit list
 * and the reply list, broadcasts the command and arms a 3-second form timer. When that timer
 * ticks, GetUnitInfo parses the collected replies into UnitInfo objects and hands them to
 * UdpThreadMgr, and the finished event is raised. The receive loop and the parsing share
 * m_replyList under m_replyLock, and Stop ends the loop by closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace NorteRex
{
    public class UdpBroadcast
    {
        /// <summary>
        /// Ports and command for the sequence; stays null for any other sequence, in which case
        /// Start's bind throws inside its try and no listening starts.
        /// </summary>
        UdpInfo m_udpInfo;
        UdpClient m_udpListener;
        List<string> m_replyList;
        IPAddress m_localAddr;
        /// <summary>
        /// Guards m_replyList between the receive thread and the Send and GetUnitInfo calls.
        /// </summary>
        object m_replyLock;
        /// <summary>
        /// Set only by Stop; it ends the receive loop and makes later Send calls do nothing.
        /// </summary>
        bool m_finished;
        /// <summary>
        /// Armed by each Send; its single Tick inspects the replies and then disables it, which
        /// lets the next Send through.
        /// </summary>
        System.Windows.Forms.Timer m_timerUdpBc;

        public UdpInfo UdpThInfo
        {
            get { return m_udpInfo; }
        }

        public List<string> ReplyList
        {
            get { return m_replyList; }
        }

        public bool Finished
        {
            get { return m_finished; }
        }

        public UdpBroadcast(IPAddress localAddr, UdpSequence seq)
        {
            m_localAddr = localAddr;

            m_replyList = new List<string>();
            m_replyLock = new object();

            if (seq == UdpSequence.GET_QIPD_INFO)
            {
                m_udpInfo = new UdpInfo(seq, UdpThreadMgr.QIPD_THEIR_PORT, UdpThreadMgr.QIPD_OUR_PORT, UdpThreadMgr.QIPD_BC_CMD);
            }
            else if (seq == UdpSequence.GET_DX_INFO)
            {
                m_udpInfo = new UdpInfo(seq, UdpThreadMgr.DX_THEIR_PORT, UdpThreadMgr.DX_OUR_PORT, UdpThreadMgr.DX_BC_CMD);
            }
            else if (seq == UdpSequence.GET_QMOD_INFO)
            {
                m_udpInfo = new UdpInfo(seq, UdpThreadMgr.QMOD_THEIR_PORT, UdpThreadMgr.QMOD_OUR_PORT, UdpThreadMgr.QMOD_BC_CMD);
            }

            // A new Windows Forms timer starts disabled, and only Send enables it.
            m_timerUdpBc = new System.Windows.Forms.Timer();
            m_timerUdpBc.Interval = 3000;
            m_timerUdpBc.Tick += timerUdpBc_Tick;
        }

        /// <summary>
        /// Does nothing if a socket is already bound; a bind failure is swallowed and the method
        /// returns without listening.
        /// </summary>
        public void Start(object notUsed)
        {
            if (m_udpListener == null)
            {
                bool open = true;
                try
                {
                    IPEndPoint localEP = new IPEndPoint(IPAddress.Any, m_udpInfo.OurPort);
                    m_udpListener = new UdpClient(localEP);
                }
                catch (Exception)
                {
                    open = false;
                }


                if (open)
                {
                    StartListening();
                }
            }
        }

        /// <summary>
        /// Closing the socket makes a pending Receive throw; the loop's catch swallows that and the
        /// loop then sees m_finished. If Stop is called before Start, the null listener throws here
        /// and is swallowed, but m_finished is already set.
        /// </summary>
        public void Stop()
        {
            try
            {
                m_timerUdpBc.Enabled = false;

                m_finished = true;
                m_udpListener.Close();
                m_udpListener = null;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocks for each datagram; every exception, including one from a closed socket, is
        /// swallowed and the loop goes round until m_finished is set.
        /// </summary>
        void StartListening()
        {
            while (!m_finished)
            {
                try
                {
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes = m_udpListener.Receive(ref remoteEP);
                    string reply = Encoding.ASCII.GetString(bytes);

                    string txt = $"     RECEIVED {remoteEP.Address.ToString()}, REPLY {reply}";

                    if (!string.IsNullOrEmpty(reply))
                    {
                        lock (m_replyLock)
                        {
                            if (m_udpInfo.Sequence == UdpSequence.GET_QIPD_INFO)
                            {
                                m_replyList.Add(reply);
                            }
                            else if (m_udpInfo.Sequence == UdpSequence.GET_DX_INFO)
                            {
                                // DX replies must equal the expected response exactly and are
                                // stored with the sender's address and a space in front, which
                                // GetUnitInfo later splits off.
                                if (reply == UdpThreadMgr.DX_BC_RESPONSE)
                                    m_replyList.Add(remoteEP.Address.ToString() + " " + reply);
                            }
                            else if (m_udpInfo.Sequence == UdpSequence.GET_QMOD_INFO)
                            {
                                m_replyList.Add(reply);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Ignored while an earlier broadcast's timer is still running or after Stop; the lists are
        /// cleared first so the next tick sees only replies to this broadcast.
        /// </summary>
        public void Send()
        {
            if (!m_finished && !m_timerUdpBc.Enabled)
            {
                UdpThreadMgr.ClearUnitList();

                lock (m_replyLock)
                {
                    m_replyList.Clear();
                }

                try
                {
                    // A separate socket bound to the chosen local address sends the broadcast,
                    // with DontRoute keeping it on the directly attached network; any exception is
                    // swallowed, and the timer is armed regardless.
                    UdpClient udpBcast = new UdpClient(new IPEndPoint(m_localAddr, m_udpInfo.OurPort));
                    udpBcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    udpBcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);


                    IPEndPoint bcEP = new IPEndPoint(IPAddress.Broadcast, m_udpInfo.TheirPort);
                    byte[] bcBytes = Encoding.ASCII.GetBytes(m_udpInfo.BroadcastCmd);

                    int bytesSent = udpBcast.Send(bcBytes, bcBytes.Length, bcEP);

                    string txt = string.Format($"     SENT {m_localAddr.ToString()}, BYTES SENT {bytesSent}");


                    udpBcast.Close();
                }
                catch
                {
                }


                m_timerUdpBc.Enabled = true;
            }
        }
        /// <summary>
        /// Runs once, 3000 ms after a Send; the finished event is raised only when GetUnitInfo
        /// parsed at least one unit.
        /// </summary>
        private void timerUdpBc_Tick(object sender, EventArgs e)
        {
            // See if something came back
            if (m_replyList.Count > 0)
            {
                if (GetUnitInfo())
                {
                    // the thread is finished. Raise the event to get it cleaned up.
                    if (UdpThreadMgr.ThreadFinished != null)
                    {
                        ThreadResult thResult = new ThreadResult(m_udpInfo.Sequence);
                        UdpThreadMgr.ThreadFinished(thResult, null);
                    }
                }
            }
            m_timerUdpBc.Enabled = false;
        }

        // returns true if reply is new
        bool GetUnitInfo()
        {
            // Builds a fresh list from all stored replies; index numbers the accepted units 0, 1,
            // 2 in reply order and skips rejected replies.
            List<UnitInfo> newUnitInfoList = new List<UnitInfo>();


            int index = 0;
            bool newReply = false;

            lock (m_replyLock)
            {
                foreach (string reply in m_replyList)
                {
                    if (!string.IsNullOrEmpty(reply))
                    {
                        
                        // filter reply to be in the format we are expecting
                        // If it is not good, don't bother going any further

                        UnitInfo unitInfo = new UnitInfo();

                        string validateReply = reply;
                        switch (m_udpInfo.Sequence)
                        {
                            case UdpSequence.GET_DX_INFO:

                                // The text before the first space is the sender address prepended
                                // by StartListening; IPAddress.Parse throws on anything else, and
                                // nothing in this method catches it.
                                int pos = validateReply.IndexOf(" ");

                                // continue applies to the foreach and drops this reply.
                                if (pos < 0)
                                    continue;

                                validateReply = validateReply.Substring(0, pos);
                                validateReply = validateReply.Trim();
                                unitInfo.IpAddress = IPAddress.Parse(validateReply);
                                unitInfo.Model = ModelType.DX;
                                unitInfo.Device = DeviceType.DX;
                                unitInfo.Index = index++;

                                newUnitInfoList.Add(unitInfo);

                                newReply = true;

                                break;

                            case UdpSequence.GET_QMOD_INFO:

                                // <us> 00:90:DF:00:80:02|192.168.1.11|10980|QMD1000|2.0.0.78.0.0.0|
                                // <us> 00:90:DF:00:80:01|192.168.1.10|10980|QMD1000|2.0.0.78.0.0.0|
                                // >us 00-90-DF-00-80-02|10.120.54.99|QMD1000|2.1.0.4|0|

                                // The closing '|' is dropped, so a reply splits into its five
                                // fields.
                                validateReply = validateReply.Trim().TrimEnd('|');

                                string[] arr = validateReply.Split(new string[] { "|" }, StringSplitOptions.None);

                                // Only replies with exactly five '|' separated fields are used.
                                if (arr.Length != 5)
                                    continue;

                                // The MAC follows the reply tag, e.g. "<us> ".
                                string mac = arr[0].Substring(arr[0].LastIndexOf(' ') + 1).ToUpper();
                                // PhysicalAddress.Parse accepts hyphen-separated bytes, so colons
                                // are replaced; when the field holds no space, LastIndexOf returns
                                // -1 and the whole field is used.
                                mac = mac.Replace(':', '-');
                                unitInfo.MacAddress = PhysicalAddress.Parse(mac);
                                // Fields are read by position, and IPAddress.Parse throws here too
                                // on a malformed address field.
                                unitInfo.IpAddress = IPAddress.Parse(arr[1]);
                                unitInfo.Name = arr[2];
                                unitInfo.Model = CrModel.StrToModel(arr[3]);
                                unitInfo.Device = DeviceType.QMOD;
                                unitInfo.Version1 = arr[4];
                                unitInfo.Index = index++;

                                newUnitInfoList.Add(unitInfo);

                                unitInfo.LookupDone = true;
                                newReply = true;
                                break;

                            case UdpSequence.GET_QIPD_INFO:

                                unitInfo.LookupDone = true;
                                break;
                        }

                        
                    }
                }
            }

            // The manager's list for this sequence is replaced only when something was parsed;
            // Send has already cleared the unit list.
            if (newUnitInfoList.Count > 0)
            {

                UdpThreadMgr.ReplaceSeqInList(this.m_udpInfo.Sequence, newUnitInfoList);
            }

            return newReply;
        }
    }
}
