/*
 * Answers whether a user may use a named access on a navigation entry.
 */
namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IPermission
    {
        bool IsPermitted(int userId, string navigationId, string accessName);
    }
}
