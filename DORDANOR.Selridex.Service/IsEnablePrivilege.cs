namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// IsEnable value of a navigation row that the user may open.
    /// </summary>
    public enum IsEnablePrivilege
    {
        Aktif = 1
    }
}
