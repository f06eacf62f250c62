/*
 * Runs serial port jobs on the thread pool and reports their completion through a Windows Forms
 * timer. Start and StartUnitInfo create jobs, each first waiting briefly for any job already on
 * the same port to leave m_serialThreads, and then list them there. A timer tick every 100 ms
 * removes finished jobs and calls ThreadFinished, except that discovery jobs are reported
 * together: only when the last GET_UNIT_INFO job is removed does GetUnitInfo filter and number the
 * units and the handler fire once. m_lockObj guards m_serialThreads and m_unitList. The waits pump
 * messages with DoEvents, which lets timer ticks remove finished jobs while a caller waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace NorteRex
{
    public class SerialThreadMgr
    {
        /// <summary>
        /// Jobs started and not yet collected by the timer; a job listed here marks its port as
        /// busy.
        /// </summary>
        private List<SerialThread> m_serialThreads;
        private string[] m_serialPortNames;
        /// <summary>
        /// Cleared and refilled by StartUnitInfo, then replaced by the filtered list from
        /// GetUnitInfo.
        /// </summary>
        private List<UnitInfo> m_unitList;
        private Object m_lockObj;
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread whose message loop runs it, so
        /// ThreadFinished handlers run there and ticks only happen while messages are pumped.
        /// </summary>
        private System.Windows.Forms.Timer m_timerSerialMgr;
        private EventHandler m_threadFinishedHandler = null;

        public List<UnitInfo> UnitList
        {
            get { return m_unitList; }
        }

        /// <summary>
        /// Called with a ThreadResult as sender and null event args; timerSerialMgr_Tick decides
        /// when.
        /// </summary>
        public EventHandler ThreadFinished
        {
            get { return m_threadFinishedHandler; }
            set { m_threadFinishedHandler = value; }
        }

        public SerialThreadMgr()
        {
            m_unitList = new List<UnitInfo>();
            m_serialThreads = new List<SerialThread>();
            m_lockObj = new Object();
            m_timerSerialMgr = new System.Windows.Forms.Timer();
            m_timerSerialMgr.Interval = 100;
            m_timerSerialMgr.Tick += new EventHandler(timerSerialMgr_Tick);
            m_timerSerialMgr.Enabled = true;
        }

        /// <summary>
        /// Starts one job for the sequence on unitInfo's port and returns true once it is queued
        /// and listed. SEND_CMD needs exactly one argument, the command text; SEND_CH_MAP ignores
        /// args; CHANGE_CH_MAP needs seven. Any other sequence, wrong arguments, a port still busy
        /// after the wait, or any exception gives false with nothing listed.
        /// </summary>
        public bool Start(SerialSequence serialSeq, UnitInfo unitInfo, string[] args)
        {
            bool okToStart = false;

            try
            {
                bool serialPortFree = false;

                SerialThread serialTh = null;

                // Wait for at most 300ms for serial port to be freed up
                for (int i = 0; i < 3; ++i)
                {
                    // A busy try sleeps 100 ms and pumps messages so a tick can remove a finished
                    // job before the next check; after three busy tries serialPortFree stays
                    // false.
                    List<SerialThread> finds = null;
                    lock (m_lockObj)
                    {
                        finds = m_serialThreads.FindAll(delegate(SerialThread x)
                        {
                            return (x.PortName.CompareTo(unitInfo.PortName) == 0);
                        });
                    }
                    if (finds != null && finds.Count > 0)
                    {
                        Thread.Sleep(100);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    else
                    {
                        serialPortFree = true;
                        break;
                    }
                }

                // if serial port is free, create a thread
                if (serialPortFree)
                {
                    switch (serialSeq)
                    {
                        case SerialSequence.SEND_CMD:
                        {
                            if (args != null && args.Length == 1)
                                serialTh = new SerialSendCmdThread(unitInfo, args[0], true);
                            break;
                        }
                        case SerialSequence.SEND_CH_MAP:
                        {
                            serialTh = new SerialSendChMapThread(unitInfo);
                            break;
                        }
                        case SerialSequence.CHANGE_CH_MAP:
                        {
                            // Expected args: mode, address, port, program, channel, name, then the
                            // operation (add, modify or delete).
                            if (args == null || args.Length != 7)
                                return false;

                            // Fields are copied as given, without the conversions the parsers
                            // apply.
                            QipdChannel qCh = new QipdChannel();
                            qCh.TcpMode = args[0];
                            qCh.IpAddress = args[1];
                            qCh.Port = args[2];
                            qCh.Program = args[3];
                            qCh.Channel = args[4];
                            qCh.ChName = args[5];
                            string op = args[6];
                            serialTh = new SerialChangeChMapThread(unitInfo, qCh, op);
                            break;
                        }
                    }

                    if (serialTh != null)
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(serialTh.Start));
                        lock (m_lockObj)
                        {
                            // Listing the job marks its port busy for later calls and lets the
                            // timer report it once Finished is true.
                            m_serialThreads.Add(serialTh);
                        }
                        okToStart = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return okToStart;
        }

        /// <summary>
        /// Starts a discovery job on each named port and rebuilds the unit list. If earlier
        /// discovery jobs are still listed when WaitForUnitInfo gives up, the call does nothing. A
        /// port still busy after three 100 ms waits gets no UnitInfo and no job this round.
        /// </summary>
        public void StartUnitInfo(string[] portNames)
        {
            // wait for all other get unit info sequence to be finished
            if (!WaitForUnitInfo(SerialSequence.GET_UNIT_INFO))
                return;

            try
            {
                // The lock is held across the waits. When this runs on the UI thread, DoEvents can
                // run a timer tick on the same thread, and because a C# lock is reentrant for its
                // owning thread, that tick can still enter and remove finished jobs.
                lock (m_lockObj)
                {
                    m_unitList.Clear();

                    m_serialPortNames = portNames;

                    foreach (string portName in portNames)
                    {
                        // Wait for at most 300ms for serial port to be freed up
                        for (int i = 0; i < 3; ++i)
                        {
                            List<SerialThread> finds;
                            finds = m_serialThreads.FindAll(delegate(SerialThread x)
                            {
                                return (x.PortName.CompareTo(portName) == 0);
                            });
                            if (finds != null && finds.Count > 0)
                            {
                                Thread.Sleep(100);
                                System.Windows.Forms.Application.DoEvents();
                            }
                            else
                            {
                                // The UnitInfo is listed before its job is queued, and the same
                                // object is handed to the job, which GetUnitInfo later reads.
                                UnitInfo unitInfo = new UnitInfo(portName);
                                m_unitList.Add(unitInfo);
                                SerialInfoThread serialInfoTh = new SerialInfoThread(portName, unitInfo);
                                m_serialThreads.Add(serialInfoTh);
                                ThreadPool.QueueUserWorkItem(new WaitCallback(serialInfoTh.Start));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Polls up to five times, 50 ms apart with messages pumped, until no job of seq is listed;
        /// returns true as soon as none remain and false if some are still there after the fifth
        /// check, about 250 ms later.
        /// </summary>
        private bool WaitForUnitInfo(SerialSequence seq)
        {
            bool waitDone = false;

            List<SerialThread> finds = null;

            for (int i = 0; i < 5; ++i)
            {
                lock (m_lockObj)
                {
                    finds = m_serialThreads.FindAll(delegate(SerialThread x)
                    {
                        return (x.Sequence == seq);
                    });
                }

                if ((finds.Count == 0))
                {
                    waitDone = true;
                    break;
                }
                Thread.Sleep(50);
                Application.DoEvents();
            }
            return waitDone;
        }

        /// <summary>
        /// Each tick collects at most one finished job, so jobs that finish together are reported
        /// over successive ticks. The ThreadResult is built before removal, and the remaining jobs
        /// of the same sequence are counted after it.
        /// </summary>
        private void timerSerialMgr_Tick(object sender, EventArgs e)
        {
            SerialThread serialTh = null;
            ThreadResult thResult = null;

            List<SerialThread> finds = null;

            lock (m_lockObj)
            {
                serialTh = m_serialThreads.Find(delegate(SerialThread x)
                {
                    return x.Finished;
                });

                // no serial thread has finished yet
                if (serialTh == null)
                {
                    return;
                }

                thResult = new ThreadResult(serialTh.Sequence, serialTh.CurrentUnitInfo, serialTh.ErrFlag);
                m_serialThreads.Remove(serialTh);
                finds = m_serialThreads.FindAll(delegate(SerialThread x)
                {
                    return (x.Sequence == serialTh.Sequence);
                });
            }

            // A GET_UNIT_INFO job is reported only if it was the last of its sequence; earlier
            // ones are removed silently, and the handler gets the last one's result after the unit
            // list is rebuilt. The handler runs outside the lock.
            if ((finds != null && finds.Count == 0) && serialTh.Sequence == SerialSequence.GET_UNIT_INFO)
            {
                // all get unit info threads are finished
                GetUnitInfo();
                if (m_threadFinishedHandler != null)
                {
                    m_threadFinishedHandler.Invoke(thResult, null);
                }
            }
            else if (serialTh.Sequence != SerialSequence.GET_UNIT_INFO)
            {
                // other sequences report each finished thread
                if (m_threadFinishedHandler != null)
                {
                    m_threadFinishedHandler.Invoke(thResult, null);
                }
            }
        }

        /// <summary>
        /// Keeps units that have a MAC address or are in bootloader mode and belong to one of the
        /// five device types handled, numbering each group from 0 in list order. Tuners are
        /// numbered per model family, so tuners of models ATSC_4K, another model, then ATSC_4K get
        /// 0, 0 and 1.
        /// </summary>
        private void GetUnitInfo()
        {
            // Classify units by device type.
            List<UnitInfo> sortedList = new List<UnitInfo>();
            int tunerIndex = 0;
            int dxlIndex = 0;
            int qipdIndex = 0;
            int ipsdi4iIndex = 0;
            int icc1tcIndex = 0;
            // Classify units by model type.
            int tunerATSC4KIndex = 0;
            int tunerATSC4KSDIIndex = 0;
            int tunerATSCMiniIndex = 0;

            lock (m_lockObj)
			{
                for (int i = 0; i < m_unitList.Count; ++i)
                {
                    UnitInfo u = m_unitList.ElementAt(i);

                    // Add device to list only if the MAC address has been obtained.
                    if (u.MacAddress != null || u.BootloaderMode)
                    {
                        switch (u.Device)
                        {
                            case DeviceType.TUNER:
                            {
                                if (u.Model == ModelType.ATSC_4K)
                                {
                                    u.Index = tunerATSC4KIndex++;
                                }
                                else if (u.Model == ModelType.ATSC_SDI_4I ||
                                            u.Model == ModelType.ATSC_SDI_4I_ASI)
                                {
                                    u.Index = tunerATSC4KSDIIndex++;
                                }
                                else if (u.Model == ModelType.ATSC_MINI)
                                {
                                    u.Index = tunerATSCMiniIndex++;
                                }
                                else
                                {
                                    u.Index = tunerIndex++;
                                }
                                sortedList.Add(u);
                                break;
                            }
                            case DeviceType.DXL:
                            {
                                u.Index = dxlIndex++;
                                sortedList.Add(u);
                                break;
                            }
                            case DeviceType.QIPD:
                            {
                                u.Index = qipdIndex++;
                                sortedList.Add(u);
                                break;
                            }
                            case DeviceType.IPSDI4I:
                            {
                                u.Index = ipsdi4iIndex++;
                                sortedList.Add(u);
                                break;
                            }
                            case DeviceType.ICC1TC:
                            {
                                u.Index = icc1tcIndex++;
                                sortedList.Add(u);
                                break;
                            }
                        }
                    }
                }

                // The list is replaced, not edited, so a list taken earlier from UnitList keeps
                // its old contents.
                m_unitList = sortedList;
            }
        }

        /// <summary>
        /// True while any listed job uses portName, including finished jobs the timer has not yet
        /// removed; an exception during the search leaves the result false.
        /// </summary>
        public bool PortInUse(string portName)
        {
            List<SerialThread> finds = null;
            try
            {
                finds = m_serialThreads.FindAll(delegate(SerialThread x)
                {
                    return (x.PortName.CompareTo(portName) == 0);
                });
            }
            catch
            {
            }

            return (finds != null && finds.Count > 0);
        }

        /// <summary>
        /// Searches units from the last discovery round for an exact MacString match; returns null
        /// when none matches or the search throws.
        /// </summary>
        public UnitInfo FindUnitWithMacAddress(string macAddr)
        {
            UnitInfo result = null;
            try
            {
                result = m_unitList.Find(delegate(UnitInfo x)
                {
                    return (x.MacString().CompareTo(macAddr) == 0);
                });
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Counts listed jobs of seq, including finished ones the timer has not yet removed;
        /// returns 0 if the search throws.
        /// </summary>
        public int ThreadSequenceCt(SerialSequence seq)
        {
            List<SerialThread> threads = null;
            try
            {
                threads = m_serialThreads.FindAll(delegate(SerialThread x)
                {
                    return (x.Sequence == seq);
                });
            }
            catch
            {
            }

            if (threads == null)
                return 0;
            else
                return threads.Count;
        }
        /// <summary>
        /// Closes each job's port and forgets all jobs, so no ThreadFinished call follows for them;
        /// the timer keeps running and later calls find every port free.
        /// </summary>
        public void Stop()
        {
            lock (m_lockObj)
            {
                if (m_serialThreads.Count > 0)
                {
                    foreach (SerialThread thread in m_serialThreads)
                    {
                        if (thread != null)
                            thread.ClosePort();
                    }

                    m_serialThreads.Clear();
                }
            }
        }
    }
}
