/*
 * Makes FileNameHeader entities available through the generic Service base, handing it the
 * injected asynchronous repository; all operations come from that base, and none are added or
 * overridden here.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class FileNameHeaderService : Service<FileNameHeader>, IFileNameHeaderService
    {
        private readonly IRepositoryAsync<FileNameHeader> _repository;

        public FileNameHeaderService(IRepositoryAsync<FileNameHeader> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
