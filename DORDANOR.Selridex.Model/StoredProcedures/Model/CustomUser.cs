/*
 * Wraps a User with a version flag, a message and the navigation details shown for that user.
 */
using System.Collections.Generic;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class CustomUser
    {
        private bool _isExtendedVersion;
        private string _message;
        private IEnumerable<NavigationDetail> _navigationDetails;
        private User _user;

        /// <summary>
        /// This is the only constructor, so every instance starts with a User; the argument is
        /// stored without a null check.
        /// </summary>
        public CustomUser(User user)
        {
            User = user;
        }

        public bool IsExtendedVersion { get => _isExtendedVersion; set => _isExtendedVersion = value; }
        public string Message { get => _message; set => _message = value; }
        public IEnumerable<NavigationDetail> NavigationDetails { get => _navigationDetails; set => _navigationDetails = value; }
        public virtual User User { get => _user; set => _user = value; }
    }
}
