/*
 * Adjusts per-company job counters held on a JobNotification row. UpdateJobNotification adds count
 * to the counter chosen by typeJobNotification and passes the row to repository.Update.
 * DoneJobNotification subtracts count from the same counter and marks the row Modified directly in
 * the context. Codes 1 to 7 each pick one counter; any other code leaves the counters unchanged.
 * Both return without change when the context is null or no row exists for the company.
 */
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.DataContext;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class JobNotificationRepository
    {
        /// <summary>
        /// A negative count lowers the counter, since it is added as given.
        /// </summary>
        public static void UpdateJobNotification(this global::Repository.Pattern.Repositories.IRepository<JobNotification> repository, int count, int companyId, int typeJobNotification)
        {
            var context = repository.GetContext();

            if (context == null) return;
            // The first row with this company is taken; if none exists, nothing changes.
            var dbEntity = repository.GetRepository<JobNotification>().Queryable().FirstOrDefault(o => o.CompanyId == companyId);
            if (dbEntity == null) return;

            // Example: type 3 with count 2 turns a JobFileExcelCount of 5 into 7.
            if (typeJobNotification == 1)
                dbEntity.JobFeedingCount = dbEntity.JobFeedingCount + count;
            else if (typeJobNotification == 2)
                dbEntity.JobValidationCount = dbEntity.JobValidationCount + count;
            else if (typeJobNotification == 3)
                dbEntity.JobFileExcelCount = dbEntity.JobFileExcelCount + count;
            else if (typeJobNotification == 4)
                dbEntity.JobFileTextCount = dbEntity.JobFileTextCount + count;
            else if (typeJobNotification == 5)
                dbEntity.JobArchiveCount = dbEntity.JobArchiveCount + count;
            else if (typeJobNotification == 6)
                dbEntity.JobGenerateCount = dbEntity.JobGenerateCount + count;
            else if (typeJobNotification == 7)
                dbEntity.JobUploadExcelCount = dbEntity.JobUploadExcelCount + count;

            // For codes outside 1 to 7, the unchanged row is still passed to Update.
            repository.Update(dbEntity);
        }

        public static void DoneJobNotification(this global::Repository.Pattern.Repositories.IRepository<JobNotification> repository, int count, int companyId, int typeJobNotification)
        {
            var context = repository.GetContext();

            if (context == null) return;
            // This is the same lookup as in UpdateJobNotification: the first row for the company.
            var dbEntity = repository.GetRepository<JobNotification>().Queryable().FirstOrDefault(o => o.CompanyId == companyId);
            if (dbEntity == null) return;

            // Example: type 1 with count 2 turns a JobFeedingCount of 5 into 3; no lower bound is
            // checked, so a counter can drop below zero.
            if (typeJobNotification == 1)
                dbEntity.JobFeedingCount = dbEntity.JobFeedingCount - count;
            else if (typeJobNotification == 2)
                dbEntity.JobValidationCount = dbEntity.JobValidationCount - count;
            else if (typeJobNotification == 3)
                dbEntity.JobFileExcelCount = dbEntity.JobFileExcelCount - count;
            else if (typeJobNotification == 4)
                dbEntity.JobFileTextCount = dbEntity.JobFileTextCount - count;
            else if (typeJobNotification == 5)
                dbEntity.JobArchiveCount = dbEntity.JobArchiveCount - count;
            else if (typeJobNotification == 6)
                dbEntity.JobGenerateCount = dbEntity.JobGenerateCount - count;
            else if (typeJobNotification == 7)
                dbEntity.JobUploadExcelCount = dbEntity.JobUploadExcelCount - count;
            
            ((DbContext)context).Entry(dbEntity).State = System.Data.Entity.EntityState.Modified;
            // The row is marked Modified in both the EF entry and ObjectState here, instead of
            // going through repository.Update as the method above does.
            dbEntity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            var dbEntry = ((DbContext)context).Entry(dbEntity);
        }
    }
}
