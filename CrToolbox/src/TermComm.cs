using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorteRex
{
    /// <summary>
    /// Telnet/TCP client of one unit port. Received bytes are collected in a TelnetInput buffer,
    /// which the terminal threads search for the replies they wait on.
    /// </summary>
    public class TermComm
    {
        public const int RETRY_CT = 2;
        private const int CONNECT_TIMEOUT_MS = 3000;

        private IPAddress m_targetAddr;
        private int m_port;
        private TelnetInput m_input = new TelnetInput();
        private TcpState m_state = null;
        private byte[] m_readBuf = new byte[4096];

        public TcpClient TcpClient
        {
            get { TcpState state = m_state; return (state == null) ? null : state.Client; }
        }

        public TermComm(IPAddress targetAddr, int port)
        {
            m_targetAddr = targetAddr;
            m_port = port;
        }

        /// <summary>
        /// Opens a new connection, dropping any earlier one and its input. Success in TcpState
        /// stays true until the unit closes the connection.
        /// </summary>
        public bool Connect()
        {
            CloseClient();
            ResetInput();
            TcpState state = new TcpState(new TcpClient(), false);
            m_state = state;
            try
            {
                IAsyncResult ar = state.Client.BeginConnect(m_targetAddr, m_port, null, null);
                if (ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                {
                    state.Client.EndConnect(ar);
                    state.Success = true;
                    state.Client.GetStream().BeginRead(m_readBuf, 0, m_readBuf.Length, ReadCallback, state);
                }
            }
            catch (Exception)
            {
                state.Success = false;
            }
            return state.Success;
        }

        private void ReadCallback(IAsyncResult ar)
        {
            TcpState state = (TcpState)ar.AsyncState;
            try
            {
                int count = state.Client.GetStream().EndRead(ar);
                if (count > 0)
                {
                    byte[] bytes = new byte[count];
                    Array.Copy(m_readBuf, bytes, count);
                    lock (m_input)
                    {
                        if (state == m_state)
                            m_input.WriteBytes(bytes);
                    }
                    state.Client.GetStream().BeginRead(m_readBuf, 0, m_readBuf.Length, ReadCallback, state);
                    return;
                }
            }
            catch (Exception)
            {
            }
            state.Success = false;
        }

        public void CloseClient()
        {
            TcpState state = m_state;
            m_state = null;
            if (state != null)
            {
                state.Success = false;
                state.Client.Close();
            }
        }

        public bool IsOpenConnection()
        {
            TcpState state = m_state;
            return (state != null && state.Success && state.Client.Connected);
        }

        public void ResetInput()
        {
            lock (m_input) { m_input.ResetInput(); }
        }

        public string InputToString()
        {
            lock (m_input) { return m_input.InputToString(); }
        }

        public string SearchInput(string findString, bool caseSensitive)
        {
            lock (m_input) { return m_input.SearchInput(findString, caseSensitive); }
        }

        /// <summary>
        /// Sends the text, followed by CR LF when newLine is set. A failed send is left to the
        /// wait that follows it.
        /// </summary>
        public void SendResponse(string text, bool newLine)
        {
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(newLine ? text + "\r\n" : text);
                m_state.Client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Polls the input until findString shows up; null when the time runs out or the
        /// connection ends first.
        /// </summary>
        public string WaitForString(string findString, bool caseSensitive, int timeoutSecs)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSecs);
            string found;
            while ((found = SearchInput(findString, caseSensitive)) == null && DateTime.Now < end && IsOpenConnection())
            {
                Thread.Sleep(20);
            }
            // Bytes that came in just before the unit closed the connection still count.
            return found ?? SearchInput(findString, caseSensitive);
        }
    }
}
