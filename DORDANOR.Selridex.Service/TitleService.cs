/*
 * Provides title entity operations over an async repository via the generic Service base, with
 * Insert and Update overridden.
 */
using DORDANOR.Selridex.Service.Abstracts;

namespace DORDANOR.Selridex.Service
{
    using global::Repository.Pattern.Repositories;
    using global::Service.Pattern;
    using Model.Entities;

    public class TitleService : Service<Title>, ITitleService
    {
        /// <summary>
        /// Same repository instance the base constructor receives.
        /// </summary>
        private readonly IRepositoryAsync<Title> _repository;
        public TitleService(IRepositoryAsync<Title> repository) : base(repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Both overrides just call the base, so inserts and updates behave exactly as in the
        /// generic service.
        /// </summary>
        public override void Insert(Title entity)
        {
            base.Insert(entity);
        }

        public override void Update(Title entity)
        {
            base.Update(entity);
        }
    }
}
