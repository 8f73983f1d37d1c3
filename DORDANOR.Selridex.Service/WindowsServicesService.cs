/*
 * Controls Windows services by name. Each call builds a fresh ServiceController for the given name
 * and delegates to WindowsServiceUtility, and start, stop, restart and kill share one 35-second
 * timeout. Status checks compare the returned WindowsService.Status string with the name of
 * ServiceControllerStatus.Stopped.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Abstracts;
using System;
using System.ServiceProcess;

namespace DORDANOR.Selridex.Service
{
    public class WindowsServicesService : IWindowsServicesService
    {
        #region Windows Service

        /// <summary>
        /// The timeout
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromMilliseconds(35000);

        #region Operations
        public WindowsService GetWindowsService(string winServiceName)
        {
            return WindowsServiceUtility.ServiceStatus(new ServiceController(winServiceName));
        }

        public WindowsService Start(string winServiceName)
        {
            return WindowsServiceUtility.Start(new ServiceController(winServiceName), timeout);
        }

        public WindowsService Stop(string winServiceName)
        {
            return WindowsServiceUtility.Stop(new ServiceController(winServiceName), timeout);
        }

        public WindowsService Restart(string winServiceName)
        {
            return WindowsServiceUtility.Restart(new ServiceController(winServiceName), timeout);
        }

        public void ValidateWindowsService(string winServiceName)
        {
            // Every exception from the status read or the start is caught and dropped, so a caller
            // gets no sign that the service is missing or failed to start.
            try
            {
                var result = GetWindowsService(winServiceName);
                // Status is compared as the string "Stopped", so a service in StopPending or any
                // other state is not started.
                if (result.Status == ServiceControllerStatus.Stopped.ToString())
                {
                    Start(winServiceName);
                }
            }
            catch (Exception)
            {
            }
        }


        public bool HasStopped(string winServiceName)
        {
            var result = GetWindowsService(winServiceName);
            // Only the exact Stopped state returns true; unlike ValidateWindowsService, errors
            // from the status read reach the caller.
            if (result.Status == ServiceControllerStatus.Stopped.ToString())
            {
                return true;
            }

            return false;
        }


        public void KillProcess(string winServiceName)
        {
            WindowsServiceUtility.KillProcess(new ServiceController(winServiceName), timeout);
        }
        #endregion

        #endregion
    }
}
