using System;
using System.Threading;
using System.IO;

namespace NorteRex
{
    /// <summary>
    /// Runs one SftpThread on the thread pool and feeds it commands through a shared queue under
    /// SftpThread.SftpLockObj.
    /// </summary>
    public class SftpThreadMgr
    {
        private EventHandler m_cmdFinishedHandler = null;

        private SftpThread m_sftpThread = null;
        private bool m_connecting = false;

        public EventHandler CmdFinished 
        {
            get  {   return m_cmdFinishedHandler; } 
            set {  m_cmdFinishedHandler = value;   }
         }

        public SftpThreadMgr()
        {
            string path = TkForm.GetDir(DirType.APP_DATA);
            // Add the download directory.
            path = Path.Combine(path, "temp");
            // The download folder is made up front so the SFTP thread can write to it right away.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void ExecuteConnect()
        {
            ExecuteCmd(SftpCmd.CONNECT, FwPack.NONE, DlFilesType.NONE, null, null);
        }

        public void ExecuteDownloadFilesList(DlFilesType filesType)
        {
            ExecuteCmd(SftpCmd.DOWNLOAD_FILES_LIST, FwPack.NONE, filesType, null, null);
        }

        public void ExecuteDownloadFile(FwPack packType, string fileName, string filePath)
        {
            ExecuteCmd(SftpCmd.DOWNLOAD_FILE, packType, DlFilesType.NONE, fileName, filePath);
        }

        public void ExecuteDownloadOpenFile(FwPack packType, string fileName, string filePath)
        {
            ExecuteCmd(SftpCmd.DOWNLOAD_OPEN_FILE, packType, DlFilesType.NONE, fileName, filePath);
        }

        // This method queues commands for the SftpThread loop. See SftpThread.CheckQueue for details.
        private void ExecuteCmd(SftpCmd cmd, FwPack packType, DlFilesType filesType, string fileName, string filePath)
        {
            // A new worker starts whenever none exists; END_LOOP and Stop clear the field, so the
            // next command starts a fresh one.
            if (m_sftpThread == null)
            {
                try
                {
                    m_sftpThread = new SftpThread();
                    m_sftpThread.CmdEnded += CmdFinishedCallback;
                    // If the constructor throws, m_sftpThread stays null and the lock block below
                    // will throw too.
                    ThreadPool.QueueUserWorkItem(m_sftpThread.CheckQueue);
                }
                catch (Exception)
                {
                    // Little else we can do at this point.
                }
            }

            lock (SftpThread.SftpLockObj)
            {
                SftpCmdInfo cmdInfo = null;

                // We could do a bunch of stuff in this state flow control but not much payback. Simplified.

                // If we're not connected and not connecting, connect.
                if (!m_sftpThread.IsConnected() && !m_connecting)
                {
                    cmdInfo = new SftpCmdInfo(SftpCmd.CONNECT);
                    m_connecting = true;
                    SftpThread.SftpCmdQueue.Enqueue(cmdInfo);
                    // If we have the job done already, set the cmd to none and we'll just hang around.
                    // This will mostly occur with repeat requests to connect where a bad connect
                    // didn't do its job of clearing the queue and returning an error quickly.
                    if (cmd == SftpCmd.CONNECT)
                    {
                        // A CONNECT request is already covered by the one just queued, so nothing
                        // else is added.
                        cmd = SftpCmd.NONE;
                    }
                }

                // Next, if we have a command to execute, execute it.
                if(cmd != SftpCmd.NONE)
                {
                    // Fields are set only when given, so the SftpCmdInfo defaults stay for the
                    // ones left out.
                    cmdInfo = new SftpCmdInfo(cmd);
                    if (packType != FwPack.NONE)
                    {
                        cmdInfo.PackType = packType;
                    }
                    if (filesType != DlFilesType.NONE)
                    {
                        cmdInfo.FilesType = filesType;
                    }
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        cmdInfo.FileName = fileName;
                    }
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        cmdInfo.FilePath = filePath;
                    }
                    SftpThread.SftpCmdQueue.Enqueue(cmdInfo);
                }
            }
        }

        // This callback signals either successful opening of a session or closing of one
        // Any thread queuing commands to the SftpThread that needs to respond to its completion
        // must pass in an instance of an SftpCmdInfo instance whose Cmd member is set to
        // to at least SftpCmd.NONE... Cmd's of SftpCmd.CONNECT and SftpCmd.END_LOOP are filtered out here.
        public void CmdFinishedCallback(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            SftpCmdInfo sftpCmdInfo = (SftpCmdInfo)sender;

            // END_LOOP means the worker has finished, so the next ExecuteCmd starts a new one. It
            // is not passed on to the handler.
            if (sftpCmdInfo.Cmd == SftpCmd.END_LOOP)
            {
                m_sftpThread = null;
                m_connecting = false;
            }
            else if (sftpCmdInfo.Cmd == SftpCmd.CONNECT)
            {
                m_connecting = false;
            }

            if (sftpCmdInfo.Cmd != SftpCmd.END_LOOP && m_cmdFinishedHandler != null)
            {
                // Every other command, CONNECT included, goes on to the handler with the
                // SftpCmdInfo as the sender. The callback runs on the worker thread.
                m_cmdFinishedHandler(sftpCmdInfo, null);
            }
        }

        public void Stop()
        {
            try
            {
                if (m_sftpThread != null)
                {
                    // The appearance of success in closing the app is important so set the label prior to closing the session.
                    if (m_sftpThread.IsConnected())
                    {
                        // The status label is set before CloseSession, which may block.
                        TkForm.SetLabelWarnings("", "Shutting down SFTP connection.");
                        TkForm.SetLabel(TkCtrlId.LBL_SFTP_SRV_STATUS, "Shutting down SFTP connection.");
                    }
                    // The session is closed on the calling thread and the worker reference is
                    // dropped without waiting for END_LOOP.
                    m_sftpThread.CloseSession();
                    m_sftpThread = null;
                    m_connecting = false;
                    TkForm.SetLabelWarnings("Shutting down SFTP connection.", "");
                    TkForm.SetLabel(TkCtrlId.LBL_SFTP_SRV_STATUS, "Not connected to SFTP server.");
                }
            }
            catch (Exception)
            {
            }
        }

        public SftpCmd CurrentCmd()
        {
            if (m_sftpThread != null)
            {
                return m_sftpThread.CurrentCmd();
            }
            return SftpCmd.NONE;
        }

        public bool IsConnected()
        {
            return m_sftpThread != null && m_sftpThread.IsConnected();
        }
    }
}
