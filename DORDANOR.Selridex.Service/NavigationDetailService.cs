/*
 * Makes NavigationDetail entities available through the generic Service base, handing it the
 * injected asynchronous repository; every operation is inherited from that base, with nothing
 * added or overridden here.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class NavigationDetailService : Service<NavigationDetail>, INavigationDetailService
    {
        private readonly IRepositoryAsync<NavigationDetail> _repository;

        public NavigationDetailService(IRepositoryAsync<NavigationDetail> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
