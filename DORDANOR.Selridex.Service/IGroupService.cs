/*
 * Declares the group service contract, joining the generic Group service with IPermission;
 * GetGroup returns CustomGroup items for one company, IsExist answers yes or no, and member and
 * privilege updates are separate calls.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class Group Service Interface
    /// </summary>
    public interface IGroupService : IService<Group>, IPermission
    {
        IEnumerable<CustomGroup> GetGroup(int companyId);
        bool IsExist(Group entity, int companyId);
        void UpdateGroupMember(Group entity);
        void UpdateGroupPrivilege(Group entity);
        void DeleteGroup(int groupId);
    }

}
