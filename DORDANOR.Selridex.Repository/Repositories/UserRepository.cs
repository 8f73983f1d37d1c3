/*
 * Extension methods on IRepository<User> that reconcile a user's stored roles with an incoming
 * User, move the user between company groups, find active users by name and check for duplicate
 * user names. Both role-update methods load the stored user with its roles, diff the two role sets
 * by RoleId, remove the stale roles and attach and add the new ones. UpdateUserRole also copies
 * scalar values onto the stored user, takes the user out of every group of its company that
 * contains them, and then adds them to that company's group with GroupId 0.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Repositories;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class UserRepository
    {
        /// <summary>
        /// UpdateUserRole
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="user"></param>
        public static void UpdateUserRole(this IRepository<User> repository, User user)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();
            
            var context = repository.GetContext() as DbContext;

            // When the repository's context is not an Entity Framework DbContext, the method
            // returns without changing anything.
            if (context == null) return;

            var dbSetRole = context.Set<Role>();

            var existing = queryableUser.Include("Role").FirstOrDefault(s => s.UserId == user.UserId);

            if (existing != null)
            {
                // Roles are matched by RoleId rather than by reference, so stored and incoming
                // instances of the same role count as equal; for stored {1,2} and incoming {2,3},
                // role 1 is deleted and role 3 is added.
                var deleteRoles = existing.Role.Except(user.Role, del => del.RoleId).ToList();
                var addRoles = user.Role.Except(existing.Role, add => add.RoleId).ToList();

                // The diff lists are materialised with ToList first, so removing from
                // existing.Role does not change a sequence that is still being enumerated.
                deleteRoles.ForEach(c => existing.Role.Remove(c));

                foreach (var addRole in addRoles)
                {
                    // Attaching a detached incoming role makes Entity Framework treat it as an
                    // existing row, so only the link is added and no new Role record is created.
                    if (context.Entry(addRole).State == EntityState.Detached)
                        dbSetRole.Attach(addRole);
                    existing.Role.Add(addRole);
                }
                
                
                existing.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

                DbEntityEntry<User> dbEntityEntry = context.Entry(existing);
                // SetValues copies only scalar properties from user onto the tracked entity; the
                // Role collection keeps the result of the diff above.
                dbEntityEntry.CurrentValues.SetValues(user);

                var userInGroup = repository.Queryable().FirstOrDefault(o => o.UserId == user.UserId);
                var groups = repository.GetRepository<Group>().Queryable().Include("User2");
                // Because the filter only checks company and membership, the GroupId 0 group is
                // matched too when the user already belongs to it; the user is then removed here
                // and added back below.
                var otherGroups = groups.Where(s => s.CompanyId == user.CompanyId && s.User2.Any(o => o.UserId == user.UserId));

                if (otherGroups != null)
                {
                    foreach (var otherGroup in otherGroups)
                    {
                        otherGroup.User2.Remove(userInGroup);
                        GroupRepository.UpdateGroupUser(repository.GetRepository<Group>(), otherGroup);
                    }
                }

                // The group with GroupId 0 in the user's company serves as the default group that
                // the user is placed in.
                var groupDefault = repository.GetRepository<Group>().Queryable().Include("User2").FirstOrDefault(s => s.CompanyId == user.CompanyId && s.GroupId == 0);//get default Group
                if (groupDefault != null)
                {
                    groupDefault.User2.Add(userInGroup);
                    GroupRepository.UpdateGroupUser(repository.GetRepository<Group>(), groupDefault);
                }                
               
            }
        }

        /// <summary>
        /// Removes the user only from the company's GroupId 0 group, and does nothing when the user
        /// is not a member of it.
        /// </summary>
        public static void RemoveUserInGroup(this IRepository<User> repository, User user)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();
            var userInGroup = queryableUser.FirstOrDefault(s => s.UserId == user.UserId);
            var group = repository.GetRepository<Group>().Queryable().Include("User2").FirstOrDefault(s => s.CompanyId == user.CompanyId && s.GroupId == 0 && s.User2.Any(o => o.UserId == user.UserId));
            if (group != null)
            {
                group.User2.Remove(userInGroup);
                repository.GetRepository<Group>().Update(group);
            }
        }

        /// <summary>
        /// UpdateUserRoleInGroup
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="user"></param>
        public static void UpdateUserRoleInGroup(this IRepository<User> repository, User user)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();

            var context = repository.GetContext() as DbContext;

            if (context == null) return;

            var dbSetRole = context.Set<Role>();

            var existing = queryableUser.Include("Role").FirstOrDefault(s => s.UserId == user.UserId);

            if (existing != null)
            {
                var deleteRoles = existing.Role.Except(user.Role, del => del.RoleId).ToList();
                var addRoles = user.Role.Except(existing.Role, add => add.RoleId).ToList();

                deleteRoles.ForEach(c => existing.Role.Remove(c));

                foreach (var addRole in addRoles)
                {
                    if (context.Entry(addRole).State == EntityState.Detached)
                        dbSetRole.Attach(addRole);
                    existing.Role.Add(addRole);
                }

                // Unlike UpdateUserRole, this leaves scalar values and group memberships as they
                // are and passes the stored user to repository.Update.
                repository.Update(existing);
            }
        }

        public static User FindByName(this IRepository<User> repository, string userName)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();
            // The stored name is upper-cased but userName is compared as given, so only an
            // upper-case argument can match; only active, non-deleted users are returned, with
            // their groups' navigation details loaded.
            return queryableUser.Include("Role").Include("Company").Include("Group2").Include("Group2.NavigationDetail").FirstOrDefault(o => o.UserName.ToUpper().Equals(userName) && o.IsActive == true && o.IsDeleted == false);
        }

        public static User FindByEmail(this IRepository<User> repository, string email)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();
            // The email argument is compared against UserName, with the same upper-case and
            // active, non-deleted rules as FindByName.
            return queryableUser.Include("Role").Include("Company").FirstOrDefault(o => o.UserName.ToUpper().Equals(email) && o.IsActive == true && o.IsDeleted == false);
        }

        /// <summary>
        /// IsExist
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool IsExist(this IRepository<User> repository, User user)
        {
            var queryableUser = repository.GetRepository<User>().Queryable();
            // A UserId of 0 is treated as a new user, so any active, non-deleted user with the
            // same name counts as a duplicate regardless of case; otherwise the user's own row is
            // excluded from the check.
            return user.UserId == 0 ? queryableUser.Any(s => s.UserName.ToLower() == user.UserName.ToLower() && s.IsActive.Value && !s.IsDeleted.Value) 
                                    : queryableUser.Any(s => s.UserId != user.UserId && s.UserName.ToLower() == user.UserName.ToLower() && s.IsActive.Value && !s.IsDeleted.Value);
        }
    }
}
