namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Navigation list types of GetNavigationByUserAndType; Menu (2) lists every page with the
    /// user's access flag, as the dashboard tiles need.
    /// </summary>
    public enum NavigationTypes
    {
        Menu = 2
    }
}
