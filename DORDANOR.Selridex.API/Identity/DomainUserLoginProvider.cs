/*
 * Checks a user's password against a Windows domain, the local machine's accounts or the
 * application's own user store, chosen by a provider key. On success it builds a ClaimsIdentity
 * from the user record held by IUserService. Other methods look up directory accounts and map them
 * into User entities whose ProviderKey names the source they came from. The domain name is read
 * once, at construction. The injected unit of work is disposed with this provider.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Claims;

namespace DORDANOR.Selridex.API.Identity
{
    public class DomainUserLoginProvider : ILoginProvider, IDisposable
    {
        /// <summary>
        /// The domain name comes from IUserService in the constructor and is used for every domain
        /// PrincipalContext this provider opens.
        /// </summary>
        private readonly string _domain;
        private readonly IUserService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public DomainUserLoginProvider(IUnitOfWorkAsync unitOfWorkAsync, IUserService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _domain = service.GetDomainName();
        }
        /// <summary>
        /// Returns only whether the password check passed. The identity is set only when the check
        /// passed and the user store also has a record with that name. A directory account that
        /// passes but has no record gives true with a null identity, so callers must look at both.
        /// </summary>
        public bool ValidateCredentials(string userName, string password, string providerKey, out ClaimsIdentity identity)
        {
            bool isValidated = IsValidated(userName, password, providerKey);
            if (isValidated)
            {
                var user = _service.FindByName(userName);

                if (user != null)
                {
                    // The authentication type is taken from Startup.OAuthOptions. The claims are
                    // the name, the email (an empty string if there is none), UserId, CompanyId,
                    // and one role claim for each entry in user.Role.
                    identity = new ClaimsIdentity(Startup.OAuthOptions.AuthenticationType);
                    identity.AddClaim(new Claim(ClaimTypes.Name, userName));
                    identity.AddClaim(new Claim(ClaimTypes.Email, user.Email ?? string.Empty));
                    identity.AddClaim(new Claim("UserId", user.UserId.ToString()));
                    identity.AddClaim(new Claim("CompanyId", user.CompanyId.ToString()));
                    foreach (var role in user.Role)
                    {
                        identity.AddClaim(new Claim(ClaimTypes.Role, role.Name));
                    }
                }
                else identity = null;
            }
            else identity = null;
            return isValidated;
        }

        /// <summary>
        /// The provider key is compared in upper case, so "Windows" and "windows" both pick the
        /// domain. "MACHINE" picks the local machine accounts and "LOCAL" picks the user service.
        /// Any other key returns false, and a null key throws on ToUpper.
        /// </summary>
        private bool IsValidated(string userName, string password, string providerKey)
        {
            bool isValidated = false;
            if (providerKey.ToUpper().Equals("WINDOWS"))
            {
                using (var context = new PrincipalContext(ContextType.Domain, _domain))
                {
                    isValidated = context.ValidateCredentials(userName, password);
                }
            }
            else if (providerKey.ToUpper().Equals("MACHINE"))
            {
                using (var context = new PrincipalContext(ContextType.Machine))
                {
                    isValidated = context.ValidateCredentials(userName, password);
                }
            }
            else if (providerKey.ToUpper().Equals("LOCAL"))
            {
                isValidated = _service.ValidateCredentials(userName, password);
            }
            return isValidated;
        }


        /// <summary>
        /// Unlike IsValidated, this comparison is exact and case-sensitive. Any value other than
        /// "Windows", including "windows" or "LOCAL", goes to the local machine lookup.
        /// </summary>
        public User FindUserAdUser(string samAccountName, string providerKey)
        {
            if (providerKey == "Windows")
            {
                return FindUserDomain(samAccountName);
            }
            else
            {
                return FindUserLocalMachine(samAccountName);
            }
        }
        public User FindUserLocalMachine(string userName)
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                // The machine lookup matches on the SAM account name only. The domain lookup below
                // calls FindByIdentity without an identity type, so other identity forms are
                // accepted there too.
                var userPrincipal = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName);
                if (userPrincipal == null) return null;
                // ProviderKey is set to "Machine", which IsValidated maps back to the machine
                // branch. Only the fields listed here are filled.
                return new User()
                {
                    DisplayName = userPrincipal.DisplayName,
                    ProviderKey = "Machine",
                    Email = userPrincipal.EmailAddress,
                    UserName = userPrincipal.SamAccountName,
                    PhoneNumber = userPrincipal.VoiceTelephoneNumber,
                    LastName = userPrincipal.Surname
                };
            }
        }
        public User FindUserDomain(string userName)
        {
            using (var context = new PrincipalContext(ContextType.Domain, _domain))
            {
                var userPrincipal = UserPrincipal.FindByIdentity(context, userName);
                if (userPrincipal == null) return null;
                // ProviderKey is set to "Windows", the one value FindUserAdUser routes to the
                // domain lookup.
                return new User()
                {
                    DisplayName = userPrincipal.DisplayName,
                    ProviderKey = "Windows",
                    Email = userPrincipal.EmailAddress,
                    UserName = userPrincipal.SamAccountName,
                    PhoneNumber = userPrincipal.VoiceTelephoneNumber,
                    LastName = userPrincipal.Surname
                };
            }
        }

        /// <summary>
        /// Disposes the unit of work passed to the constructor, so it must not be used elsewhere
        /// once this provider is disposed.
        /// </summary>
        public void Dispose()
        {
            _unitOfWorkAsync.Dispose();
        }
        /// <summary>
        /// Reads the application's user store, not the directory.
        /// </summary>
        public User FindUserName(string userName)
        {
            return _service.FindByName(userName);
        }       
    }
}
