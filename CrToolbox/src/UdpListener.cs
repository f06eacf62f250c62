/*
 * Waits for one <BU datagram from a single target address after a decoder update command. Start
 * binds to the sequence's local port, arms a thread-pool timer that calls Stop after 360000 ms,
 * and blocks receiving until the expected reply arrives, Stop is called or the timer fires.
 * Finished becomes true in each of these cases and also when binding fails, so callers poll
 * Finished and then read ReplyList, which holds at most one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace NorteRex
{
    public class UdpListener
    {
        /// <summary>
        /// Null for an unlisted sequence; Start's bind then throws inside its try, so the listener
        /// reports Finished at once.
        /// </summary>
        UdpInfo m_udpInfo;
        UdpClient m_udpListener;
        List<string> m_replyList;
        IPAddress m_localAddr;
        bool m_finished;
        IPAddress m_targetAddr;
        System.Threading.Timer m_timerUdpBc;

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

        public UdpListener(IPAddress localAddr, IPAddress targetAddr, UdpSequence seq)
        {
            m_localAddr = localAddr;
            m_targetAddr = targetAddr;

            m_replyList = new List<string>();

            if (seq == UdpSequence.GET_QIPD_BU_RESPONSE)
            {
                m_udpInfo = new UdpInfo(seq, UdpThreadMgr.QIPD_THEIR_PORT, UdpThreadMgr.QIPD_OUR_PORT, "");
            }
            else if (seq == UdpSequence.GET_ATSC4K_BU_RESPONSE)
            {
                m_udpInfo = new UdpInfo(seq, UdpThreadMgr.ATSC4K_THEIR_PORT, UdpThreadMgr.ATSC4K_OUR_PORT, "");
            }
            else if(seq == UdpSequence.GET_ATSCSDI4I_BU_RESPONSE)
            {
                // These three sequences share one literal port pair, and Start binds that port on
                // all interfaces, so a second listener opened while one is bound fails in Start
                // and reports Finished.
                m_udpInfo = new UdpInfo(seq, 31931, 31932, "");
            }
            else if (seq == UdpSequence.GET_IPSDI4I_BU_RESPONSE)
            {
                m_udpInfo = new UdpInfo(seq, 31931, 31932, "");
            }
            else if (seq == UdpSequence.GET_ATSCMINI_BU_RESPONSE)
            {
                m_udpInfo = new UdpInfo(seq, 31931, 31932, "");
            }

        }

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
                    TimerCallback callback = this.timerUdpBc_Tick;
                    // Due time and period are both 360000 ms; the first tick calls Stop, which
                    // disposes the timer.
                    m_timerUdpBc = new System.Threading.Timer(callback, this, 360000, 360000);

                    StartListening();
                }
                else
                    m_finished = true;
            }
        }

        /// <summary>
        /// A second call finds m_udpListener null and throws after m_finished is set; the exception
        /// is swallowed.
        /// </summary>
        public void Stop()
        {
            try
            {
                m_finished = true;
                m_udpListener.Close();
                m_udpListener = null;
                if (m_timerUdpBc != null)
                {
                    m_timerUdpBc.Dispose();
                    m_timerUdpBc = null;
                }
            }
            catch
            {
            }
        }

        void StartListening()
        {
            while (!m_finished)
            {
                try
                {
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes = m_udpListener.Receive(ref remoteEP);
                    string reply = Encoding.ASCII.GetString(bytes);

                    string txt = $"UdpListener, RECEIVED {remoteEP.Address.ToString()}, REPLY {reply}";

                    if (!string.IsNullOrEmpty(reply))
                    {
                        if ((this.m_udpInfo.Sequence == UdpSequence.GET_QIPD_BU_RESPONSE) || 
                            (this.m_udpInfo.Sequence == UdpSequence.GET_ATSC4K_BU_RESPONSE) ||
                            (this.m_udpInfo.Sequence == UdpSequence.GET_ATSCSDI4I_BU_RESPONSE) ||
                            (this.m_udpInfo.Sequence == UdpSequence.GET_ATSCMINI_BU_RESPONSE) ||
                            (this.m_udpInfo.Sequence == UdpSequence.GET_IPSDI4I_BU_RESPONSE))
                        {
                            // Only a datagram containing <BU from the target address is kept; it
                            // is stored with the sender address and a space in front, the form
                            // that TbDecUpdate's version regex expects.
                            if (reply.Contains("<BU") && remoteEP.Address.Equals(m_targetAddr))
                            {
                                m_replyList.Add(remoteEP.Address.ToString() + " " + reply);

                                string txt1 = $"UdpListener.StartListening(), received response from {remoteEP.Address.ToString()}";

                                // The entry is added before Stop sets m_finished, so a caller that
                                // sees Finished already finds it in ReplyList.
                                this.Stop();
                                break;
                            }
                            else
                            {
                                string txt1 = $"UdpListener.StartListening(), invalid response from {remoteEP.Address.ToString()}, target address {m_targetAddr.ToString()}, reply {reply}";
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
        /// Runs on a thread-pool thread; closing the socket there ends the blocking Receive, and
        /// the loop exits on m_finished.
        /// </summary>
        private void timerUdpBc_Tick(Object notUsed)
        {
            this.Stop();

            string txt = $"UdpListener.timerUdpBc_Tick(), stopping listener";
        }
    }
}
