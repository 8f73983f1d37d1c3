/*
 * Checks the entity context directly through the generic repository and unit of work, both built
 * over one shared context. One test loads a user by name through the user service and reads its
 * role, company and group navigation data. The other records a fed period and checks the
 * correction gate against it.
 */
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
                // The admin's single group must hold every row of NavigationDetail, since its
                // count is compared with the whole table; an unknown name gives null, not an
                // exception.
                Assert.Equal(context.NavigationDetail.Count(), admin.Group2.Single().NavigationDetail.Count);
                Assert.Null(users.FindByName("admin-nobody"));
            }
        }

        [Fact]
        public void CorrectionIsAllowedFromTheLastFedPeriodOn()
        {
            using (var context = new SelridexEntities())
            {
                var unitOfWork = new UnitOfWork(context);
                // 209912 is yyyymm for December 2099, so it is the latest fed period; the month
                // before is refused and the same month allowed.
                new Repository<SegmenFeedingHistory>(context, unitOfWork).Insert(new SegmenFeedingHistory { Period = 209912 });
                unitOfWork.SaveChanges();
            }

            Assert.False(SelridexWebApiCorrection.OnAction(209911));
            Assert.True(SelridexWebApiCorrection.OnAction(209912));
        }
    }
}
