/*
 * Provides the shared serial-port plumbing for the unit command sequences. Subclasses override
 * DoSequence and call CreatePort, OpenPort, WriteLine, ReadExisting and ClosePort in that order.
 * Received bytes arrive on the port's DataReceived event thread and are appended to m_rxStr under
 * m_lockObj. WriteLine clears that buffer before each command, so ReadExisting returns only what
 * came back since. Start runs the sequence, turns any exception into the error flag, and always
 * sets Finished, which callers can poll along with ErrFlag.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace NorteRex
{
    public abstract class SerialThread
    {
        protected SerialPort m_port;
        protected string m_portName = string.Empty;
        protected int m_baudRate = 9600;
        protected bool m_errFlag = false;
        protected bool m_cancelFlag = false;
        protected UnitInfo m_unitInfo = null;
        protected SerialSequence m_serialSeq;
        protected bool m_finished = false;
        /// <summary>
        /// Guards m_rxStr, which the DataReceived handler thread appends to while the sequence
        /// thread clears and copies it.
        /// </summary>
        private object m_lockObj = null;

        protected string m_txStr = string.Empty;
        protected string m_rxStr = string.Empty;

        public string PortName { get { return m_portName; } }
        public int BaudRate { get { return m_baudRate; } }
        public bool ErrFlag { get { return m_errFlag; } set { m_errFlag = value; } }
        public bool CancelFlag { get { return m_cancelFlag; } set { m_cancelFlag = value; } }
        public UnitInfo CurrentUnitInfo { get { return m_unitInfo; } }
        public SerialSequence Sequence { get { return m_serialSeq; } }
        public bool Finished { get { return m_finished; } set { m_finished = value; } }

        public SerialThread(string portName, int baudRate, UnitInfo uInfo, SerialSequence serialSeq)
        {
            m_portName = portName;
            m_baudRate = baudRate;
            m_unitInfo = uInfo;
            m_serialSeq = serialSeq;
            m_lockObj = new object();
        }
        /// <summary>  
        /// Sends the applicable Hurry Up command.     
        /// </summary> 
        public void SendHECmd(UnitInfo unitInfo, byte[] arr)
        {
            // OpenPort dereferences m_port, so CreatePort must have run on this instance before
            // this is called.
            if (OpenPort())
            {
                m_port.Write(arr, 0, arr.Length);
                System.Threading.Thread.Sleep(100);
                try
                {
                    ClosePort();
                }
                catch
                {
                }
            }
        }
        public void Start()
        {
            try
            {
                DoSequence();
            }
            catch (Exception e)
            {
                string s = string.Format("SerialThread.Start() error: {0}", e.ToString());
                m_errFlag = true;
                ClosePort();
            }
            finally
            {
                m_finished = true;
            }
        }
        /// <summary>
        /// This overload matches the WaitCallback signature, so the sequence can be queued on the
        /// thread pool; the argument is ignored.
        /// </summary>
        public void Start(object notUsed)
        {
            Start();
        }

        protected bool CreatePort()
        {
            bool ok = true;
            try
            {
                // Each call builds a fresh SerialPort with the handler attached, so the baud rate
                // comes from m_baudRate at this moment. SerialInfoThread relies on this when it
                // tries one rate after another.
                m_port = new SerialPort();
                m_port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);

                m_port.BaudRate = m_baudRate;
                m_port.PortName = m_portName;

                // These settings are constant for the INetOpt/EvnoRen field unit interface.
                m_port.DataBits = 8;
                m_port.StopBits = StopBits.One;
                m_port.Parity = Parity.None;
                m_port.Handshake = Handshake.None;

                // Cannot change these settings.
                m_port.ReadBufferSize = 4096;
                m_port.WriteBufferSize = 64;

                // The BL responds to this byte for some reason.
                m_port.ParityReplace = (byte)'?';
            }
            catch (Exception)
            {
                m_port = null;
                m_errFlag = true;
                ok = false;
            }
            return ok;
        }

        // This method opens the serial port. If it fails to open, it retries up to three times before giving up.
        protected bool OpenPort()
        {
            if (!m_port.IsOpen)
            {
                // Each attempt waits 250 ms first, so three failed attempts cost at least 750 ms.
                // After a successful open, another 250 ms passes before returning.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(250);
                        m_port.Open();
                        
                        // This must be enabled for some QIP-D units to work.
                        m_port.DtrEnable = true;

                        if (m_port.IsOpen)
                        {
                            System.Threading.Thread.Sleep(250);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return m_port.IsOpen;
        }
        public bool ClosePort()
        {
            bool ok = true;
            try
            {
                if (m_port != null && m_port.IsOpen)
                {
                    m_port.Close();
                    m_port.Dispose();
                }
            }
            catch (Exception)
            {
                ok = false;
            }
            // The 250 ms pause runs even when the port was not open, so every close costs at least
            // that long.
            System.Threading.Thread.Sleep(250);
            return ok;
        }

        protected virtual void DoSequence()
        {
        }

        protected void WriteLine(string msg)
        {
            lock (m_lockObj)
            {
                // Clearing before the write keeps replies to earlier commands out of this
                // command's ReadExisting.
                m_rxStr = string.Empty;
            }
            m_txStr = msg + '\r';
            m_port.Write(m_txStr);

            // Give it plenty of time to respond.
            System.Threading.Thread.Sleep(100);
        }

        // This callback is automatically called from the MS 'listener' of sorts asychronous.
        // It runs in its own thread which doesn't cause the app to hang while awaiting serial port rx data.
        protected void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                lock (m_lockObj)
                {
                    m_rxStr += m_port.ReadExisting();
                }
            }
            catch (Exception)
            {
            }
        }

        protected string ReadExisting()
        {
            string tmpStr = string.Empty;
            lock(m_lockObj)
            {
                // This is a snapshot: ReadExisting does not wait, so the callers' Sleep calls
                // decide how much of the reply is present.
                tmpStr = string.Copy(m_rxStr);
            }
            if(tmpStr.Contains(m_txStr))
            {
                // Removes the unit's echo of the command. For "id", m_txStr is "id\r", so a buffer
                // of "id\r\n" followed by a reply returns just the reply. An echo not followed by
                // '\n' is left in place.
                return tmpStr.Replace(m_txStr + '\n', "");
            }

            return tmpStr;
        }
   }
}
