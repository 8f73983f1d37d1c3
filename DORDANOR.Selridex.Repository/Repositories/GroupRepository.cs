/*
 * Extension methods on the group repository for listing a company's groups, checking that a group
 * name is unique, and syncing a group's users, permissions and navigation details. GetGroup turns
 * each group into a CustomGroup that carries the creator and modifier names and a count of active
 * members. The three Update methods share one pattern. Each loads the stored group with one
 * collection and compares ids to find the items to drop and the items to add. It removes the
 * dropped items, then attaches and adds the new ones to the tracked collection. None of these
 * methods saves, so the changes stay pending in the context.
 */
#region using directives

using DORDANOR.Selridex.Repository.Utilities;
using Repository.Pattern.Ef6;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
#endregion

namespace DORDANOR.Selridex.Repository.Repositories {
	public static class GroupRepository {
        public static IEnumerable<CustomGroup> GetGroup(this IRepository<Group> repository, int companyId) {
            var groupRepository = repository.GetRepository<Group>();

            // User, User1 and User2 are eager-loaded so that the mapping loop below finds the
            // creator, modifier and members already loaded.
            var groups = groupRepository.Queryable()
                .Include(o => o.User)
                .Include(o => o.User1)
                .Include(o => o.User2)
                .Where(o => o.CompanyId == companyId);

            var lstData = new List<CustomGroup>();

            // Enumerating the query runs it, and each returned group becomes a new CustomGroup.
            foreach (var entity in groups) {
                var group = new CustomGroup();

                group.CompanyId = entity.CompanyId;
                group.Name = entity.Name;
                group.Description = entity.Description;
                group.GroupId = entity.GroupId;
                group.IsActive = entity.IsActive;
                // Only members with a nonzero UserId and IsDeleted false are counted, so a group
                // with three users, one of them deleted, reports 2.
                group.TotalMember = entity.User2.Where(o => o.UserId != 0 && o.IsDeleted == false).Count();
                group.CreatedBy = entity.CreatedBy;
                group.CreatedDate = entity.CreatedDate;
                // The names are null when no creator or modifier user is linked.
                group.CreatedByName = entity.User == null ? null : entity.User.DisplayName;
                group.LastModifiedBy = entity.LastModifiedBy;
                group.LastModifiedDate = entity.LastModifiedDate;
                group.LastModifiedByName = entity.User1 == null ? null : entity.User1.DisplayName;

                lstData.Add(group);
            }

            return lstData;
        }

        public static bool IsExist(this IRepository<Group> repository, Group group, int companyId) {
            var groupRepository = repository.GetRepository<Group>();

            // GroupId 0 is treated as a new group, so any group in the company with the same name
            // counts as a clash.
            if (group.GroupId == 0) {
                return groupRepository.Queryable().Any(s =>
                    s.Name == @group.Name &&
                    s.CompanyId == companyId);
            }
            else {
                // For a stored group, its own row is excluded: group 5 named Sales clashes only
                // with a different Sales group in the same company.
                return groupRepository.Queryable().Any(s =>
                    s.GroupId != @group.GroupId &&
                    s.Name == @group.Name &&
                    s.CompanyId == companyId);
            }
        }

        public static void UpdateGroupUser(this IRepository<Group> repository, Group group) {
            var groupRepository = repository.GetRepository<Group>();
            var dataContext = repository.GetContext() as DbContext;
            if (dataContext == null) return;

            var dbSet = dataContext.Set<User>();
            var existing = groupRepository.Queryable()
                .Include(o => o.User2)
                .FirstOrDefault(s => s.GroupId == @group.GroupId);

            if (existing == null) return;

            //Delete
            var deleted = existing.User2.Except(@group.User2, del => del.UserId).ToList();

            //add
            var added = @group.User2.Except(existing.User2, add => add.UserId).ToList();

            // ToList has already made deleted a separate list, so removing items from
            // existing.User2 here does not disturb the enumeration.
            deleted.ForEach(c => existing.User2.Remove(c));
            //Do the add logic
            foreach (var add in added) {
                // Clearing Role keeps Attach from also bringing the referenced role into the
                // context.
                add.Role = null;

                // A detached user is attached first, so adding it links the existing user row
                // instead of inserting a new user.
                if (dataContext.Entry(add).State == EntityState.Detached)
                    dbSet.Attach(add);

                existing.User2.Add(add);
            }

            existing.ObjectState = ObjectState.Modified;
            var dbEntityEntry = dataContext.Entry(existing);
            // The group's own scalar values are copied from the incoming group here, a step the
            // permission and navigation methods skip.
            dbEntityEntry.CurrentValues.SetValues(@group);
        }

        public static void UpdateGroupPermission(this IRepository<Group> repository, Group group) {
            var groupRepository = repository.GetRepository<Group>();
            var dataContext = repository.GetContext() as DbContext;
            if (dataContext == null) return;

            var dbSet = dataContext.Set<Permission>();
            var existing = groupRepository.Queryable()
                .Include(o => o.Permission)
                .FirstOrDefault(s => s.GroupId == @group.GroupId);

            if (existing == null) return;

            //Delete
            var deleted = existing.Permission.Except(@group.Permission, del => del.PermissionId).ToList();

            //add
            var added = @group.Permission.Except(existing.Permission, add => add.PermissionId).ToList();

            deleted.ForEach(c => existing.Permission.Remove(c));
            //Do the add logic
            foreach (var add in added) {
                if (dataContext.Entry(add).State == EntityState.Detached)
                    dbSet.Attach(add);

                existing.Permission.Add(add);
            }
        }


        public static void UpdateGroupNavigation(this IRepository<Group> repository, Group group) {
            var groupRepository = repository.GetRepository<Group>();
            var dataContext = repository.GetContext() as DbContext;
            if (dataContext == null) return;

            var dbSet = dataContext.Set<NavigationDetail>();
            var existing = groupRepository.Queryable()
                .Include(o => o.NavigationDetail)
                .FirstOrDefault(s => s.GroupId == @group.GroupId);

            if (existing == null) return;

            //Delete
            var deleted = existing.NavigationDetail.Except(@group.NavigationDetail, del => del.NavigationDetailId).ToList();

            //add
            var added = @group.NavigationDetail.Except(existing.NavigationDetail, add => add.NavigationDetailId).ToList();

            deleted.ForEach(c => existing.NavigationDetail.Remove(c));
            //Do the add logic
            foreach (var add in added) {
                if (dataContext.Entry(add).State == EntityState.Detached)
                    dbSet.Attach(add);

                existing.NavigationDetail.Add(add);
            }
        }

    }
}
