/*
 * Makes ReferenceHistory entities available through the generic Service base, which gets the
 * injected asynchronous repository; all operations are inherited from that base, since this class
 * adds or overrides nothing.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class ReferenceHistoryService : Service<ReferenceHistory>, IReferenceHistoryService
    {
        private readonly IRepositoryAsync<ReferenceHistory> _repository;

        public ReferenceHistoryService(IRepositoryAsync<ReferenceHistory> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
