using System;
using System.IO;

namespace NorteRex
{
    /// <summary>
    /// A timestamped text log, e.g. the per-unit decoder update log "updatelog-&lt;model&gt;-&lt;ip&gt;.txt".
    /// A bare file name lives in APP_DATA beside the other logs.
    /// </summary>
    public class GeneralLog
    {
        protected string m_logPath = String.Empty;

        public GeneralLog(string fileName)
        {
            // A rooted name is kept as it is.
            m_logPath = Path.Combine(TkDir.GetAppDataDirectory(), fileName);
        }

        /// <summary>
        /// Starts a new, empty log.
        /// </summary>
        public void Initialize()
        {
            File.WriteAllText(m_logPath, String.Empty);
        }

        /// <summary>
        /// Same lines as TftpLog: "MM-dd-yyyy HH:mm:ss text", CRLF added unless the text ends
        /// with one; an empty string writes a bare blank line.
        /// </summary>
        public void Add(string addStr)
        {
            using (StreamWriter sw = File.AppendText(m_logPath))
            {
                if (addStr == "")
                {
                    sw.Write("\r\n");
                    return;
                }
                string logStr = addStr;
                if (!logStr.EndsWith("\r\n"))
                    logStr += "\r\n";

                sw.Write(string.Format("{0:MM-dd-yyyy HH:mm:ss} ", DateTime.Now));
                sw.Write(logStr);
            }
        }
    }
}
