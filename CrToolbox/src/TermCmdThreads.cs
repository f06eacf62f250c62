/*
 * Three TermThread subclasses send commands to a unit on port 23 with a null local address.
 * TermSendCmdThread sends one caller-given command and keeps the cleaned reply, optionally echoing
 * both to form text boxes. TermSendChMapThread uploads the whole QIPD channel map while driving a
 * progress bar. TermChangeChMapThread adds, modifies or deletes one channel and keeps the local
 * ChannelMap in step. The map threads follow one pattern: ResetInput, send, a fixed sleep, then
 * read. An empty reply or one containing "Fail" counts as failure, and >WC is sent last so the
 * unit uses the map.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace NorteRex {
    // Class for sending a command to one or more units via Telnet
    public class TermSendCmdThread : TermThread {
        // Accessor for response string returned from unit(s)
        public string Response {
            get {
                return m_response;
            }
        }

        private string m_cmd = string.Empty;
        private string m_response = string.Empty;
        /// <summary>
        /// When true, the command is echoed to the TX box, the command box is reset to "&gt;" and
        /// the reply is appended to the RX box.
        /// </summary>
        private bool m_printResponse;

        public TermSendCmdThread(UnitInfo unitInfo, string cmd, bool printResponse)
            : base(23, null, unitInfo, TermSequence.SEND_CMD) {
            m_cmd = cmd;
            m_printResponse = printResponse;
        }

        protected override void DoSequence() {
            // An empty command fails before any connection is made.
            if (string.IsNullOrEmpty(m_cmd)) {
                m_errFlag = true;
                return;
            }

            string txt = null;
            TkCtrlId tbTx = TkCtrlId.TB_TX, tbRx = TkCtrlId.TB_RX,
                tbCmd = TkCtrlId.TB_CMD;
            if (m_printResponse)
                TkForm.AppendTextBox(tbTx, m_cmd + "\r\n");
            if (m_printResponse)
                TkForm.SetTextBox(tbCmd, ">");

            // There is a single connect attempt. On failure the client is closed, so the open
            // check below sees no connection.
            for (int i = 0; i < 1; i++) {
                if ( m_term.Connect() )
                    break;
                if (m_term != null) 
                    m_term.CloseClient();
            }
            if (m_term.IsOpenConnection() == false) {
                m_errFlag = true;
                return;
            }

            m_term.ResetInput();
            m_term.SendResponse(m_cmd, true);

            // QIPD units get a fixed 300 ms pause instead of a wait for the "<" prompt. Other
            // devices wait for "<" with a timeout of 1.
            if (m_unitInfo.Device == DeviceType.QIPD) {
                Thread.Sleep(300);
            }
            else {
                txt = m_term.WaitForString("<", true, 1);
                // A timeout sets the error and echoes a bare "<" but does not stop the method.
                // Whatever input arrived is still read and stored as the response.
                if (txt == null) {
                    m_errFlag = true;
                    if (m_printResponse)
                        TkForm.AppendTextBox(tbRx, "<\r\n");
                }
            }

            // Clean up response string
            txt = m_term.InputToString();
            if (m_unitInfo.Device == DeviceType.QMOD) {
                // A QMOD reply that begins with a "Welcome" line loses that line, so
                // "Welcome...\r\nOK" becomes "OK". If no CRLF follows, the text is kept whole.
                if (txt.IndexOf("Welcome", 0) == 0) {
                    int pos = txt.IndexOf("\r\n");
                    if (pos > 0)
                        txt = txt.Substring(pos + 2);
                }
            }
            m_response = txt.Trim();

            if (m_printResponse)
                TkForm.AppendTextBox(tbRx, m_response + "\r\n");
        }
    }

    // Class for sending a command to one or more units via Telnet
    public class TermSendChMapThread : TermThread {
        public TermSendChMapThread(UnitInfo unitInfo)
            : base(23, null, unitInfo, TermSequence.SEND_CH_MAP) { }

        /// <summary>
        /// Uploads the map in three stages: &gt;CC starts a new map, one &gt;AC= per channel adds
        /// the entries, and &gt;WC tells the unit to use it. Every exit after InitProgressBar goes
        /// through FinishProgressBar, so the bar always ends green or red.
        /// </summary>
        protected override void DoSequence() {
            string cmd, resp;
            for (int i = 0; i < 1; i++) {
                if (m_term.Connect())
                    break;
                if (m_term != null)
                    m_term.CloseClient();
            }
            // A connection failure returns before InitProgressBar, so the bar and label are left
            // as they were.
            if (m_term == null || m_term.TcpClient == null || m_term.IsOpenConnection() == false) {
                m_errFlag = true;
                return;
            }

            InitProgressBar();

            // Initiate new map
            m_term.ResetInput();
            cmd = ">CC";
            m_term.SendResponse(cmd, true);
            Thread.Sleep(500);
            resp = m_term.InputToString();
            if (string.IsNullOrEmpty(resp) || resp.Contains("Fail")) {
                m_errFlag = true;
                FinishProgressBar();
                return;
            }

            // Send map to unit one channel at a time
            QipdChannelMap chMap = m_unitInfo.ChannelMap;
            // With an empty map the loop is skipped, so no division by Count happens and only >CC
            // and >WC are sent.
            for (int i = 0; i < chMap.Count; i++) {
                string ch = chMap.GetChannel(i).ToChString();
                m_term.ResetInput();
                cmd = ">AC=" + ch;
                m_term.SendResponse(cmd, true);
                Thread.Sleep(100);
                resp = m_term.InputToString();
                if (string.IsNullOrEmpty(resp) || resp.Contains("Fail")) {
                    m_errFlag = true;
                    FinishProgressBar();
                    return;
                }
                // The channel loop fills the bar only to 90, and FinishProgressBar sets 100 on
                // success. With 3 channels the bar reads 30, 60, then 90.
                int progress = (int)((i + 1) * (90.0 / (float)chMap.Count));
                TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, progress);
            }

            // Tell unit to use the map
            m_term.ResetInput();
            cmd = ">WC";
            m_term.SendResponse(cmd, true);
            Thread.Sleep(500);
            resp = m_term.InputToString();
            if (string.IsNullOrEmpty(resp) || resp.Contains("Fail"))
                m_errFlag = true;

            FinishProgressBar();
        }

        /// <summary>
        /// Resets the bar to a yellow block bar at 1 and labels it with the unit name and
        /// "Running". DoEvents lets the form repaint before the transfers start.
        /// </summary>
        private void InitProgressBar() {
            TkForm.ClearProgressBar(TkCtrlId.PB_QIPD_SEND_TO);
            TkForm.SetProgressBarStyle(TkCtrlId.PB_QIPD_SEND_TO, ProgressBarStyle.Blocks);
            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Yellow);
            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, 1);
            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Yellow);
            TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, " to " + m_unitInfo.Name + " -- Running");
            Application.DoEvents();
        }

        /// <summary>
        /// Reads m_errFlag, so it must run after the last flag change. With no error the bar goes
        /// green at 100 and the label reads "Done". Otherwise the bar turns red at its last value
        /// and the label reads "Failed".
        /// </summary>
        private void FinishProgressBar() {
            string txt = " to " + m_unitInfo.Name;
            if (m_errFlag == false) {
                TkForm.SetProgressBar(TkCtrlId.PB_QIPD_SEND_TO, 100);
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Green);
                txt += " -- Done";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, txt);
            }
            else {
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_SEND_TO, Color.Red);
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_SEND_TO, txt + " -- Failed");
            }
            Application.DoEvents();
        }
    }
    // Class for updating a QIPD channel map on a unit via Telnet
    public class TermChangeChMapThread : TermThread {
        /// <summary>
        /// Holds the channel as supplied by the caller. The map's own matching entry is looked up
        /// separately with FindQipdCh.
        /// </summary>
        private QipdChannel m_qCh;
        private string m_op = string.Empty;

        public TermChangeChMapThread(UnitInfo unitInfo, QipdChannel qCh, string op)
            : base(23, null, unitInfo, TermSequence.CHANGE_CH_MAP) {
            m_qCh = qCh;
            m_op = op;
        }

        protected override void DoSequence() {
            for (int i = 0; i < 1; i++) {
                if (m_term.Connect())
                    break;
                if (m_term != null) 
                    m_term.CloseClient();
            }
            if (m_term.IsOpenConnection() == false) {
                m_errFlag = true;
                return;
            }

            QipdChannelMap chMap = m_unitInfo.ChannelMap;
            // This is the entry already in the local map that matches m_qCh, or null. Modify needs
            // it; delete and add do not.
            QipdChannel qCh = chMap.FindQipdCh(m_qCh);
            string cmd = string.Empty, resp = string.Empty;

            // Always delete a current mapping as it is being changed
            if (m_op != "add") {
                // Modify deletes the existing entry by its stored channel, while delete uses the
                // caller's channel. Modify with no existing entry, or any op other than the three
                // names, fails here before anything is sent.
                if (qCh != null && m_op == "modify")
                    cmd = ">DC=" + qCh.Channel;
                else if (m_op == "delete")
                    cmd = ">DC=" + m_qCh.Channel;
                else {
                    m_errFlag = true;
                    return;
                }
                m_term.ResetInput();
                m_term.SendResponse(cmd, true);
                Thread.Sleep(250);
                resp = m_term.InputToString();
                if (string.IsNullOrEmpty(resp) || resp.Contains("Fail")) {
                    m_errFlag = true;
                    return;
                }
                // The local map changes only after the unit accepts >DC, so a rejected delete
                // leaves it untouched.
                if (m_op == "modify")
                    chMap.DeleteQipdCh(qCh);
                else if (m_op == "delete")
                    chMap.DeleteQipdCh(m_qCh);
            }

            // Add new or updated mapping
            if (m_op == "add" || m_op == "modify") {
                m_term.ResetInput();
                // For modify this re-adds the entry from m_qCh, replacing the deleted one. The
                // local map gets it only if the unit accepts.
                cmd = ">AC=" + m_qCh.ToChString();
                m_term.SendResponse(cmd, true);
                Thread.Sleep(250);
                resp = m_term.InputToString();
                if (string.IsNullOrEmpty(resp) || resp.Contains("Fail")) {
                    m_errFlag = true;
                    return;
                }
                else
                    chMap.AddQipdCh(m_qCh);
            }

            // Always tell unit to use the map
            m_term.ResetInput();
            cmd = ">WC";
            m_term.SendResponse(cmd, true);
            Thread.Sleep(500);
            resp = m_term.InputToString();
            // A >WC failure sets m_errFlag but keeps the local map edits made above.
            if (string.IsNullOrEmpty(resp) || resp.Contains("Fail"))
                m_errFlag = true;
        }
    }
}
