/*
 * Exposes SegmenFileHistory entities through the generic Service base, declaring nothing beyond
 * its constructor.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class SegmenFileHistoryService : Service<SegmenFileHistory>, ISegmenFileHistoryService
    {
        private readonly IRepositoryAsync<SegmenFileHistory> _repository;

        /// <summary>
        /// The repository is passed to the base class and also stored locally.
        /// </summary>
        public SegmenFileHistoryService(IRepositoryAsync<SegmenFileHistory> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
