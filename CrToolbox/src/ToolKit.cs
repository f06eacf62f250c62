using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using System.ServiceProcess;

namespace NorteRex
{
    /// <summary>
    /// Public CrToolbox-wide "utility" class that only contains the main program entry point
    /// </summary>
    static class ToolKit
    {
        private static EventLog m_eventLog;               //private access to event log

        /// <summary>
        /// Public get and set methods to CR Toolbox event logging
        /// </summary>
        public static EventLog TkEventLog
        {
            get { return m_eventLog; }
            set { m_eventLog = value; }
        }

        /// <summary>
        /// The main entry point for the CrToolbox application
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Any other process with the same name blocks start-up, even a different program
                // sharing the executable name. The current process is excluded by Id.
                Process thisProcess = Process.GetCurrentProcess();          //check for another instance
                Process[] testProcesses = Process.GetProcessesByName(thisProcess.ProcessName);
                foreach (Process p in testProcesses)
                {
                    if (p.Id != thisProcess.Id)
                    {
                        MessageBox.Show("An instance of CR Toolbox is already running.",
                            "CR Toolbox", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // No message loop is running yet, so the return is what actually ends
                        // start-up.
                        Application.Exit();
                        return;
                    }
                }

                if (!CheckForOtherTftpd())                                  //make sure no other tftpd
                {
                    Application.Exit();
                    return;
                }

                // Handlers are attached only after the pre-checks, so exceptions from those checks
                // reach the catch block below instead.
                Application.ThreadException += Application_ThreadException;                        //add error handlers
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Requires a service named exactly "Tftpd32_CR" (case-sensitive comparison). The
                // controller is handed to the main form.
                ServiceController service = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == "Tftpd32_CR");
                if (service == null)
                {
                    MessageBox.Show("Could not find Tftpd32 service.", "CR Toolbox",
                         MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Application.Exit();
                    return;
                }

                // Run blocks until the main form closes, and the finally block then closes the
                // event log.
                Application.Run(new TkForm(service));                       //start running main form
            }
            catch (Exception e)
            {
                // Writes through the log assigned via TkEventLog; before the form has assigned
                // it, the error is shown instead.
                string error = String.Format("CrToolbox.Main() error: {0}", e.ToString());
                if (m_eventLog != null)
                    m_eventLog.WriteEntry(error, EventLogEntryType.Error);               //log error
                else
                    MessageBox.Show(error, "CR Toolbox", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The log may never have been assigned, hence the null check.
                if (m_eventLog != null)         //close event log if open
                {
                    m_eventLog.Close();
                }
            }
        }

        /// <summary>
        /// Checks whether there is another tftpd service already installed on the PC.
        /// If so user has option to continue or shutdown CR Toolbox
        /// </summary>
        /// <returns>True if CR Toolbox should continue startup</returns>
        private static bool CheckForOtherTftpd()
        {
            // The first conflict found returns the user's answer at once, so the later service
            // checks are skipped. Names are matched case-insensitively by substring.
            Process[] processList = Process.GetProcesses();             //check for tftpd running
            foreach (Process process in processList)
            {
                // A process that exits or denies access while being read is skipped by the empty
                // catch.
                try
                {
                    string name = process.ProcessName.ToLower();
                    if (name.Contains("tftpd64") || name.Contains("tftpd32"))
                    {
                        return MessageBox.Show("Tftpd64 or Tftpd32 is already running on your PC. " +
                            "There may be conflicts with Tftpd32 which CR Toolbox uses. " +
                            "Continue anyway?", "CR Toolbox", MessageBoxButtons.OKCancel, 
                            MessageBoxIcon.Warning) == DialogResult.OK;
                    }
                }
                catch
                {}
            }

            try             //check for tftpd64 service
            {
                // The service name is matched case-insensitively by substring.
                if (ServiceController.GetServices().
                    FirstOrDefault(x => x.ServiceName.ToLower().Contains("tftpd64")) != null)
                {
                    return MessageBox.Show("The Tftpd64 Service is installed on your PC. " +
                        "There may be conflicts with Tftpd32 which CR Toolbox uses. " +
                        "Continue anyway?", "CR Toolbox", MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning) == DialogResult.OK;
                }
            }
            catch
            { }

            try             //check for tftpd32_se service
            {
                // This match is case-sensitive and needs "Tftpd32_SE", so the required
                // "Tftpd32_CR" service does not trigger it.
                if (ServiceController.GetServices().
                    FirstOrDefault(x => x.ServiceName.Contains("Tftpd32_SE")) != null)
                {
                    return MessageBox.Show("The Tftpd32_SE Service is installed on your PC. " +
                        "There may be conflicts with Tftpd32 which CR Toolbox uses. " +
                        "Continue anyway?", "CR Toolbox", MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning) == DialogResult.OK;
                }
            }
            catch
            { }
            // Reached when nothing was found or every check threw.
            return true;                //no other tftpd version installed
        }

        /// <summary>
        /// Event handler for all unhandled domain exceptions
        /// </summary>
        /// <param name="sender">The object causing the exception</param>
        /// <param name="e">The exception information</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (m_eventLog != null)
                m_eventLog.WriteEntry(String.Format("CrToolbox.Main() CD error: {0}", e.ExceptionObject),
                    EventLogEntryType.Error);
        }

        /// <summary>
        /// Event handler for all unhandled thread exceptions
        /// </summary>
        /// <param name="sender">The object causing the exception</param>
        /// <param name="e">The exception information</param>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (m_eventLog != null)
                m_eventLog.WriteEntry(String.Format("CrToolbox.Main() AP error: {0}", e.Exception),
                    EventLogEntryType.Error);
        }
    }
}
