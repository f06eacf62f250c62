using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace NorteRex
{
    /// <summary>
    /// Pings a list of addresses, each on a thread of its own, and turns the addresses that
    /// answered into units. Used for the typed-in addresses; AdapterInfo sweeps its subnet with
    /// the same code.
    /// </summary>
    public class PingTool
    {
        private const int PING_TIMEOUT = 1000;
        private const string ARP_FILE = "/proc/net/arp";

        private List<UserAddress> m_userList;
        private List<IPAddress> m_addresses = new List<IPAddress>();
        private List<IPAddress> m_replies = new List<IPAddress>();
        private List<UnitInfo> m_unitList = new List<UnitInfo>();
        private int m_pending;
        private object m_lockObj = new object();

        public List<UnitInfo> UnitList
        {
            get { return m_unitList; }
        }

        public bool PingFinished
        {
            get { lock (m_lockObj) { return m_pending <= 0; } }
        }

        public PingTool(List<UserAddress> userList)
        {
            m_userList = userList;
        }

        protected PingTool()
        {
        }

        public bool PingUserAddresses()
        {
            List<IPAddress> addresses = new List<IPAddress>();
            IPAddress addr;
            foreach (UserAddress userAddr in m_userList)
            {
                if (IPAddress.TryParse(userAddr.IpAddressStr, out addr))
                {
                    addresses.Add(addr);
                }
            }
            return PingAll(addresses);
        }

        /// <summary>
        /// Starts one ping per address and returns at once; PingFinished turns true when all have
        /// answered or timed out.
        /// </summary>
        protected bool PingAll(List<IPAddress> addresses)
        {
            lock (m_lockObj)
            {
                m_addresses = addresses;
                m_replies = new List<IPAddress>();
                m_pending = addresses.Count;
            }
            try
            {
                foreach (IPAddress addr in addresses)
                {
                    Thread thread = new Thread(PingOne);
                    thread.IsBackground = true;
                    thread.Start(addr);
                }
            }
            catch (Exception)
            {
                lock (m_lockObj) { m_pending = 0; }
                return false;
            }
            return true;
        }

        private void PingOne(object state)
        {
            IPAddress addr = (IPAddress)state;
            bool success = false;
            try
            {
                using (Ping ping = new Ping())
                {
                    success = (ping.Send(addr, PING_TIMEOUT).Status == IPStatus.Success);
                }
            }
            catch (Exception)
            {
            }
            lock (m_lockObj)
            {
                if (success)
                {
                    m_replies.Add(addr);
                }
                m_pending--;
            }
        }

        /// <summary>
        /// Builds UnitList anew from the addresses that answered, in the order they were pinged,
        /// with the MAC the ARP table holds for each.
        /// </summary>
        public List<UnitInfo> GetUnitInfo()
        {
            Dictionary<string, string> arpTable = ReadArpTable();
            List<UnitInfo> unitList = new List<UnitInfo>();
            lock (m_lockObj)
            {
                foreach (IPAddress addr in m_addresses)
                {
                    if (!m_replies.Contains(addr))
                    {
                        continue;
                    }
                    string mac = null;
                    arpTable.TryGetValue(addr.ToString(), out mac);
                    UnitInfo unit = MakeUnit(addr.ToString(), mac);
                    if (unit != null)
                    {
                        // Index is the unit's row in its tab's list, counted per device type
                        // and tuner model group, as SerialThreadMgr counts it.
                        unit.Index = unitList.Count(x => RowGroup(x) == RowGroup(unit));
                        unitList.Add(unit);
                    }
                }
            }
            m_unitList = unitList;
            return unitList;
        }

        /// <summary>
        /// The units that share a unit tab's list: each device type, the tuner models with a tab
        /// of their own apart.
        /// </summary>
        internal static string RowGroup(UnitInfo unit)
        {
            if (unit.Device == DeviceType.TUNER && (unit.Model == ModelType.ATSC_4K || unit.Model == ModelType.ATSC_MINI))
            {
                return unit.Model.ToString();
            }
            if (unit.Device == DeviceType.TUNER && (unit.Model == ModelType.ATSC_SDI_4I || unit.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                return ModelType.ATSC_SDI_4I.ToString();
            }
            return unit.Device.ToString();
        }

        /// <summary>
        /// A typed-in unit takes the model chosen with its address.
        /// </summary>
        protected virtual UnitInfo MakeUnit(string ipAddr, string macAddr)
        {
            UserAddress userAddr = m_userList.Find(x => x.IpAddressStr == ipAddr);
            if (userAddr == null)
            {
                return null;
            }
            UnitInfo unit = new UnitInfo(ipAddr, macAddr);
            unit.Model = userAddr.Model;
            unit.ModelName = userAddr.ModelName;
            unit.Device = userAddr.Device;
            return unit;
        }

        /// <summary>
        /// Address to MAC ("00-14-C8-15-00-01" form) from the ARP table: /proc/net/arp where it
        /// exists, else the output of "arp -a". Incomplete entries are left out.
        /// </summary>
        private static Dictionary<string, string> ReadArpTable()
        {
            Dictionary<string, string> arpTable = new Dictionary<string, string>();
            string text;
            try
            {
                if (File.Exists(ARP_FILE))
                {
                    text = File.ReadAllText(ARP_FILE);
                }
                else
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("arp", "-a");
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    startInfo.RedirectStandardOutput = true;
                    using (Process process = Process.Start(startInfo))
                    {
                        text = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
                return arpTable;
            }
            foreach (string line in text.Split('\n'))
            {
                string[] fields = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string field in fields)
                {
                    if (field.Length == 17 && (field[2] == ':' || field[2] == '-'))
                    {
                        string mac = field.Replace(':', '-');
                        if (mac != "00-00-00-00-00-00")
                        {
                            arpTable[fields[0]] = mac;
                        }
                        break;
                    }
                }
            }
            return arpTable;
        }
    }
}
