using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// Runs terminal sequences on pool threads. Results are reported on the UI thread through
    /// ThreadFinished.
    /// </summary>
    public class TermThreadMgr
    {
        private List<TermThread> m_termThreads;
        private Object m_lockObj;
        private System.Windows.Forms.Timer m_timerTermMgr;
        private EventHandler m_threadFinishedHandler = null;

        public EventHandler ThreadFinished
        {
            get { return m_threadFinishedHandler; }
            set { m_threadFinishedHandler = value; }
        }

        public TermThreadMgr()
        {
            m_termThreads = new List<TermThread>();
            m_lockObj = new Object();
            // A Forms timer ticks on the thread that owns the message loop, so ThreadFinished
            // handlers run there and may touch controls.
            m_timerTermMgr = new System.Windows.Forms.Timer();
            m_timerTermMgr.Interval = 100;
            m_timerTermMgr.Tick += new EventHandler(timerTermMgr_Tick);
            m_timerTermMgr.Enabled = true;
        }

        public bool Start(TermSequence termSeq, IPAddress localAddr, UnitInfo unitInfo)
        {
            return Start(termSeq, localAddr, unitInfo, null);
        }

        /// <summary>
        /// Returns false when the args don't fit the sequence, or the sequence is no single-unit
        /// job.
        /// </summary>
        public bool Start(TermSequence termSeq, IPAddress localAddr, UnitInfo unitInfo, string[] args)
        {
            TermThread termTh = null;
            switch (termSeq)
            {
                case TermSequence.DO_UPDATE:
                    // "T" marks the first unit of a batch, which starts a new update log.
                    if (args != null && args.Length == 1)
                        termTh = new UpdateThread(localAddr, unitInfo, args[0] == "T");
                    break;
                case TermSequence.GET_DBG_FILE:
                    termTh = new DbgPkgThread(localAddr, unitInfo);
                    break;
                case TermSequence.CREATE_CLONE_FILE:
                case TermSequence.READ_CLONE_FILE:
                case TermSequence.CREATE_DBG_CLONE_FILE:
                case TermSequence.SEND_CLONE_FILE:
                    // For SEND_CLONE_FILE, "T" leaves the unit's IP settings as they are.
                    termTh = new CloneThread(localAddr, unitInfo, termSeq, args != null && args[0] == "T");
                    break;
                case TermSequence.SEND_CMD:
                    if (args != null && args.Length == 1)
                        termTh = new TermSendCmdThread(unitInfo, args[0], true);
                    break;
                case TermSequence.SEND_CH_MAP:
                    termTh = new TermSendChMapThread(unitInfo);
                    break;
                case TermSequence.CHANGE_CH_MAP:
                {
                    // Expected args: mode, address, port, program, channel, name, then the
                    // operation ("add", "modify" or "delete").
                    if (args == null || args.Length != 7)
                        return false;

                    QipdChannel qCh = new QipdChannel();
                    qCh.TcpMode = args[0];
                    qCh.IpAddress = args[1];
                    qCh.Port = args[2];
                    qCh.Program = args[3];
                    qCh.Channel = args[4];
                    qCh.ChName = args[5];
                    termTh = new TermChangeChMapThread(unitInfo, qCh, args[6]);
                    break;
                }
            }
            if (termTh == null)
                return false;

            lock (m_lockObj)
            {
                m_termThreads.Add(termTh);
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(termTh.Start));
            return true;
        }

        /// <summary>
        /// Starts the lookup of seq for each unit of its kind in units whose details are not read
        /// yet and that no thread is reading now.
        /// </summary>
        public void StartUnitInfo(TermSequence termSeq, IPAddress localAddr, List<UnitInfo> units)
        {
            lock (m_lockObj)
            {
                foreach (UnitInfo unitInfo in units)
                {
                    if (unitInfo.LookupDone || m_termThreads.Exists(x => x.CurrentUnitInfo == unitInfo))
                        continue;

                    TermThread termTh = CreateInfoThread(termSeq, localAddr, unitInfo);
                    if (termTh != null)
                    {
                        m_termThreads.Add(termTh);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(termTh.Start));
                    }
                }
            }
        }

        /// <summary>
        /// The lookup class of seq when the unit is of the kind its unit tab lists, else null.
        /// </summary>
        private TermThread CreateInfoThread(TermSequence termSeq, IPAddress localAddr, UnitInfo u)
        {
            bool tuner = (u.Device == DeviceType.TUNER);
            bool match = false;
            switch (termSeq)
            {
                case TermSequence.GET_QMOD_INFO:
                    match = (u.Device == DeviceType.QMOD); break;
                case TermSequence.GET_TUNER_INFO:
                    match = tuner && u.Model != ModelType.ATSC_4K && u.Model != ModelType.ATSC_SDI_4I
                        && u.Model != ModelType.ATSC_SDI_4I_ASI && u.Model != ModelType.ATSC_MINI; break;
                case TermSequence.GET_DXL_INFO:
                    match = (u.Device == DeviceType.DXL); break;
                case TermSequence.GET_QIPD_INFO:
                    match = (u.Device == DeviceType.QIPD); break;
                case TermSequence.GET_ATSC4K_INFO:
                    match = tuner && u.Model == ModelType.ATSC_4K; break;
                case TermSequence.GET_ATSCSDI4I_INFO:
                    match = tuner && (u.Model == ModelType.ATSC_SDI_4I || u.Model == ModelType.ATSC_SDI_4I_ASI); break;
                case TermSequence.GET_IPSDI4I_INFO:
                    match = (u.Device == DeviceType.IPSDI4I); break;
                case TermSequence.GET_ICC1TC_INFO:
                    match = (u.Device == DeviceType.ICC1TC); break;
                case TermSequence.GET_ATSCMINI_INFO:
                    match = tuner && u.Model == ModelType.ATSC_MINI; break;
                case TermSequence.GET_DX_INFO:
                    match = (u.Device == DeviceType.DX); break;
            }
            if (!match)
                return null;
            if (termSeq == TermSequence.GET_QMOD_INFO)
                return new QmodInfoThread(localAddr, u);
            if (termSeq == TermSequence.GET_TUNER_INFO)
                return new TunerInfoThread(localAddr, u);
            if (termSeq == TermSequence.GET_DX_INFO)
                return new DxInfoThread(localAddr, u);
            return new AppBlInfoThread(localAddr, u, termSeq);
        }

        /// <summary>
        /// Handles at most one finished thread per 100 ms tick. A lookup is reported once, when
        /// the last thread of its sequence is gone.
        /// </summary>
        private void timerTermMgr_Tick(object sender, EventArgs e)
        {
            TermThread termTh = null;
            ThreadResult thResult = null;
            bool lastOfSeq = false;

            lock (m_lockObj)
            {
                termTh = m_termThreads.Find(x => x.Finished);
                if (termTh == null)
                    return;

                thResult = new ThreadResult(termTh.Sequence, termTh.CurrentUnitInfo, termTh.ErrFlag);
                m_termThreads.Remove(termTh);
                lastOfSeq = !m_termThreads.Exists(x => x.Sequence == termTh.Sequence);
            }

            bool lookup = (termTh.Sequence >= TermSequence.GET_QMOD_INFO && termTh.Sequence <= TermSequence.GET_DX_INFO);
            if ((lastOfSeq || !lookup) && m_threadFinishedHandler != null)
            {
                // The sender is the ThreadResult and the EventArgs is null.
                m_threadFinishedHandler.Invoke(thResult, null);
            }
        }

        /// <summary>
        /// Asks every running thread of seq (ANY: all) to stop at its next check.
        /// </summary>
        public void Cancel(TermSequence termSeq)
        {
            lock (m_lockObj)
            {
                foreach (TermThread termTh in m_termThreads)
                {
                    if (termSeq == TermSequence.ANY || termTh.Sequence == termSeq)
                        termTh.Cancel();
                }
            }
        }

        /// <summary>
        /// Closes the sessions of seq (ANY: all) and forgets those threads, so none of them is
        /// reported through ThreadFinished.
        /// </summary>
        public void Stop(TermSequence termSeq)
        {
            lock (m_lockObj)
            {
                foreach (TermThread termTh in m_termThreads)
                {
                    if (termSeq == TermSequence.ANY || termTh.Sequence == termSeq)
                        termTh.StopTerminal();
                }
                m_termThreads.RemoveAll(x => termSeq == TermSequence.ANY || x.Sequence == termSeq);
            }
        }
    }
}
