/*
 * Entity recording a single column change: segment, process type, table, primary key text, column
 * name, old and new values, and who created it and when.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using Repository.Pattern.Ef6;
    using System;
    
    public partial class TransactionLogRepository: Entity
    {
        public int Id { get; set; }
        public Nullable<int> SegmenId { get; set; }
        public string ProcessType { get; set; }
        public string TableName { get; set; }
        public string PK { get; set; }
        public string ColumName { get; set; }
        /// <summary>
        /// OldValue and NewValue are strings, so values from columns of any type are stored as
        /// text.
        /// </summary>
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
    }
}
