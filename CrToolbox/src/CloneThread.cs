using System;
using System.Net;

namespace NorteRex
{
    /// <summary>
    /// Moves a QMOD clone file (custom reset data) between the unit and the PC's TFTP folder over
    /// the unit's Linux shell. CREATE_CLONE_FILE and CREATE_DBG_CLONE_FILE have the unit write
    /// custom_reset.clo from its settings and upload it, READ_CLONE_FILE uploads the one the unit
    /// keeps in /mnt/aux, and SEND_CLONE_FILE fetches custom_reset.clo and has the unit take it.
    /// </summary>
    public class CloneThread : TermThread
    {
        private bool m_omitIp;

        public CloneThread(IPAddress localAddr, UnitInfo unitInfo, TermSequence seq, bool omitIp)
            : base(TERMINAL_BACKDOOR_PORT, localAddr, unitInfo, seq)
        {
            m_omitIp = omitIp;
        }

        protected override void DoSequence()
        {
            if (!ConnectToDevice(2))
            {
                m_errFlag = true;
                return;
            }

            string pcAddr = m_localAddr.ToString();
            string reply = null;
            if (m_termSeq == TermSequence.READ_CLONE_FILE)
                reply = SendWaitForReply("cd /mnt/aux", "aux#", true, 3, 2);
            else
                reply = SendWaitForReply("cd /dev/shm", "shm#", true, 3, 2);

            if (reply != null && m_termSeq == TermSequence.SEND_CLONE_FILE)
            {
                reply = SendVerifyReply("tftp -g -r custom_reset.clo " + pcAddr, "tftp:", true, 10, 2);
                // -n keeps the unit's own IP settings
                if (reply != null)
                    reply = SendVerifyReply("/mnt/cr/clone.out -w custom_reset.clo" + (m_omitIp ? " -n" : ""),
                        "clone.out:", true, 10, 2);
            }
            else if (reply != null)
            {
                if (m_termSeq != TermSequence.READ_CLONE_FILE)
                    reply = SendVerifyReply("/mnt/cr/clone.out -c custom_reset.clo", "clone.out:", true, 10, 2);
                if (reply != null)
                    reply = SendVerifyReply("tftp -p -l custom_reset.clo " + pcAddr, "tftp:", true, 10, 2);
            }
            m_errFlag = (reply == null);
        }
    }
}
