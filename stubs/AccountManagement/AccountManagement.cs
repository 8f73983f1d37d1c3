// Stand-in for System.DirectoryServices.AccountManagement (Active Directory and the machine's
// local accounts), which Mono does not ship. The directory is a plain text file named by the
// DirectoryFile setting (appSettings), one account per line:
//   context|samAccountName|password|displayName|email|phone|surname
// where context is "Machine" for a local account, or the domain name of a domain account.
// Blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain
    }

    public enum IdentityType
    {
        SamAccountName
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            // A Domain context with no name always throws here, unlike .NET, which then uses the
            // current user's domain.
            if (contextType == ContextType.Domain && string.IsNullOrEmpty(name))
                throw new PrincipalServerDownException("The server could not be contacted.");
            Name = contextType == ContextType.Machine ? "Machine" : name;
        }

        internal string Name { get; private set; }

        internal IEnumerable<string[]> Accounts
        {
            get
            {
                return File.ReadAllLines(ConfigurationManager.AppSettings["DirectoryFile"])
                    .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                    .Select(l => l.Split('|'))
                    .Where(f => f.Length >= 7 && string.Equals(f[0], Name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool ValidateCredentials(string userName, string password)
        {
            return Accounts.Any(f => string.Equals(f[1], userName, StringComparison.OrdinalIgnoreCase) && f[2] == password);
        }

        public void Dispose()
        {
            // After Dispose this stub answers no match (false or null), unlike .NET, which throws
            // ObjectDisposedException.
            Name = null;
        }
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    public class UserPrincipal
    {
        public string SamAccountName { get; private set; }
        public string DisplayName { get; private set; }
        public string EmailAddress { get; private set; }
        public string VoiceTelephoneNumber { get; private set; }
        public string Surname { get; private set; }

        /// <summary>
        /// Only samAccountName is matched here, unlike .NET, where this overload also accepts other
        /// identity forms.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return FindByIdentity(context, IdentityType.SamAccountName, identityValue);
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var fields = context.Accounts.FirstOrDefault(f => string.Equals(f[1], identityValue, StringComparison.OrdinalIgnoreCase));
            if (fields == null)
                return null;
            return new UserPrincipal
            {
                SamAccountName = fields[1],
                DisplayName = fields[3],
                EmailAddress = fields[4],
                VoiceTelephoneNumber = fields[5],
                Surname = fields[6]
            };
        }
    }
}
