/*
 * Pairs a Windows service name with a status string, both plain read/write properties.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class WindowsService
    {
        private string name;
        private string status;

        public string Name { get => name; set => name = value; }
        public string Status { get => status; set => status = value; }
    }
}
