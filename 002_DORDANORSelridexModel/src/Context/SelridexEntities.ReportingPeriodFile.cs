using DORDANOR.Selridex.Model.StoredProcedures.Context;
using System.Threading.Tasks;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IReportingPeriodFile
    {
        public Task<int> ImportReportTablePeriodFile(string fileName, int processBy,bool isFile)
        {
            throw new NotImplementedException("ImportReportTablePeriodFile");
        }
    }
}
