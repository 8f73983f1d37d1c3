/*
 * Entity class describing one file tied to a segment and period, with its name, header text, row
 * counts, start and end rows, size and modification time. Every column except the integer key is
 * nullable.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class SegmenFileHistory : Entity
    {
        public int SegmenFileHistoryId { get; set; }
        public Nullable<int> SegmenId { get; set; }
        public Nullable<int> Period { get; set; }
        public string FileName { get; set; }
        public string Header { get; set; }
        public Nullable<int> TotalRowSegmen { get; set; }
        public Nullable<int> TotalRowFile { get; set; }
        public Nullable<int> StartRow { get; set; }
        public Nullable<int> EndRow { get; set; }
        public Nullable<int> FileSize { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
    
        /// <summary>
        /// Virtual so EF6 proxies can lazy-load the owning segment; by naming convention it pairs
        /// with the SegmenId column.
        /// </summary>
        public virtual Segmen Segmen { get; set; }
    }
}
