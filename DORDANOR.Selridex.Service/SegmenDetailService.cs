/*
 * Gives access to SegmenDetail entities but blocks writes. The Insert, Update and Delete overrides
 * each throw MethodAccessException instead of calling the base Service.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;
using System;

namespace DORDANOR.Selridex.Service
{
    public class SegmenDetailService : Service<SegmenDetail>, ISegmenDetailService
    {
        private readonly IRepositoryAsync<SegmenDetail> _repository;

        public SegmenDetailService(IRepositoryAsync<SegmenDetail> repository) : base(repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Calling Update, Insert or Delete through this service throws at once, so none of these
        /// three paths reaches the repository.
        /// </summary>
        public override void Update(SegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }

        public override void Insert(SegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }

        public override void Delete(SegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }
    }
}
