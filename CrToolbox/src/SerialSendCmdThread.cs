/*
 * Sends one free-form command to a unit over the serial port and keeps the raw reply in Response.
 * When asked, it echoes the command to the transmit box and the reply to the receive box.
 * DoSequence creates, opens, writes once, reads once and closes the port. An empty command or an
 * empty reply sets the error flag.
 */
using System;
using System.Linq;
using System.Threading;

namespace NorteRex
{
    public class SerialSendCmdThread : SerialThread
    {
        private string m_cmd = string.Empty;
        private string m_response = string.Empty;
        private bool m_printResponse;

        public string Response { get { return m_response; } }

        public SerialSendCmdThread(UnitInfo unitInfo, string cmd, bool printResponse)
            : base(unitInfo.PortName, unitInfo.BaudRate, unitInfo, SerialSequence.SEND_CMD)
        {
            // In the event that we're in BL mode, snip from cmd if required since we're bypassing the CrRemoteMgr here.
            if (unitInfo.BootloaderMode)
            {
                // TrimStart removes every leading '>', so ">>vers" becomes "vers".
                m_cmd = cmd.TrimStart(new char[] { '>' });
            }
            else
            {
                m_cmd = cmd;
            }

            m_printResponse = printResponse;
        }

        protected override void DoSequence()
        {
            if (string.IsNullOrEmpty(m_cmd))
            {
                m_errFlag = true;
                return;
            }
            
            if (m_printResponse)
            {
                TkForm.AppendTextBox(TkCtrlId.TB_TX, m_cmd + "\r\n");
            }

            if (m_printResponse)
            {
                TkForm.SetTextBox(TkCtrlId.TB_CMD, ">");
            }

            if (!CreatePort())
            {
                m_errFlag = true;
            }
            else if (OpenPort())
            {
                WriteLine(m_cmd);
                // On top of WriteLine's 100 ms, QIP-D units get another 500 ms, and ICC1-TC units
                // at 9600 baud or slower get another 2000 ms, before the single read. Other
                // devices get no extra wait.
                if (m_unitInfo.Device == DeviceType.QIPD)
                {
                    System.Threading.Thread.Sleep(500);
                }
                else if (m_unitInfo.Device == DeviceType.ICC1TC)
                {
                    if (m_unitInfo.BaudRate <= 9600) System.Threading.Thread.Sleep(2000);
                }

                m_response = ReadExisting();
                if (string.IsNullOrEmpty(m_response))
                {
                    m_errFlag = true;
                    if (m_printResponse)
                    {
                        // A lone "<" marks an empty reply in the receive box.
                        TkForm.AppendTextBox(TkCtrlId.TB_RX, "<\r\n");
                    }
                }
                else
                {
                    if (m_printResponse)
                    {
                        TkForm.AppendTextBox(TkCtrlId.TB_RX, m_response);
                    }
                }
                ClosePort();
            }
            else
            {
                m_errFlag = true;
            }
        }
    }
}
