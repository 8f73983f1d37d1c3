using System.Collections.Generic;


namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    /// <summary>
    /// Search request scoped to one segment. Each SelridexRepositorySearch entry holds one column
    /// condition.
    /// </summary>
    public class SelridexRepository
    {
        public int SegmenId { get; set; }
        public IEnumerable<SelridexRepositorySearch> SelridexRepositorySearch { get; set; }
    }

    /// <summary>
    /// Operator and AndOr are plain strings, so this class accepts any value.
    /// </summary>
    public class SelridexRepositorySearch
    {
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
        public string Operator { get; set; }
        public string AndOr { get; set; }
    }
}
