/*
 * Dashboard reads: tiles per user, counts per company, and version information lookup.
 */
namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IDashboardService
    {
        object GetDashBoardTiles(int? userId);
        object GetCountDashboard(int? companyId);
        string GetVersionInfo(int companyId, string versionNumber);
    }
}
