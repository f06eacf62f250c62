/*
 * Checks the LCD and keyboard firmware on a connected device through a terminal shell session and
 * updates it if needed, as one segment of a larger update run. UpdateNeeded runs a functional test
 * on the device and looks in its output for either of two configured version keys. If neither key
 * is found and no error is flagged, the segment is marked as needing an update. TftpFiles then
 * pulls the configured update program into /dev/shm and makes it executable. CopyToNand stops the
 * watchdog and encoder and then runs that program. When a command gets no reply, the shared
 * ErrFlag on the update thread is set and the step returns false.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

namespace NorteRex
{
    public class LcdSegment : UpdateSegment
    {

        #region Constructors

        public LcdSegment(UpdateThread updateThread, UpdateLog log)
            : base(SegmentType.UPDATE_LCD, updateThread, "LCD and Keyboard", log)
        {
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Only ever sets m_needsUpdate to true, so an earlier true value is kept. ErrFlag may
        /// already be set before this call, or set by CheckLcdVersion. If it is set, nothing is
        /// marked and neither result message is logged. The progress bar always advances by one.
        /// </summary>
        public override bool UpdateNeeded()
        {
            m_updateLog.Add("LcdSegment.UpdateNeeded()" + ", starting.");
            bool goodLcd = CheckLcdVersion();
            if ((m_updateTh.ErrFlag == false) && (goodLcd == false))
            {
                m_updateLog.Add("LcdSegment.UpdateNeeded()" + ", LCD and Keyboard need updating.");
                m_needsUpdate = true;
            }
            else if (m_updateTh.ErrFlag == false)
            {
                m_updateLog.Add("LcdSegment.UpdateNeeded()" + ", LCD and Keyboard verified.");
            }
            TkForm.IncProgressBarUpdate(1);
            m_updateLog.Add("LcdSegment.UpdateNeeded()" + ", ending.");
            return m_needsUpdate;
        }

        /// <summary>
        /// Returns true only when the terminal input after the functional test contains
        /// VersionLCDKey or, failing that, VersionLCDKeyC. A missing key returns false without
        /// setting ErrFlag. A failed command returns false and does set it.
        /// </summary>
        public bool CheckLcdVersion()
        {
            m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", starting.");
            string reply = m_updateTh.SendWaitForReply("cd /mnt/cr", "cr#", true, 2, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", Error changing directory.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // The script is sourced with a leading dot, so anything it exports stays in the
            // current shell for the commands that follow.
            reply = m_updateTh.SendWaitForReply(". ./export_path.sh", "cr#", true, 1, 2);
            if (reply == null)
            {
                m_updateTh.ErrFlag = true;
                m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", Error exporting path.");
                return false;
            }
            reply = m_updateTh.SendWaitForReply("./functest.out -x 3", "cr#", true, 3, 2);
            if (reply == null)
            {
                m_updateTh.ErrFlag = true;
                m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", Error calling functest.");
                return false;
            }
            // The whole captured terminal input is logged with CRLF pairs turned into spaces, so
            // one log entry holds it.
            reply = m_updateTh.Term.InputToString();
            reply = reply.Replace("\r\n", " ");
            m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", " + (reply == null ? "null" : reply) + "\r\n");
            // Both searches run over the same captured input that the functional test produced.
            reply = m_updateTh.Term.SearchInput(TkForm.QmodConfig.VersionLCDKey, true);
            if (reply == null)
            {
                reply = m_updateTh.Term.SearchInput(TkForm.QmodConfig.VersionLCDKeyC, true);
            }
            m_updateLog.Add("LcdSegment.CheckLcdVersion()" + ", ending.");
            return (reply != null);
        }

        /// <summary>
        /// Leaves the update program in /dev/shm with execute permission, ready for CopyToNand to
        /// run it by its relative path.
        /// </summary>
        public override bool TftpFiles()
        {
            m_updateLog.Add("LcdSegment.TftpFiles()" + ", starting.");
            string reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.TftpFiles()" + ", Error changing folders.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // Fetches the file named by FilenameLCDKey from the host at LocalAddr, which is this
            // machine's address on the device link.
            string command = "tftp -g -r " + TkForm.QmodConfig.FilenameLCDKey +
                " " + m_updateTh.LocalAddr.ToString();
            reply = m_updateTh.SendWaitForReply(command, "shm#", true, 20, 2);
            // The progress bar advances after the transfer whether or not it got a reply.
            TkForm.IncProgressBarUpdate(1);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.TftpFiles()" + ", Error transferring LCD file.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            reply = m_updateTh.SendWaitForReply(
                "chmod 755 " + TkForm.QmodConfig.FilenameLCDKey, "shm#", true, 2, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.TftpFiles()" + ", Error doing chmod.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            m_updateLog.Add("LcdSegment.TftpFiles()" + ", transferred LCD file. Ending.");
            return true;
        }

        /// <summary>
        /// The order matters. The watchdog is stopped and the encoder killed before the update
        /// program runs, followed by a 200 ms pause. After that the shell moves to /dev/shm, where
        /// TftpFiles left the program. Any failed preparation command ends the method with ErrFlag
        /// set.
        /// </summary>
        public override bool CopyToNand()
        {
            m_updateLog.Add("LcdSegment.CopyToNand()" + ", starting.");
            string reply = m_updateTh.SendWaitForReply("cd /mnt/cr", "cr#", true, 2, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", Error changing directory.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            reply = m_updateTh.SendWaitForReply(". ./export_path.sh", "cr#", true, 5, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", Error exporting path.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // Waits only for a bare "#", which matches whatever directory the prompt shows.
            reply = m_updateTh.SendWaitForReply("./WrSPI.out 0 14 14", "#", true, 5, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", Error stopping Watchdog.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            m_updateLog.Add("LcdSegment.CopyToNand()" + ", stopped Watchdog");
            reply = m_updateTh.SendWaitForReply("killall cr_encoder.out", "#", true, 5, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", Error stopping encoder.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            m_updateLog.Add("LcdSegment.CopyToNand()" + ", stopped Encoder");
            Thread.Sleep(200);
            reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, 2);
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", Error changing folders.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            TkForm.IncProgressBarUpdate(1);
            // Runs the program at a raised scheduling priority (nice -n -10).
            string command = "nice -n -10 ./" + TkForm.QmodConfig.FilenameLCDKey;
            // Over the network, the program is run up to three times. Each attempt is judged by
            // whether "updated" or "verified" appears in the terminal input, not by the prompt
            // reply. The loop stops at the first hit and pauses 100 ms before retrying.
            if (m_updateTh.TargetAddr.ToString() != LanInfo.USB_TARGET_ADDR)
            {
                int tries;
                for (tries = 0; tries < 3; tries++)
                {
                    reply = m_updateTh.SendWaitForReply(command, "shm#", true, 70, 1);
                    m_updateLog.Add("LcdSegment.CopyToNand()" + ", cmd response " + (reply == null ? "null" : reply));
                    reply = m_updateTh.Term.SearchInput("updated", true);
                    if (reply == null)
                    {
                        reply = m_updateTh.Term.SearchInput("verified", true);
                    }
                    m_updateLog.Add("LcdSegment.CopyToNand()" + ", " + TkForm.QmodConfig.FilenameLCDKey + " " +
                        (reply == null ? "null" : reply));
                    if (reply != null)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
            else
            {   // USB cable connected
                // Over USB the program is sent without waiting for a reply. The code then sleeps a
                // fixed 70 seconds, closes the client and reconnects with ConnectToDevice(3). A
                // successful reconnect is treated as success, and reply is set to "updated".
                m_updateTh.Term.ResetInput();
                m_updateTh.Term.SendResponse(command, true);
                Thread.Sleep(70000);
                m_updateTh.Term.CloseClient();
                if (!m_updateTh.ConnectToDevice(3))
                {
                    m_updateLog.Add("LcdSegment.CopyToNand()" + ", Could not re-open Terminal connection.");
                        reply = null;
                }
                else
                {
                    reply = "updated";
                }
            }
            // Here reply is null after three unsuccessful network attempts or after a failed USB
            // reconnect.
            if (reply == null)
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", LCD update failed.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // The log wording follows whichever word was found. The USB path always logs
            // "updated".
            if (reply.Contains("verified"))
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", LCD verified successfully.");
            }
            else
            {
                m_updateLog.Add("LcdSegment.CopyToNand()" + ", LCD updated successfully.");
            }
            TkForm.IncProgressBarUpdate(1);
            m_updateLog.Add("LcdSegment.CopyToNand()" + ", ending.");
            return true;
        }

        #endregion // Public Methods

    }
}
