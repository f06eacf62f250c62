using System;

namespace NorteRex
{
   public class TftpLog
   {
      protected string m_logPath = String.Empty;
      public TftpLog()
      {
         // As Tftpd32Service.OnStart finds the program folder: the x86 one, else Program Files.
         string progDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
         if (String.IsNullOrEmpty(progDir))
            progDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
         m_logPath = System.IO.Path.Combine(progDir, @"Exemplar Devices\Toolbox\tftplog.txt");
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
            // A newline is added unless the text ends with one.
            if(!logStr.EndsWith("\r\n"))
               logStr += "\r\n";
            
            string timestamp = string.Format("{0:MM-dd-yyyy HH:mm:ss} ", DateTime.Now);
            sw.Write(timestamp);
            sw.Write(logStr);
         }
      }
   }
}
