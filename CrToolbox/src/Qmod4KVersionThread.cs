/*
 * Reads a unit's version over a terminal connection and stores it in version slot 2 of the unit
 * info. After a one-second pause it tries one connection and sends ">DV". It then waits for a "<"
 * reply and saves the first dotted number found, or an empty string if none matches.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net;
using System.Management;

namespace NorteRex
{
    public class Qmod4KVersionThread : TermThread
    {
        public Qmod4KVersionThread(
            IPAddress localAddr,
            UnitInfo unitInfo)
            : base(
            23,
            localAddr,
            unitInfo,
            TermSequence.GET_QMOD4K_VERSIONS)
        {
        }

        protected override void DoSequence()
        {
            Application.DoEvents();
            Thread.Sleep(1000);

            // Runs once; break ends it on success or cancellation, and a failed attempt closes the
            // client.
            for (int i = 0; i < 1; i++)
            {
                if (m_cancelFlag || m_term.Connect())
                {
                    break;
                }
                else if (m_term != null)
                {
                    m_term.CloseClient();
                }
            }

            // Stops with the error flag set when the link isn't open or the run was cancelled, so
            // nothing is sent.
            if (m_term.IsOpenConnection() == false || m_cancelFlag == true)
            {
                m_errFlag = true;
                return;
            }

            // Clears earlier input so the text parsed below holds only this command's reply.
            m_term.ResetInput();

            m_term.SendResponse(">DV", true);

            // If no "<" arrives, the stored version is left unchanged.
            if (m_term.WaitForString("<", true, 8) != null)
            {
                string strRes = m_term.InputToString();
                // Takes the first digits-dot-digits run, so a reply such as "V 3.21<" yields
                // "3.21".
                Match match = Regex.Match(strRes, "(\\d+\\.\\d+)");

                if (match.Success == true)
                {
                    string version = match.Groups[1].Captures[0].Value.Trim();
                    m_unitInfo.SetVersion(2, version);
                }
                else
                {
                    m_unitInfo.SetVersion(2, "");
                }
            }
        }
    }
}
