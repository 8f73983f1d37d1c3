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
        MaxDataPerFile
    }
}
