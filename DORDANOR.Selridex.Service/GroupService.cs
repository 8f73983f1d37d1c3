/*
 * Manages groups for the service layer: plain inserts and field updates go through the base
 * Service, while existence checks, listing, membership and privilege updates are handed to
 * GroupRepository helpers with the group repository. Deletion and permission checks go to the
 * stored procedure wrapper. Callers change a group's fields with Update and its members or
 * privileges with the separate update methods.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Service.Abstracts;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public class GroupService : Service<Group>, IGroupService, IPermission
    {
        private readonly IRepositoryAsync<Group> _repository;
        private readonly IRepositoryAsync<User> _repositoryUser;
        private readonly ICustomStoredProcedure _customStoredProcedures;
        public GroupService(IRepositoryAsync<Group> repository,IRepositoryAsync<User> repositoryUser, ICustomStoredProcedure customStoredProcedures)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
            _repositoryUser = repositoryUser;

        }
        public override void Insert(Group entity)
        {
            base.Insert(entity);

        }

        /// <summary>
        /// The navigation collections are nulled so the base update writes only the group's own
        /// fields; membership and privileges change through UpdateGroupMember and
        /// UpdateGroupPrivilege.
        /// </summary>
        public override void Update(Group entity)
        {
            entity.User2 = null;

            entity.Permission = null;
            entity.NavigationDetail = null;

            base.Update(entity);
        }

        public void DeleteGroup(int groupId)
        {
            // Deletion goes to the stored procedure wrapper instead of the base service's Delete.
            _customStoredProcedures.DeleteGroup(groupId);
        }

        public bool IsExist(Group entity, int companyId)
        {
            // The company id is passed separately from the entity, so the existence check is
            // scoped to that company.
            return GroupRepository.IsExist(_repository, entity, companyId);
        }

        public IEnumerable<CustomGroup> GetGroup(int companyId)
        {
            return GroupRepository.GetGroup(_repository, companyId);
        }

        public bool IsPermitted(int userId, string navigationId, string accessName)
        {
            // Access is decided by the stored procedure for this user, navigation id and access
            // name; the result is returned unchanged.
            return _customStoredProcedures.IsPermitted(userId, navigationId, accessName);
        }

        public void UpdateGroupMember(Group entity)
        {
            // Unlike Update, this passes the entity with its navigation collections untouched.
            GroupRepository.UpdateGroupUser(_repository, entity);
        }

        /// <summary>
        /// Permissions are updated before navigation entries, and both come from the same entity.
        /// </summary>
        public void UpdateGroupPrivilege(Group entity)
        {
            GroupRepository.UpdateGroupPermission(_repository, entity);

            GroupRepository.UpdateGroupNavigation(_repository, entity);
        }
    }
}
