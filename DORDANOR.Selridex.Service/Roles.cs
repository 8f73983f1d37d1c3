namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Role ids as stored in Role: 2 is "Admin" (maker and checker), 3 is "User" (maker, checker
    /// and maintainer).
    /// </summary>
    public enum Roles
    {
        MakerChecker = 2, MakerCheckerMaintainer = 3
    }
}
