/*
 * Declares the company service contract over the generic Company service: two asynchronous calls
 * that yield an int, and a synchronous RemoveVersion taking a company id.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class Company Service Interface
    /// </summary>
    public interface ICompanyService : IService<Company>
    {
        Task<int> GenerateInitialData(Company entity);
        Task<int> DeleteCompany(int companyId);

        void RemoveVersion(int companyId);
    }
}
