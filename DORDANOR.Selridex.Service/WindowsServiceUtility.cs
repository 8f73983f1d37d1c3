/*
 * Adds ServiceController extension methods to start, stop, restart and query a Windows service.
 * Each returns a WindowsService holding the service name and status text. GetProcessId asks
 * advapi32 QueryServiceStatusEx for the hosting process id. KillProcess uses that id to end the
 * process and then restarts the service.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service
{
    public static class WindowsServiceUtility
    {
        /// <summary>
        /// The sequential layout of nine 32-bit fields must match the native structure that
        /// QueryServiceStatusEx fills. Reordering or removing a field would shift the dwProcessId
        /// value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class SERVICE_STATUS_PROCESS
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwServiceType;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwCurrentState;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwControlsAccepted;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwWin32ExitCode;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwServiceSpecificExitCode;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwCheckPoint;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwWaitHint;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwProcessId;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwServiceFlags;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static internal extern bool QueryServiceStatusEx(SafeHandle hService, int infoLevel, IntPtr lpBuffer, UInt32 cbBufSize, out UInt32 pcbBytesNeeded);

        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const int SC_STATUS_PROCESS_INFO = 0;

        public static int GetProcessId(this ServiceController sc)
        {
            if (sc == null)
                throw new ArgumentNullException("sc");

            IntPtr pointer = IntPtr.Zero;
            try
            {
                uint bytesNeeded;
                // The first call passes no buffer and a size of zero, only to learn the required
                // size in bytesNeeded.
                QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, pointer, 0, out bytesNeeded);
                // Any error other than an insufficient buffer skips the second query and leads to
                // returning -1.
                if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                {
                    pointer = Marshal.AllocHGlobal((int)bytesNeeded);
                    if (QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, pointer, bytesNeeded, out bytesNeeded))
                    {
                        SERVICE_STATUS_PROCESS status_process = new SERVICE_STATUS_PROCESS();
                        Marshal.PtrToStructure(pointer, status_process);
                        return (int)status_process.dwProcessId;
                    }
                }
            }
            finally
            {
                // The finally block frees the unmanaged buffer on every path, including the early
                // return of the process id.
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
            // -1 means the process id could not be read.
            return -1;
        }

        public static WindowsService Start(this ServiceController service , TimeSpan timeout)
        {
            // A service that is already running is left alone. WaitForStatus throws if Running is
            // not reached within the timeout.
            if (service.Status != ServiceControllerStatus.Running)
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);                    
            }
            Thread.Sleep(10);
            return new WindowsService { Name = service.ServiceName, Status = service.Status.ToString() };
        }

        public static WindowsService Stop(this ServiceController service, TimeSpan timeout)
        {
            // Only a running service is stopped. In any other state, the current status is
            // returned unchanged.
            if (service.Status == ServiceControllerStatus.Running)
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            Thread.Sleep(10);

            return new WindowsService { Name = service.ServiceName, Status = service.Status.ToString() };
        }

        public static WindowsService Restart(this ServiceController service, TimeSpan timeout)
        {
            // A service that is not running is started without stopping it first.
            if (service.Status == ServiceControllerStatus.Running)
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            Thread.Sleep(10);

            return new WindowsService { Name = service.ServiceName, Status = service.Status.ToString() };
        }

        public static WindowsService ServiceStatus(this ServiceController service)
        {            
            // ServiceController caches its status, so Refresh is needed to report the current
            // state.
            service.Refresh();
            return new WindowsService { Name = service.ServiceName, Status = service.Status.ToString() };
        }

        /// <summary>
        /// This only acts when the service reports Running. The hosting process is found by id,
        /// killed and waited for, and then the status is refreshed before Restart. Restart stops
        /// the service only if it still reports Running, and then starts it.
        /// </summary>
        public static void KillProcess(this ServiceController service, TimeSpan timeout)
        {
            try
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    var processId = GetProcessId(service);
                    // When GetProcessId returned -1, GetProcessById throws, and the exception is
                    // passed on to the caller.
                    var process = Process.GetProcessById(processId);

                    process.Kill();
                    process.WaitForExit();

                    service.Refresh();
                    Restart(service, timeout);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
