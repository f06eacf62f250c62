/*
 * Queries a unit over a terminal connection on port 23 for the firmware versions of four decoders
 * and stores each one in a UnitInfo version slot. DoSequence connects once. For each of the
 * commands >DV1 to >DV4 it clears the input, sends the command, waits for a "<" reply and takes
 * the first digits.digits number from the reply text.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace NorteRex {
    // Class for obtaining decoder versions using Telnet
    public class DecoderVersionThread : TermThread {
        public DecoderVersionThread(IPAddress localAddr, UnitInfo unitInfo)
            : base(23, localAddr, unitInfo, TermSequence.GET_DEC_VERSIONS) { }

        /// <summary>
        /// Once connected, m_errFlag is never set. A decoder that doesn't answer leaves its slot
        /// unchanged, while a reply with no version number sets the slot to the empty string.
        /// </summary>
        protected override void DoSequence() {
            Application.DoEvents();
            Thread.Sleep(1000);
            // The loop body runs once. It makes a single connect attempt, which is skipped if
            // cancelled, and closes the client when the attempt fails.
            for (int i = 0; i < 1; i++) {
                if (m_cancelFlag || m_term.Connect())
                    break;
                else if (m_term != null) 
                    m_term.CloseClient();
            }
            if (m_term.IsOpenConnection() == false || m_cancelFlag) {
                m_errFlag = true;
                return;
            }

            // Get firmware version for decoder one
            m_term.ResetInput();
            // Calling ResetInput just before each send keeps earlier replies out of InputToString.
            m_term.SendResponse(">DV1", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                // The first digits.digits run wins, so reply text such as "V2.15b" yields "2.15".
                Match match = Regex.Match(txt, @"(\d+\.\d+)");
                if (match.Success) {
                    string res = match.Groups[1].Captures[0].Value.Trim();
                    // Slots are not in decoder order: >DV1 goes to slot 2, >DV2 to 3, >DV3 to 5
                    // and >DV4 to 4.
                    m_unitInfo.SetVersion(2, res);
                }
                else
                    m_unitInfo.SetVersion(2, "");
            }

            // Get firmware version for decoder two
            m_term.ResetInput();
            m_term.SendResponse(">DV2", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"(\d+\.\d+)");
                if (match.Success) {
                    string res = match.Groups[1].Captures[0].Value.Trim();
                    m_unitInfo.SetVersion(3, res);
                }
                else
                    m_unitInfo.SetVersion(3, "");
            }

            // Get firmware version for decoder three
            m_term.ResetInput();
            m_term.SendResponse(">DV3", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"(\d+\.\d+)");
                if (match.Success) {
                    string res = match.Groups[1].Captures[0].Value.Trim();
                    m_unitInfo.SetVersion(5, res);
                }
                else
                    m_unitInfo.SetVersion(5, "");
            }

            // Get firmware version for decoder four
            m_term.ResetInput();
            m_term.SendResponse(">DV4", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"(\d+\.\d+)");
                if (match.Success) {
                    string res = match.Groups[1].Captures[0].Value.Trim();
                    m_unitInfo.SetVersion(4, res);
                }
                else
                    m_unitInfo.SetVersion(4, "");
            }

        }
    }
}
