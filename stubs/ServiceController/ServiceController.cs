// Stand-in for Windows service control (System.ServiceProcess.ServiceController), which Mono does
// not implement. Each installed "service" is a file named after the service in the folder given
// by the ServiceControlStatePath setting (appSettings); the file holds the service's state
// (Running or Stopped), which Start and Stop rewrite. A name with no file is not installed. The
// service's program writes its process id beside it ({name}.pid): that id is the service's handle,
// which advapi32.c answers QueryServiceStatusEx with.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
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
        private ServiceControllerStatus _status;

        public ServiceController(string name)
        {
            ServiceName = name;
            Refresh();
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get { return _status; } }

        /// <summary>The process id of the service's program, as its handle.</summary>
        public SafeHandle ServiceHandle
        {
            get { return new Microsoft.Win32.SafeHandles.SafeProcessHandle((IntPtr)int.Parse(File.ReadAllText(StateFile + ".pid").Trim()), false); }
        }

        private string StateFile
        {
            get { return Path.Combine(ConfigurationManager.AppSettings["ServiceControlStatePath"] ?? ".", ServiceName); }
        }

        public void Refresh()
        {
            if (!File.Exists(StateFile))
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            _status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StateFile).Trim());
        }

        public void Start()
        {
            Refresh();
            if (_status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("An instance of the service is already running.");
            Write(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            Refresh();
            if (_status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot stop " + ServiceName + " service on computer '.'.");
            Write(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            for (Refresh(); _status != desiredStatus; Refresh())
            {
                if (DateTime.UtcNow > until)
                    throw new System.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }

        private void Write(ServiceControllerStatus status)
        {
            File.WriteAllText(StateFile, status.ToString());
            _status = status;
        }
    }
}
