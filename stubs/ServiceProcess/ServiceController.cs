// Stands in for System.ServiceProcess.ServiceController, the handle on a Windows service, which
// Mono does not implement (there is no service manager). It knows the one service the toolbox
// installs, Tftpd32_CR, whose program CrTftpService.exe lies beside the toolbox,
// and starts and stops it by running that program's OnStart and OnStop in this process.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private const string SERVICE_EXE = "CrTftpService.exe";

        private static object s_service;            // the running service, null when stopped

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get { return (s_service != null) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        /// <summary>
        /// Lists Tftpd32_CR when its program is installed beside the toolbox.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SERVICE_EXE)))
            {
                return new ServiceController[0];
            }
            return new ServiceController[] { new ServiceController("Tftpd32_CR") };
        }

        public void Start()
        {
            object service = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SERVICE_EXE)).
                CreateInstance("NorteRex.Tftpd32Service");
            // Services start in a system folder, here the root, so the program's relative
            // "Exemplar Devices\Toolbox\" folder (Program Files is empty on Mono) is found there.
            string curDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = "/";
            try
            {
                Call(service, "OnStart", new object[] { new string[0] });
            }
            finally
            {
                Environment.CurrentDirectory = curDir;
            }
            s_service = service;
        }

        public void Stop()
        {
            Call(s_service, "OnStop", null);
            s_service = null;
        }

        /// <summary>
        /// Nothing to refresh: Status is read from this process.
        /// </summary>
        public void Refresh()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        private static void Call(object service, string method, object[] args)
        {
            service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}
