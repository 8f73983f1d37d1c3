/*
 * Names ten setting keys as enum members whose implicit values run 0 to 9 in declaration order, so
 * reordering or inserting members changes them.
 */
namespace DORDANOR.Selridex.Repository.Enum
{
    /// <summary>
    /// Keys for application settings.
    /// </summary>
    public enum AppConfigs
    {
        DomainName,
        UploadPath,
        PathFile,
        UserPermission,
        DownloadPath,
        MaxDataPerFile,
        VersionPath,
        APP_ECSREPORT,
        APP_ECSREPORT_ROWPERPAGE,
        PATHFOLDER_FILE_EXPORT
    }
}
