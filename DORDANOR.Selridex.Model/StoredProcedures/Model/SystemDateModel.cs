/*
 * Holds a string id and name pair with no other behavior.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class SystemDateModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
