/*
 * User contract that checks credentials, reports a domain name, finds users by name, changes group
 * roles and tests whether a user exists.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public interface IUserService : IService<User>
    {
        bool ValidateCredentials(string userName, string password);
        string GetDomainName();
        User FindByName(string userName);
        void UpdateGroupUserRole(User entity);
        void RemoveUserInGroupAdministrator(User user);
        bool IsExist(User user);
    }
}
