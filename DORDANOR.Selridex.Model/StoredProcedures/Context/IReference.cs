/*
 * Declares an import of reference data from a file URL for one company.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IReference
    {
        void ImportReference(string fileUrl, int companyId);
    }
}
