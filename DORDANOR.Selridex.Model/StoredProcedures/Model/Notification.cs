/*
 * Declares an empty class with no members, so instances carry no data.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Notification
    {
    }
}
