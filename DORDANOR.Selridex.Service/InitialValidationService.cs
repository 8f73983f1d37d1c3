/*
 * Serves InitialConditional entities through the generic Service base, but sends Insert and Update
 * to the repository extension methods InsertValidation and UpdateValidation instead of the base
 * implementations.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class InitialValidationService : Service<InitialConditional>, IInitialValidationService
    {
        private readonly IRepositoryAsync<InitialConditional> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public InitialValidationService(IRepositoryAsync<InitialConditional> repository, ICustomStoredProcedure customStoredProcedures)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }

        /// <summary>
        /// These are overrides, so code that calls Insert or Update through the base type or
        /// through IInitialValidationService still reaches the validation-specific save and not the
        /// base one.
        /// </summary>
        public override void Insert(InitialConditional entity)
        {
           _repository.InsertValidation(entity);
        }

        public override void Update(InitialConditional entity)
        {
           _repository.UpdateValidation(entity);
        }
    }
}
