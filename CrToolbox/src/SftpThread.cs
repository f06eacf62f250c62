using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WinSCP;

namespace NorteRex
{
    /// <summary>
    /// The SFTP worker. CheckQueue runs on the thread pool and works through SftpCmdQueue one
    /// command at a time over one session, raising CmdEnded with each finished SftpCmdInfo. The
    /// server is read from sftp.txt in the app-data folder, one "KEY value" line each for HOST,
    /// PORT, USER and PASSWORD.
    /// </summary>
    public class SftpThread
    {
        private const string SETTINGS_FILE = "sftp.txt";

        public static object SftpLockObj = new object();
        public static Queue<SftpCmdInfo> SftpCmdQueue = new Queue<SftpCmdInfo>();

        public event EventHandler CmdEnded;

        private Session m_session = null;
        private SftpCmd m_currentCmd = SftpCmd.NONE;
        private volatile bool m_closing = false;

        /// <summary>
        /// Takes one command at a time from the queue until CloseSession, then raises END_LOOP. A
        /// failed CONNECT clears the queue and ends every command in it with the same error, so
        /// the next request connects again.
        /// </summary>
        public void CheckQueue(object state)
        {
            while (!m_closing)
            {
                SftpCmdInfo cmdInfo = null;
                lock (SftpLockObj)
                {
                    if (SftpCmdQueue.Count > 0)
                    {
                        cmdInfo = SftpCmdQueue.Dequeue();
                        m_currentCmd = cmdInfo.Cmd;
                    }
                }
                if (cmdInfo == null)
                {
                    Thread.Sleep(100);
                    continue;
                }

                string tempDir = Path.Combine(TkForm.GetDir(DirType.APP_DATA), TkDir.TEMP_SUBDIR);
                switch (cmdInfo.Cmd)
                {
                    case SftpCmd.CONNECT:
                        Connect(cmdInfo);
                        break;
                    case SftpCmd.DOWNLOAD_FILES_LIST:
                        // FW_PACK and SOFTWARE have a version list, MANUALS a file list; the local
                        // name carries the folder so the three lists never overwrite each other.
                        string dir = (cmdInfo.FilesType == DlFilesType.FW_PACK) ? TkDir.FW_PACK_DIR :
                            (cmdInfo.FilesType == DlFilesType.SOFTWARE) ? TkDir.SW_DIR : TkDir.MANUALS_DIR;
                        string name = (dir == TkDir.MANUALS_DIR) ? TkDir.FILES_FILE : TkDir.VERSION_FILE;
                        Download(cmdInfo, dir + "/" + name, Path.Combine(tempDir, dir.Substring(1) + "_" + name));
                        break;
                    case SftpCmd.DOWNLOAD_FILE:
                        Download(cmdInfo, cmdInfo.FilePath, Path.Combine(tempDir, cmdInfo.FileName));
                        break;
                }

                SftpCmdInfo[] dropped = new SftpCmdInfo[0];
                if (cmdInfo.Cmd == SftpCmd.CONNECT && cmdInfo.ErrorMsg != string.Empty)
                {
                    lock (SftpLockObj)
                    {
                        dropped = SftpCmdQueue.ToArray();
                        SftpCmdQueue.Clear();
                    }
                }
                CmdEnded(cmdInfo, EventArgs.Empty);
                foreach (SftpCmdInfo info in dropped)
                {
                    info.ErrorMsg = cmdInfo.ErrorMsg;
                    CmdEnded(info, EventArgs.Empty);
                }
                m_currentCmd = SftpCmd.NONE;
            }
            CmdEnded(new SftpCmdInfo(SftpCmd.END_LOOP), EventArgs.Empty);
        }

        public bool IsConnected()
        {
            Session session = m_session;
            return session != null && session.Opened;
        }

        /// <summary>
        /// The command being worked on, else the next one queued, else NONE.
        /// </summary>
        public SftpCmd CurrentCmd()
        {
            lock (SftpLockObj)
            {
                if (m_currentCmd == SftpCmd.NONE && SftpCmdQueue.Count > 0)
                {
                    return SftpCmdQueue.Peek().Cmd;
                }
                return m_currentCmd;
            }
        }

        /// <summary>
        /// Closes the session and ends the loop; a transfer under way fails.
        /// </summary>
        public void CloseSession()
        {
            m_closing = true;
            Session session = m_session;
            if (session != null)
            {
                session.Dispose();
            }
        }

        private void Connect(SftpCmdInfo cmdInfo)
        {
            if (IsConnected())
            {
                return;
            }
            string appData = TkForm.GetDir(DirType.APP_DATA);
            try
            {
                SessionOptions options = new SessionOptions();
                foreach (string line in File.ReadAllLines(Path.Combine(appData, SETTINGS_FILE)))
                {
                    string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
                    string value = (parts.Length > 1) ? parts[1].Trim() : string.Empty;
                    switch (parts[0])
                    {
                        case "HOST": options.HostName = value; break;
                        case "PORT": options.PortNumber = int.Parse(value); break;
                        case "USER": options.UserName = value; break;
                        case "PASSWORD": options.Password = value; break;
                    }
                }
                if (m_session != null)
                {
                    m_session.Dispose();
                }
                m_session = new Session();
                m_session.SessionLogPath = Path.Combine(appData, TkDir.SFTP_LOG_FILE);
                m_session.Open(options);
                Report("Connected to SFTP server.", "Connected to SFTP server " + options.HostName + ".");
            }
            catch (Exception ex)
            {
                cmdInfo.ErrorMsg = "Could not connect to SFTP server: " + ex.Message;
                Report("Not connected to SFTP server.", cmdInfo.ErrorMsg);
            }
        }

        private void Download(SftpCmdInfo cmdInfo, string remotePath, string localPath)
        {
            try
            {
                m_session.GetFiles(remotePath, localPath).Check();
                cmdInfo.LocalPath = localPath;
                Report(null, "Downloaded " + remotePath + ".");
            }
            catch (Exception ex)
            {
                cmdInfo.ErrorMsg = "Could not download " + remotePath + ": " + ex.Message;
                Report(null, cmdInfo.ErrorMsg);
            }
        }

        // Sets the server status label (if label is given) and adds a line to the SFTP status box.
        private static void Report(string label, string line)
        {
            try
            {
                if (label != null)
                {
                    TkForm.SetLabel(TkCtrlId.LBL_SFTP_SRV_STATUS, label);
                }
            }
            catch (Exception)
            {
                // No form, as in the tests.
            }
            TkForm.AppendTextBox(TkCtrlId.TB_SFTP_STATUS, line + "\r\n");
        }
    }

    /// <summary>
    /// One queued SFTP command. SftpThread sets LocalPath to the file it wrote and ErrorMsg to
    /// the text shown when the command failed (empty on success).
    /// </summary>
    public class SftpCmdInfo
    {
        private SftpCmd m_cmd;
        private FwPack m_packType = FwPack.NONE;
        private DlFilesType m_filesType = DlFilesType.NONE;
        private string m_fileName = string.Empty;
        private string m_filePath = string.Empty;
        private string m_localPath = string.Empty;
        private string m_errorMsg = string.Empty;

        public SftpCmdInfo(SftpCmd cmd)
        {
            m_cmd = cmd;
        }

        public SftpCmd Cmd
        {
            get { return m_cmd; }
        }

        public FwPack PackType
        {
            get { return m_packType; }
            set { m_packType = value; }
        }

        public DlFilesType FilesType
        {
            get { return m_filesType; }
            set { m_filesType = value; }
        }

        // The file name, also the name it gets in APP_DATA\temp.
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        // The remote path of the file.
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        public string LocalPath
        {
            get { return m_localPath; }
            set { m_localPath = value; }
        }

        public string ErrorMsg
        {
            get { return m_errorMsg; }
            set { m_errorMsg = value; }
        }
    }
}
