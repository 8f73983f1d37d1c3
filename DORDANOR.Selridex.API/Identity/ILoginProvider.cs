/*
 * Contract for checking login credentials and looking up users; implementations are disposable, so
 * callers should dispose them.
 */
using System;
using System.Security.Claims;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.API.Identity
{
    public interface ILoginProvider : IDisposable
    {
        /// <summary>
        /// The claims identity comes back through the out parameter.
        /// </summary>
        bool ValidateCredentials(string userName, string password, string providerKey, out ClaimsIdentity identity);
        User FindUserName(string userName);
        User FindUserAdUser(string samAccountName, string providerKey);
    }
}
