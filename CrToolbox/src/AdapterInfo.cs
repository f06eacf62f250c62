using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace NorteRex
{
    /// <summary>
    /// One local network adapter with an IPv4 address. PingLan sweeps the adapter's /24, and the
    /// hosts whose MAC names a model become its units.
    /// </summary>
    public class AdapterInfo : PingTool
    {
        private IPAddress m_ipAddress;
        private string m_description;
        private bool m_isUsb;

        public IPAddress IpAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public bool IsUsb
        {
            get { return m_isUsb; }
        }

        public AdapterInfo(string description, IPAddress ipAddress)
        {
            m_description = description;
            m_ipAddress = ipAddress;
            m_isUsb = IsUsbDescription(description);
        }

        /// <summary>
        /// The USB link to a QMOD/QIP front panel shows as a USB or Remote NDIS network adapter.
        /// </summary>
        private static bool IsUsbDescription(string description)
        {
            return (description.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0 ||
                description.IndexOf("Remote NDIS", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Pings every other address of the adapter's /24.
        /// </summary>
        public bool PingLan()
        {
            if (m_ipAddress == null)
            {
                return false;
            }
            byte[] bytes = m_ipAddress.GetAddressBytes();
            List<IPAddress> addresses = new List<IPAddress>();
            for (int i = 1; i < 255; i++)
            {
                if (i != bytes[3])
                {
                    addresses.Add(new IPAddress(new byte[] { bytes[0], bytes[1], bytes[2], (byte)i }));
                }
            }
            return PingAll(addresses);
        }

        /// <summary>
        /// The model comes from the MAC. Hosts without a MAC or whose MAC names no model (PCs,
        /// routers) are left out; over USB a unit of unknown model is named USB_DEVICE_NAME.
        /// </summary>
        protected override UnitInfo MakeUnit(string ipAddr, string macAddr)
        {
            if (macAddr == null)
            {
                return null;
            }
            UnitInfo unit = new UnitInfo(ipAddr, macAddr);
            unit.ConstructName(unit.MacAddress.GetAddressBytes(), m_isUsb);
            if (unit.ModelName == string.Empty && unit.Name != UnitInfo.USB_DEVICE_NAME)
            {
                return null;
            }
            return unit;
        }

        /// <summary>
        /// Gives the USB network adapter the address ip with mask through netsh (Windows, run as
        /// administrator). True if the adapter has the address already or netsh set it.
        /// </summary>
        public static bool SetUsbGadgetAddress(string ip, string mask)
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!IsUsbDescription(ni.Description))
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation addrInfo in ni.GetIPProperties().UnicastAddresses)
                {
                    if (addrInfo.Address.ToString() == ip)
                    {
                        return true;
                    }
                }
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("netsh",
                        string.Format("interface ip set address name=\"{0}\" static {1} {2}", ni.Name, ip, mask));
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    using (Process process = Process.Start(startInfo))
                    {
                        return (process.WaitForExit(10000) && process.ExitCode == 0);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
