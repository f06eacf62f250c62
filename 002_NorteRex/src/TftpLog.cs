using System;

namespace NorteRex
{
   public class TftpLog
   {
      protected string m_logPath = String.Empty;
      public TftpLog()
      {
         m_logPath = @"C:\Program Files (x86)\Exemplar Devices\Toolbox\tftplog.txt";
      }

      public void Add(string addStr)
      {
         using (System.IO.StreamWriter sw = System.IO.File.AppendText(m_logPath))
         {
            // Empty input writes a bare blank line with no timestamp.
            if (addStr == "")
            {
               sw.Write("\r\n");
               return;
            }
            string logStr = addStr;
            // A newline is added only if the text holds no CRLF anywhere.
            if(logStr.IndexOf("\r\n")<0)
               logStr += "\r\n";
            
            string timestamp = string.Format("{0:MM-dd-yyyy HH:mm:ss} ", DateTime.Now);
            sw.Write(timestamp);
            sw.Write(logStr);
         }
      }
   }
}
