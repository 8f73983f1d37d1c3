/*
 * Serves JobStep entities through the generic Service base, which gets the injected asynchronous
 * repository; this class adds and overrides nothing, so all behaviour is inherited.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class JobStepService : Service<JobStep>, IJobStepService
    {
        private readonly IRepositoryAsync<JobStep> _repository;

        public JobStepService(IRepositoryAsync<JobStep> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
