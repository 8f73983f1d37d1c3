/*
 * Declares an asynchronous reporting period file import that returns an int.
 */
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IReportingPeriodFile
    {
        Task<int> ImportReportTablePeriodFile(string fileName, int processBy,bool isFile);
    }
}
