// Stand-in for the WinSCP .NET library (WinSCPnet.dll, namespace WinSCP), which no registry here
// serves. Only the members SftpThread calls are here; the SFTP work is handed to SSH.NET's
// SftpClient, which accepts any host key (as WinSCP's GiveUpSecurityAndAcceptAnySshHostKey).
using System;
using System.IO;
using Renci.SshNet;

namespace WinSCP
{
    public sealed class SessionOptions
    {
        public string HostName { get; set; }
        // 0 means the SFTP default, 22.
        public int PortNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public sealed class SessionRemoteException : Exception
    {
        public SessionRemoteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public sealed class TransferOperationResult
    {
        internal SessionRemoteException Failure;

        public void Check()
        {
            if (Failure != null)
            {
                throw Failure;
            }
        }
    }

    public sealed class Session : IDisposable
    {
        private SftpClient m_client = null;

        // Every session event is appended to this file when it is set.
        public string SessionLogPath { get; set; }

        public bool Opened
        {
            get
            {
                SftpClient client = m_client;
                return client != null && client.IsConnected;
            }
        }

        public void Open(SessionOptions options)
        {
            int port = (options.PortNumber == 0) ? 22 : options.PortNumber;
            Log("Connecting to " + options.HostName + ":" + port + " as " + options.UserName);
            try
            {
                m_client = new SftpClient(options.HostName, port, options.UserName, options.Password);
                m_client.Connect();
            }
            catch (Exception ex)
            {
                Log("Connection failed: " + ex.Message);
                throw new SessionRemoteException(ex.Message, ex);
            }
            Log("Session opened");
        }

        // Downloads one remote file to the local file path.
        public TransferOperationResult GetFiles(string remotePath, string localPath)
        {
            TransferOperationResult result = new TransferOperationResult();
            Log("Download " + remotePath + " to " + localPath);
            // Before Open, m_client is null, so the download fails inside this try and comes back
            // as a failed result; the WinSCP library instead throws InvalidOperationException when
            // the session is not opened.
            try
            {
                using (FileStream fs = File.Create(localPath))
                {
                    m_client.DownloadFile(remotePath, fs);
                }
                Log("Done, " + new FileInfo(localPath).Length + " bytes");
            }
            catch (Exception ex)
            {
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
                result.Failure = new SessionRemoteException(ex.Message, ex);
                Log("Download failed: " + ex.Message);
            }
            return result;
        }

        public void Dispose()
        {
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
                Log("Session closed");
            }
        }

        private void Log(string text)
        {
            if (!string.IsNullOrEmpty(SessionLogPath))
            {
                File.AppendAllText(SessionLogPath,
                    ". " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }
    }
}
