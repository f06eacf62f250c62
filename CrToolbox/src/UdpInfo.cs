/*
 * Holds, for one UDP sequence, the remote port to send to, the local port to bind and the
 * broadcast command text, which UdpBroadcast and UdpListener read.
 */
namespace NorteRex
{
    public class UdpInfo
    {
        int m_theirPort;
        int m_ourPort;
        string m_broadcastCmd = string.Empty;
        UdpSequence m_sequence;


        public int TheirPort
        {
            get { return m_theirPort; }
            set { m_theirPort = value; }
        }

        public int OurPort
        {
            get { return m_ourPort; }
            set { m_ourPort = value; }
        }

        public string BroadcastCmd
        {
            get { return m_broadcastCmd; }
            set { m_broadcastCmd = value; }
        }

        public UdpSequence Sequence
        {
            get { return m_sequence; }
            set { m_sequence = value; }
        }

        /// <summary>
        /// UdpListener passes an empty command, since it only receives.
        /// </summary>
        public UdpInfo(UdpSequence seq, int theirPort, int ourPort, string cmd)
        {
            m_sequence = seq;
            m_theirPort = theirPort;
            m_ourPort = ourPort;
            m_broadcastCmd = cmd;
        }
    }
}
