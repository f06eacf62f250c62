/*
 * Replaces a unit's whole channel map over the serial port while showing progress on the send-to
 * progress bar and label. The unit is first sent ">CC". If that reply is empty or contains "Fail",
 * nothing else is sent. Otherwise every channel in the unit's ChannelMap goes out as ">AC=" plus
 * its string form, followed by ">WC". A rejected channel sets the error flag, but the loop still
 * sends the remaining channels and ">WC". FinishProgressBar then shows green and done, or red and
 * failed, based on the error flag.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace NorteRex
{
    public class SerialSendChMapThread : SerialThread
    {
        private string m_cmd = string.Empty;
        private string m_response = string.Empty;

        public SerialSendChMapThread(UnitInfo unitInfo)
            : base(unitInfo.PortName, unitInfo.BaudRate, unitInfo, SerialSequence.SEND_CH_MAP)
        {

        }

        protected override void DoSequence()
        {
            if (!CreatePort())
            {
                m_errFlag = true;
            }
            else if (OpenPort())
            {
                InitProgressBar();

                m_cmd = ">CC";
                WriteLine(m_cmd);
                System.Threading.Thread.Sleep(50);
                m_response = ReadExisting();

                if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                {
                    m_errFlag = true;
                }
                else // Do Sending Ch Map
                {
                    QipdChannelMap qMap = m_unitInfo.ChannelMap;
                    for (int ch = 0; ch < qMap.Count; ch++)
                    {
                        string s = qMap.GetChannel(ch).ToChString();
                        m_cmd = ">AC=" + s;
                        WriteLine(m_cmd);
                        System.Threading.Thread.Sleep(50);
                        m_response = ReadExisting();
                        if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                        {
                            m_errFlag = true;
                        }

                        // Integer division gives the step. With 7 channels, 90 / 7 is 12, so the
                        // bar reaches 12, 24, … 84 before FinishProgressBar sets 100. With more
                        // than 90 channels the step is 0 and the bar stays at 0. An empty map
                        // skips the loop, so no division by zero occurs.
                        int pb = (ch + 1) * (90 / qMap.Count);
                        TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, pb);
                    }
                    m_cmd = ">WC";
                    WriteLine(m_cmd);
                    System.Threading.Thread.Sleep(50);
                    m_response = ReadExisting();
                    if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                    {
                        m_errFlag = true;
                    }
                }

                FinishProgressBar();
                ClosePort();
            }
            else
            {
                m_errFlag = true;
            }
        }

        private void InitProgressBar()
        {
            TkForm.ClearProgressBar(TkCtrlId.PB_QIPD_SEND_TO);
            TkForm.SetProgressBarStyle(TkCtrlId.PB_QIPD_SEND_TO, ProgressBarStyle.Blocks);
            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Yellow);
            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, 1);
            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Yellow);
            TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, " to " + m_unitInfo.Name + " -- Running");
            // Processes pending messages so the form repaints the bar and label before the
            // blocking serial exchange starts.
            Application.DoEvents();
        }

        private void FinishProgressBar()
        {
            string s = " to " + m_unitInfo.Name;
            if (!m_errFlag)
            {
                TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, 100);
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Green);
                s += " -- Done";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, s);
            }
            else
            {
                // On failure the bar keeps the value it last reached, so its length roughly shows
                // how far the send got.
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Red);
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, s + " -- Failed");
            }
            Application.DoEvents();
        }        
    }
}
