/*
 * Contract for DataPartial entities: paged search by noCifDebitur, paged per-segmen listings by
 * company, year and month, paged feedback rows, and removal of a segmen's detail by partial code.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IDataPartialService : IService<DataPartial>
    {
        Data<DataPartial> SearchDataPartial(string noCifDebitur, int pageIndex, int pageSize);
        Data<PartialDataSegmen> GetListDataPartialSegmen(int companyId, int year, int month, int pageNumber, int pageSize);
        Data<DynamicDto> GetListDataPartialFeedback(int segmenId, int pageNumber, int pageSize);
        void DeleteDetailDataPartial(int segmenId, string partialCode);
    }
}
