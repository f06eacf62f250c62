using System.Net.Sockets;

namespace NorteRex
{
    /// <summary>
    /// A class used to contain information about a tcp socket
    /// </summary>
    public class TcpState
    {
        /// <summary>
        /// Public get and set methods for the TCP socket
        /// </summary>
        private TcpClient m_client = null;
        /// <summary>
        /// Holds whatever client was passed in, which may be null. Nothing here opens or closes it.
        /// </summary>
        public TcpClient Client
        {
            get { return m_client; }
            set { m_client = value; }
        }

        /// <summary>
        /// Public get and set methods for whether the socket
        /// successfully connected or received a response
        /// </summary>
        private bool m_success = true;
        /// <summary>
        /// The default of true only applies until the sole constructor overwrites it.
        /// </summary>
        public bool Success
        {
            get { return m_success; }
            set { m_success = value; }
        }

        /// <summary>
        /// Initiaizes a TcpState object
        /// </summary>
        /// <param name="client">TCP socket to contian</param>
        public TcpState(TcpClient client, bool success)
        {
            m_client = client;
            m_success = success;
        }
    }
}
