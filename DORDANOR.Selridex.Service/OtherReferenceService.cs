/*
 * Serves OtherReference entities through the generic Service base, passing it the injected
 * asynchronous repository; no member is added or overridden, so all behaviour comes from the base.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class OtherReferenceService : Service<OtherReference>, IOtherReferenceService
    {
        private readonly IRepositoryAsync<OtherReference> _repository;

        public OtherReferenceService(IRepositoryAsync<OtherReference> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
