/*
 * Serves reporting-period file records. It can list one entry per distinct period, or list records
 * with their User1 navigation loaded, optionally narrowed to one period. It can also start an
 * import through the stored-procedure wrapper. Reads go through the injected repository, and the
 * import is handed entirely to ICustomStoredProcedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.StoredProcedures.Context;

namespace DORDANOR.Selridex.Service
{
    public class ReportingPeriodFileService : Service<ReportingPeriodFile>, IReportingPeriodFileService, IReportingPeriodFile
    {
        private readonly IRepositoryAsync<ReportingPeriodFile> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public ReportingPeriodFileService(IRepositoryAsync<ReportingPeriodFile> repository, ICustomStoredProcedure customStoredProcedures) : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }
        public IEnumerable<PeriodModel> GetListPeriod()
        {
            // Groups the rows by Period and keeps the first row of each group, so each period
            // appears once with the ReportingFileId of whichever row comes first in that group.
            // For example, rows (id 1, period 3) and (id 2, period 3) yield a single PeriodModel
            // for period 3.
            return _repository.Queryable().GroupBy(g => g.Period).Select(s => s.FirstOrDefault()).Select(x => new PeriodModel()
            {
                ReportingFileId = x.ReportingFileId,
                Period = x.Period
            }).AsQueryable();
        }

        public IEnumerable<ReportingPeriodFile> GetListDataReportingPeriodFiles(int? period)
        {
            // A null period returns every record; otherwise only records whose Period equals the
            // given value are returned.
            if (period != null)
                return this._repository.Query().Include(u => u.User1)
                        .Select().Where(x => x.Period == period);
            else
                return this._repository.Query().Include(u => u.User1)
                .Select();
        }

        public async Task<int> ImportReportTablePeriodFile(string fileName, int processBy, bool isFile)
        {
            // Passes the file name, processing user and isFile flag unchanged, and returns the
            // integer the stored-procedure wrapper yields.
            return await _customStoredProcedures.ImportReportTablePeriodFile(fileName,processBy,isFile);
        }
    }
}
