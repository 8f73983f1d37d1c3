/*
 * Gives DataPartialDetail entities the generic Service base behaviour over an injected async
 * repository, which is passed to the base and also kept in a field.
 */
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class DataPartialDetailService : Service<DataPartialDetail>, IDataPartialDetailService
    {
        private readonly IRepositoryAsync<DataPartialDetail> _repository;

        public DataPartialDetailService(IRepositoryAsync<DataPartialDetail> repository)
            : base(repository)
        {
            _repository = repository;
        }

        
    }
}
