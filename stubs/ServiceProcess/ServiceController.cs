// Stand-in for Windows' service manager (replacement written for this project): Mono's
// ServiceController does not work on Linux. The smart-card service "SCardSvr" is pcscd here:
// Running while a pcscd process exists, else Stopped; Start starts pcscd.
using System.Diagnostics;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Automatic = 2
    }

    public class ServiceController
    {
        public string ServiceName { get; private set; }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public ServiceControllerStatus Status
        {
            get { return Process.GetProcessesByName("pcscd").Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Start()
        {
            Process.Start("pcscd").WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Threading.Thread.Sleep(250);
            }
        }
    }
}
