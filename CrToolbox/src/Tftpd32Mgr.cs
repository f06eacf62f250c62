using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Xml.Linq;

namespace NorteRex
{
    /// <summary>
    /// Drives the Tftpd32_CR service, whose tftpd32 serves a folder on a local address to the
    /// units, and writes the TFTP messages that the form shows from its event log.
    /// </summary>
    public class Tftpd32Mgr
    {
        private const string EVENT_LOG = "CR Toolbox";
        private const string EVENT_SOURCE = "CrToolbox";

        private ServiceController m_service;

        public Tftpd32Mgr(ServiceController service)
        {
            m_service = service;
        }

        /// <summary>
        /// Registers the source of the TFTP messages in the log the form watches.
        /// </summary>
        public void Initialize()
        {
            if (!EventLog.SourceExists(EVENT_SOURCE))
            {
                EventLog.CreateEventSource(EVENT_SOURCE, EVENT_LOG);
            }
        }

        /// <summary>
        /// Points tftpd32 at rootDir on localAddr through its configuration file in the app-data
        /// folder, then starts the service, or restarts it so that tftpd32 reads the new settings.
        /// </summary>
        public void Start(IPAddress localAddr, string rootDir)
        {
            string appDataDir = TkDir.GetAppDataDirectory();
            new XElement("Configuration",
                new XElement("BaseDirectory", rootDir),
                new XElement("LocalIP", localAddr.ToString()),
                new XElement("LogFile", Path.Combine(appDataDir, TkDir.TFTP_LOG_FILE))).
                Save(Path.Combine(appDataDir, TkDir.TFTP_CONFIG_FILE));
            m_service.Refresh();
            if (m_service.Status == ServiceControllerStatus.Running)
            {
                m_service.Stop();
                m_service.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            m_service.Start();
        }

        public void Stop()
        {
            m_service.Refresh();
            if (m_service.Status == ServiceControllerStatus.Running)
            {
                m_service.Stop();
            }
        }

        public void WriteTftpMsg(string msg)
        {
            EventLog.WriteEntry(EVENT_SOURCE, msg, EventLogEntryType.Information);
        }
    }
}
