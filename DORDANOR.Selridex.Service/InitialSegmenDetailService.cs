/*
 * Lets InitialSegmenDetail entities go through the generic Service base while refusing changes:
 * Insert, Update and Delete are overridden to throw MethodAccessException, so none of them reaches
 * the repository.
 */
using System;
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class InitialSegmenDetailService : Service<InitialSegmenDetail>, IInitialSegmenDetailService
    {
        private readonly IRepositoryAsync<InitialSegmenDetail> _repository;

        public InitialSegmenDetailService(IRepositoryAsync<InitialSegmenDetail> repository)
            : base(repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Because these are overrides, a caller holding this object as the base type or the
        /// interface hits the exception too; other inherited members keep the base behaviour.
        /// </summary>
        public override void Update(InitialSegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }

        public override void Insert(InitialSegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }

        public override void Delete(InitialSegmenDetail entity)
        {
            throw new MethodAccessException("Doesn't allowed to access !!");
        }
    }
}
