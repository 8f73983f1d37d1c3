/*
 * Serves JobNotification entities through the generic Service base and adds two calls that pass a
 * notification type, a count and a company id to repository extension methods, one to update and
 * one to mark done.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service
{
    public class JobNotificationService : Service<JobNotification>, IJobNotificationService
    {
        private readonly IRepositoryAsync<JobNotification> _repository;

        public JobNotificationService(IRepositoryAsync<JobNotification> repository)
            : base(repository)
        {
            _repository = repository;
        }

        public void UpdateJobNotification(int typeJobNotification, int count, int companyId)
        {
            // The parameters arrive in the order type, count, company but are forwarded as count,
            // company, type; all three are int, so a swap compiles silently.
            _repository.UpdateJobNotification(count, companyId, typeJobNotification);
        }

        public void DoneJobNotification(int typeJobNotification, int count, int companyId)
        {
            _repository.DoneJobNotification(count, companyId, typeJobNotification);
        }
    }
}
