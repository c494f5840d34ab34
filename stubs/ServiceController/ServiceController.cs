// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController): a service's
// state is the DWORD "Status" (a ServiceControllerStatus) under
// HKLM\SYSTEM\CurrentControlSet\Services\<name>; no such key means the service is not installed.
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class ServiceController : IDisposable
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private readonly string m_sName;
        private ServiceControllerStatus? m_eStatus;

        public ServiceController(string name)
        {
            m_sName = name;
        }

        // Read once and kept until Refresh, as on Windows.
        public ServiceControllerStatus Status
        {
            get
            {
                if (m_eStatus == null)
                {
                    using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(ServicesKey + m_sName))
                    {
                        if (rKey == null)
                            throw new InvalidOperationException("Service " + m_sName + " was not found on computer '.'.");
                        m_eStatus = (ServiceControllerStatus)(int)rKey.GetValue("Status", (int)ServiceControllerStatus.Stopped);
                    }
                }
                return m_eStatus.Value;
            }
        }

        public bool CanStop
        {
            get { return Status == ServiceControllerStatus.Running; }
        }

        public void Refresh()
        {
            m_eStatus = null;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            Refresh();
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
                Refresh();
            }
        }

        public void Stop()
        {
            if (!CanStop)
                throw new InvalidOperationException("Cannot stop " + m_sName + " service on computer '.'.");
            SetStatus(ServiceControllerStatus.Stopped);
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot start service " + m_sName + " on computer '.'.");
            SetStatus(ServiceControllerStatus.Running);
        }

        private void SetStatus(ServiceControllerStatus eStatus)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ServicesKey + m_sName, "Status", (int)eStatus, RegistryValueKind.DWord);
            Refresh();
        }

        public void Close()
        {
            Refresh();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
