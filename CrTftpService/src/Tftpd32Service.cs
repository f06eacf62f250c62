/*
 * Runs as a Windows service that launches tftpd32.exe hidden from the Toolbox folder under Program
 * Files and ends it on stop. OnStart keeps the launched process in m_process, and OnStop kills it
 * plus the first running process named tftpd32. Exceptions in either step are swallowed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.IO;

namespace NorteRex {
   public class Tftpd32Service : ServiceBase {
      /// <summary>
      /// Set by OnStart and killed by OnStop.
      /// </summary>
      private Process m_process;

      public Tftpd32Service()
      {
      }

      static void Main(string[] args)
      {
         ServiceBase[] ServicesToRun;
         ServicesToRun = new ServiceBase[] 
		              { 
			              new Tftpd32Service() 
		              };
         ServiceBase.Run(ServicesToRun);
      }

      protected override void OnStart(string[] args) {
         try {
            // The x86 Program Files folder is preferred; an empty result falls back to Program
            // Files.
            string progDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (String.IsNullOrEmpty(progDir))
              progDir= System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string exeDir = Path.Combine(progDir, @"Exemplar Devices\Toolbox\");
            m_process = new Process();
            m_process.StartInfo.CreateNoWindow = true;
            m_process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            m_process.StartInfo.UseShellExecute = false;
            m_process.StartInfo.RedirectStandardError = true;
            m_process.StartInfo.RedirectStandardInput = true;
            m_process.StartInfo.RedirectStandardOutput = true;
            m_process.StartInfo.ErrorDialog = false;
            m_process.StartInfo.WorkingDirectory = exeDir;
            m_process.StartInfo.FileName = "tftpd32.exe";
            m_process.Start();
         } catch (Exception) {
         }finally {
            // In finally, so the base class runs even when launching fails.
            base.OnStart(args);
         }
      }

      protected override void OnStop() {
        try { 
            // kill all process
            Process[] processes = Process.GetProcesses();
            // Only the first process with this name is killed here.
            Process tftpd = processes.FirstOrDefault(x => x.ProcessName == "tftpd32"); // find tftpd32 process
            if(tftpd != null)
                tftpd.Kill();  // kill it
            m_process.Kill();
       } catch (Exception) {
        }finally {
           // Reached even if a Kill call throws.
           base.OnStop();
        }
      }
   }
}
