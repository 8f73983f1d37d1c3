/*
 * Extension methods on the Company repository stage company changes on the repository's EF6
 * context without saving them. UpdateRegulatorCompany loads the stored company with its regulators
 * and brings that set in line with the incoming one by RegulatorId. It then copies scalar values
 * across and replaces every CompanyReportingType row, marking the old rows Deleted and the
 * incoming ones Added. InsertAll attaches a new company as Added, fills Version from a database
 * routine when an AppTitle was supplied, and attaches the reporting types on their own. Both
 * methods set EF entry state and the pattern's ObjectState together and then call SyncObjectState.
 */
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Utilities;
using Repository.Pattern.DataContext;
using Repository.Pattern.Ef6;
using Repository.Pattern.Repositories;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class CompanyRepository
    {
        public static void UpdateRegulatorCompany(this IRepository<Company> repository, Company company)
        {
            var queryable = repository.GetRepository<Company>().Queryable();
            var context = repository.GetContext();
            // A null context or an unknown CompanyId makes the whole call a silent no-op.
            if (context == null)
            {
                return;
            }

            var dbSetRegulator = ((DbContext)context).Set<Regulator>();
            var existing = queryable.Include("Regulator").FirstOrDefault(s => s.CompanyId == company.CompanyId);

            if (existing == null)
            {
                return;
            }

            // For example, stored regulators {1,2,3} and incoming {2,4} give deleteReg {1,3} and
            // addReg {4}, and regulator 2 is left as it is.
            var deleteReg = existing.Regulator.Except(company.Regulator, del => del.RegulatorId).ToList();
            var addReg = company.Regulator.Except(existing.Regulator, add => add.RegulatorId).ToList();

            // Removing a regulator only unlinks it from the company's collection; the regulator
            // rows themselves are not marked Deleted.
            deleteReg.ForEach(c => existing.Regulator.Remove(c));

            foreach (var reg in addReg)
            {
                // Attaching a detached regulator puts it in the Unchanged state, so EF links the
                // existing row instead of inserting a new regulator.
                if (((DbContext)context).Entry(reg).State == EntityState.Detached)
                    dbSetRegulator.Attach(reg);

                existing.Regulator.Add(reg);
            }

            existing.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            var dbEntityEntry = ((DbContext)context).Entry(existing);
            // SetValues copies only scalar properties, so it does not overwrite the regulator
            // collection edited above.
            dbEntityEntry.CurrentValues.SetValues(company);

            // Reporting types are replaced wholesale rather than compared, so even rows identical
            // to incoming ones are deleted and then added again.
            var entitiesReportType = repository.GetRepository<CompanyReportingType>().Queryable().Where(o => o.CompanyId == company.CompanyId).ToList();
            var reportingTypeRepo = ((DbContext)context).Set<CompanyReportingType>();
            foreach (var rep in entitiesReportType)
            {
                ((DbContext)context).Entry(rep).State = EntityState.Deleted;
                rep.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
                reportingTypeRepo.Attach(rep);
                context.SyncObjectState(rep);
            }            

            entitiesReportType = company.CompanyReportingType.ToList();
            foreach (var entity in entitiesReportType)
            {
                ((DbContext)context).Entry(entity).State = EntityState.Added;
                entity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;

                if (((DbContext)context).Entry(entity).State == EntityState.Detached)
                    reportingTypeRepo.Attach(entity);

                context.SyncObjectState(entity);
            }
        }

        public static void InsertAll(this IRepository<Company> repository, Company entity)
        {
            var dataContext = repository.GetContext();
            // The reporting types are copied out and the navigations are cleared before the
            // company is attached, so Attach does not pull them into the graph. The reporting
            // types are attached separately at the end.
            var reportingTypes = entity.CompanyReportingType.ToList();

            // clear CompanyReportingType
            entity.CompanyReportingType = null;

            // check AppTitle
            bool isNew = entity.AppTitle == null ? false : true;
            // isNew is true only when an AppTitle was supplied, and that flag alone decides
            // whether Version is built.
            entity.AppTitle = null;

            //insert company
            if (dataContext == null)
            {
                // Returning here leaves the caller's entity with its CompanyReportingType and
                // AppTitle already cleared.
                return;
            }

            var dbSet = ((DbContext)dataContext).Set<Company>();
            entity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;

            // Get or Attach and sync state
            dbSet.Attach(entity);
            ((IDataContext)dataContext).SyncObjectState(entity);

            // update license version
            if (isNew)
            {
                // Update company version with licensing data
                SelridexEntities dbContext = new SelridexEntities();
                // Version comes from a database routine called on a separate new context with the
                // company's current CompanyId.
                entity.Version = dbContext.BuildCompanyVersion(entity.CompanyId);

                ((DbContext)dataContext).Entry(entity).State = EntityState.Added;
                entity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;

                // Get or Attach and sync state
                if (((DbContext)dataContext).Entry(entity).State == EntityState.Detached)
                    dbSet.Attach(entity);

                ((IDataContext)dataContext).SyncObjectState(entity);
            }            

            //save all CompanyReportingType
            var detailrepo = ((DbContext)dataContext).Set<CompanyReportingType>();
            foreach (var rep in reportingTypes)
            {
                // Each reporting type is attached and then set to Added through SyncObjectState,
                // so it is inserted together with the company.
                rep.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                detailrepo.Attach(rep);
                ((IDataContext)dataContext).SyncObjectState(rep);
            }
        }
    }
}
