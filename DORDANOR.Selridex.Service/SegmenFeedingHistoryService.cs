/*
 * Reads feeding-history records to build period choices. It returns the distinct recorded periods
 * in descending order, and a fixed set of relative month options in which "Last Month" depends on
 * whether any history exists.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Selridex.Service
{
    public class SegmenFeedingHistoryService : Service<SegmenFeedingHistory>, ISegmenFeedingHistoryService
    {
        private readonly IRepositoryAsync<SegmenFeedingHistory> _repository;

        public SegmenFeedingHistoryService(IRepositoryAsync<SegmenFeedingHistory> repository) : base(repository)
        {
            _repository = repository;
        }

        public object GetDataPeriodExistArchive()
        {
            // Every period is loaded newest first, and duplicates are then dropped in memory.
            // GroupBy keeps the order of first appearance, so the result stays descending; for
            // example, 5, 5, 3 gives 5, 3.
            var period = _repository.Queryable().OrderByDescending(x => x.Period).Select(o => o.Period).ToList();
            return period.GroupBy(o => o).Select(x => x.First());
        }

        public IEnumerable<SystemDateModel> GetListSystemDate()
        {
            var histories = this._repository.Queryable().Distinct().ToList();
            List<SystemDateModel> result = new List<SystemDateModel>();

            // "Last Month" (Id -1) is offered only when at least one history row exists. "Current
            // Month" (0) and "Next Month" (1) are always added, in that order.
            if (histories.Any())
            {
                result.Add(new SystemDateModel()
                {
                    Id = "-1",
                    Name = "Last Month",
                });
            }

            result.Add(new SystemDateModel()
            {
                Id = "0",
                Name = "Current Month",
            });

            result.Add(new SystemDateModel()
            {
                Id = "1",
                Name = "Next Month"
            });


            return result;
        }
    }
}
