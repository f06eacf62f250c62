using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Threading;

namespace NorteRex {
    // Static class for broadcasting and receiving UDP packets for unit detection
    public static class UdpThreadMgr {
        // Constants and fields for QIPD
        public const int QIPD_THEIR_PORT = 31934;
        public const int QIPD_OUR_PORT = 31933;
        public const string QIPD_BC_CMD = ">US\r\n";

        // Constants and fields for QMOD
        public const int QMOD_THEIR_PORT = 30127;
        public const int QMOD_OUR_PORT = 30128;
        public const string QMOD_BC_CMD = ">us\n";

        // Constants and fields for DX 
        public const int DX_THEIR_PORT = 2728;
        public const int DX_OUR_PORT = 2729;
        public const string DX_BC_CMD = "#SignStream Server Request#";
        public const string DX_BC_RESPONSE = "#SignStream Server#";

        // Constants and fields for ATSC_4K 
        public const int ATSC4K_THEIR_PORT = 31931;
        public const int ATSC4K_OUR_PORT = 31932;

        // Field for holding list of UDP broadcast threads
        private static List<UdpBroadcast> m_udpThreads = new List<UdpBroadcast>();

        // Call back for updating form when a broadcast is finished
        private static EventHandler m_threadFinishedHandler = null;
        // Accessor for thread finished handler
        public static EventHandler ThreadFinished {
            get { return m_threadFinishedHandler; } set { m_threadFinishedHandler = value; }
        }

        // List of found units
        private static List<UnitInfo> m_unitList = new List<UnitInfo>();
        private static object m_lockObj = new object();

        // Hold the current local IP address in use
        private static IPAddress m_currentLocalAddr = null;

        // Method to control starting of UDP broadcasts based on given sequence.
        // Restarts broadcasts if the given local IP address value has changed.
        public static void StartUdpBroadcasts(IPAddress localAddr) {
            // Addresses are compared as text, so a changed adapter address drops all broadcasts
            // before new ones start.
            if (m_currentLocalAddr != null 
             && localAddr.ToString() != m_currentLocalAddr.ToString() ) {
                StopUdpBroadcasts();
            }
            m_currentLocalAddr = localAddr;
            // Only the DX sequence is started here; the QIPD, QMOD and ATSC_4K constants are not
            // used by this method.
            StartBroadcast(localAddr, UdpSequence.GET_DX_INFO);
        }

        // Method to broadcast UDP packets to port of a given device sequence
        private static void StartBroadcast(IPAddress localAddr, UdpSequence seq) {
            // At most one broadcast exists per sequence, so repeated calls with the same address
            // do not add threads.
            UdpBroadcast ubc = m_udpThreads.Find(x => x.UdpThInfo.Sequence == seq);
            if (ubc == null) {
                ubc = new UdpBroadcast(localAddr, seq);
                if (ubc != null) {
                    lock (m_lockObj)
                        m_udpThreads.Add(ubc);
                    ThreadPool.QueueUserWorkItem(ubc.Start);
                }
            }
        }

        // Method to initiate a broadcast using a pre-built UDP packet
        public static void SendBroadcasts() {
            // Iterates without the lock, so a concurrent add or stop can change the list during
            // the loop.
            foreach (UdpBroadcast ubc in m_udpThreads)
                if (ubc != null)
                    ubc.Send();
        }

        // Method to stop (and discard) the current UDP broadcasts
        public static void StopUdpBroadcasts() {
            for (int i = 0; i < m_udpThreads.Count; i++)
                m_udpThreads[i].Stop();
            m_udpThreads.Clear();
        }

        // Method that is called after each round of device detections to add 
        // the new units to the list of found units.  
        public static void ReplaceSeqInList(UdpSequence seq, List<UnitInfo> newList) {
            // subList stays null for a sequence not listed, and the loop below then throws
            // NullReferenceException.
            List<UnitInfo> subList = null;
            try {
                if (seq == UdpSequence.GET_DX_INFO)
                    subList = m_unitList.FindAll(x => x.Device == DeviceType.DX);
                else if (seq == UdpSequence.GET_QMOD_INFO)
                    subList = m_unitList.FindAll(x => x.Device == DeviceType.QMOD);
                else if (seq == UdpSequence.GET_QIPD_INFO)
                    subList = m_unitList.FindAll(x => x.Device == DeviceType.QIPD);
            }
            catch { }
            foreach (UnitInfo ui in subList) {
                m_unitList.Remove(ui);
            }
            // Concat builds a new list rather than changing the old one, so readers holding the
            // previous list are not affected.
            m_unitList = m_unitList.Concat(newList).ToList<UnitInfo>();
        }

        // Method to return the current list of found units
        public static List<UnitInfo> GetUnitList() {
            List<UnitInfo> retList = null;
            lock (m_lockObj) {
                // Callers get a copy, so they can iterate while discovery replaces the list.
                retList = new List<UnitInfo>(m_unitList);
            }
            return retList;
        }

        // Method to clear the current list of found units
        public static void ClearUnitList() {
            lock (m_lockObj) {
                m_unitList.Clear();
            }
        }
    }
}
