/*
 * Serves InitialSegmen entities through the generic Service base and adds two saves that hand
 * entities to repository extension methods: column data through the segment repository, and header
 * data through a repository for InitialFileNameHeader.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class InitialSegmenService : Service<InitialSegmen>, IInitialSegmenService
    {
        private readonly IRepositoryAsync<InitialSegmen> _repository;

        public InitialSegmenService(IRepositoryAsync<InitialSegmen> repository)
            : base(repository)
        {
            _repository = repository;
        }

        public void SaveColumns(InitialSegmen entity)
        {
            _repository.SaveColumns(entity);
        }

        public void SaveHeader(InitialFileNameHeader fileNameHeader)
        {
            // GetRepository is asked for the InitialFileNameHeader repository because
            // InitialSaveHeader is called on that entity type, not on the InitialSegmen repository
            // this service holds.
            var repo = _repository.GetRepository<InitialFileNameHeader>();
            repo.InitialSaveHeader(fileNameHeader);
        } 
    }
}
