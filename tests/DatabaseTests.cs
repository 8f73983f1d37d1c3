using System.Linq;
using DORDANOR.Selridex.API;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Ef6;
using Xunit;

namespace Selridex.Tests
{
    /// <summary>
    /// SelridexEntities on MariaDB through the URF repositories, as the services use them.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void SignInUserIsLoadedWithRolesCompanyAndGroupPrivileges()
        {
            using (var context = new SelridexEntities())
            {
                var users = new UserService(new Repository<User>(context, new UnitOfWork(context)));

                var admin = users.FindByName("ADMIN");

                Assert.Equal("Sys Admin", admin.Role.Single().Name);
                Assert.Equal("Selridex", admin.Company.AppTitle);
                Assert.Equal(context.NavigationDetail.Count(), admin.Group2.Single().NavigationDetail.Count);
                Assert.Null(users.FindByName("admin-nobody"));
            }
        }

        [Fact]
        public void GroupIsInsertedGivenMembersRenamedAndDeleted()
        {
            var userName = BackEnd.NewCompanyUser(null, false);
            using (var context = new SelridexEntities())
            {
                var unitOfWork = new UnitOfWork(context);
                var groups = new GroupService(new Repository<Group>(context, unitOfWork), new Repository<User>(context, unitOfWork), context);
                var user = context.User.Single(o => o.UserName == userName);

                var group = new Group { Name = "Makers", IsActive = true, CompanyId = user.CompanyId };
                groups.Insert(group);
                unitOfWork.SaveChanges();
                Assert.True(group.GroupId > 0);

                group.User2.Add(user);
                groups.UpdateGroupMember(group);
                unitOfWork.SaveChanges();
                Assert.Equal(1, groups.GetGroup(user.CompanyId.Value).Single().TotalMember);

                groups.UpdateGroupMember(new Group { GroupId = group.GroupId, Name = "Checkers", IsActive = true, CompanyId = user.CompanyId });
                unitOfWork.SaveChanges();
                var changed = groups.GetGroup(user.CompanyId.Value).Single();
                Assert.Equal(0, changed.TotalMember);
                Assert.Equal("Checkers", changed.Name);

                groups.Delete(groups.Find(group.GroupId));
                unitOfWork.SaveChanges();
                Assert.Empty(groups.GetGroup(user.CompanyId.Value));
            }
        }

        [Fact]
        public void CorrectionIsAllowedFromTheLastFedPeriodOn()
        {
            using (var context = new SelridexEntities())
            {
                var unitOfWork = new UnitOfWork(context);
                new Repository<SegmenFeedingHistory>(context, unitOfWork).Insert(new SegmenFeedingHistory { Period = 209912 });
                unitOfWork.SaveChanges();
            }

            Assert.False(SelridexWebApiCorrection.OnAction(209911));
            Assert.True(SelridexWebApiCorrection.OnAction(209912));
        }
    }
}
