using System;
using System.Net;

namespace NorteRex
{
    /// <summary>
    /// Base for one Telnet/TCP job: a subclass overrides DoSequence, and Start runs it once, sets
    /// ErrFlag on any exception, closes the session and always sets Finished afterwards.
    /// </summary>
    public abstract class TermThread
    {
        // Port of the unit's Linux shell
        public const int TERMINAL_BACKDOOR_PORT = 27028;

        protected TermComm m_term = null;
        protected int m_termPort;
        protected IPAddress m_localAddr;
        protected IPAddress m_targetAddr;
        protected UnitInfo m_unitInfo = null;
        protected TermSequence m_termSeq;
        protected bool m_errFlag = false;
        protected bool m_cancelFlag = false;
        protected bool m_finished = false;

        public bool ErrFlag { get { return m_errFlag; } set { m_errFlag = value; } }
        public bool CancelFlag { get { return m_cancelFlag; } set { m_cancelFlag = value; } }
        public UnitInfo CurrentUnitInfo { get { return m_unitInfo; } }
        public TermSequence Sequence { get { return m_termSeq; } }
        public bool Finished { get { return m_finished; } }
        public IPAddress LocalAddr { get { return m_localAddr; } }
        public IPAddress TargetAddr { get { return m_targetAddr; } }
        public TermComm Term { get { return m_term; } }

        public TermThread(int termPort, IPAddress localAddr, UnitInfo unitInfo, TermSequence termSeq)
        {
            m_termPort = termPort;
            m_localAddr = localAddr;
            m_unitInfo = unitInfo;
            m_targetAddr = unitInfo.IpAddress;
            m_termSeq = termSeq;
            CreateTerminal();
        }

        public void Start()
        {
            try
            {
                DoSequence();
            }
            catch (Exception)
            {
                m_errFlag = true;
            }
            finally
            {
                m_term.CloseClient();
                m_finished = true;
            }
        }
        public void Start(object notUsed)
        {
            Start();
        }

        /// <summary>
        /// A cancel is also an error, so a job that checks only ErrFlag between its steps stops
        /// there; CancelFlag tells the two apart at its end.
        /// </summary>
        public void Cancel()
        {
            m_cancelFlag = true;
            m_errFlag = true;
        }

        protected virtual void DoSequence()
        {
        }

        /// <summary>
        /// A new session on m_termPort; it connects on the next Connect.
        /// </summary>
        protected void CreateTerminal()
        {
            m_term = new TermComm(m_targetAddr, m_termPort);
        }

        public void StopTerminal()
        {
            m_term.CloseClient();
        }

        /// <summary>
        /// Opens the Linux shell, which greets a new session with its prompt. A failed try does
        /// not set ErrFlag, so callers can keep trying while a unit restarts. A cancel does not
        /// cut the tries short; the job reads its ErrFlag after them.
        /// </summary>
        public bool ConnectToDevice(int tries)
        {
            for (int i = 0; i < tries; i++)
            {
                if (m_term.Connect() && m_term.WaitForString("#", true, 3) != null)
                    return true;
                m_term.CloseClient();
            }
            return false;
        }

        public bool ConnectToDevice(SessionType sessionType)
        {
            bool ok = (sessionType == SessionType.STYPE_LINUX) ? ConnectToDevice(1) : m_term.Connect();
            if (!ok)
                m_errFlag = true;
            return ok;
        }

        /// <summary>
        /// Sends cmd and returns the reply once waitFor is in it; null when no try saw it.
        /// </summary>
        public string SendWaitForReply(string cmd, string waitFor, bool caseSensitive, int timeoutSecs, int retries)
        {
            for (int i = 0; i < retries; i++)
            {
                m_term.ResetInput();
                m_term.SendResponse(cmd, true);
                if (m_term.WaitForString(waitFor, caseSensitive, timeoutSecs) != null)
                    return m_term.InputToString();
            }
            return null;
        }

        /// <summary>
        /// Sends cmd and returns the reply once the shell prompt is back; null when no try got the
        /// prompt without errorText in the reply.
        /// </summary>
        public string SendVerifyReply(string cmd, string errorText, bool caseSensitive, int timeoutSecs, int retries)
        {
            for (int i = 0; i < retries; i++)
            {
                string reply = SendWaitForReply(cmd, "#", true, timeoutSecs, 1);
                if (reply != null && m_term.SearchInput(errorText, caseSensitive) == null)
                    return reply;
            }
            return null;
        }
    }
}
