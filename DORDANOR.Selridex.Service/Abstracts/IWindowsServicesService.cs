/*
 * Controls a Windows service by name: Start, Stop and Restart each return a WindowsService result,
 * while status checks, validation and process killing are separate calls.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IWindowsServicesService
    {
        WindowsService GetWindowsService(string winServiceName);
        WindowsService Start(string winServiceName);
        WindowsService Stop(string winServiceName);
        WindowsService Restart(string winServiceName);
        void KillProcess(string winServiceName);
        void ValidateWindowsService(string winServiceName);
        bool HasStopped(string winServiceName);
    }
}
