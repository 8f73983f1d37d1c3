/*
 * Extends the TransactionLogRepository entity with a ModifiedByName string.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class TransactionLogRepositoryCustom : Entities.TransactionLogRepository
    {
        public string ModifiedByName { get; set; }
    }
}
