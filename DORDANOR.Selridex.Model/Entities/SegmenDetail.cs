/*
 * Data entity for one column definition belonging to a Segmen, joined through SegmenId. It stores
 * the column's name, type, format, length and key flags, a Regex string, an optional data source
 * with source table and column names, text-replacement settings, a default value and a sequence.
 * The constructor starts the Conditional collection as an empty HashSet so conditions can be
 * attached to a new instance.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class SegmenDetail : Entity
    {
        public SegmenDetail()
        {
            this.Conditional = new HashSet<Conditional>();
        }
    
        public int SegmenDetailId { get; set; }
        /// <summary>
        /// A required int, so every detail row carries a SegmenId even when the Segmen reference is
        /// not loaded.
        /// </summary>
        public int SegmenId { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public string ColumnFormat { get; set; }
        public Nullable<int> Length { get; set; }
        public Nullable<bool> IsPrimaryKey { get; set; }
        public string MCO { get; set; }
        public string ReferenceCategory { get; set; }
        public string Regex { get; set; }
        public string Description { get; set; }
        public Nullable<int> Version { get; set; }
        public Nullable<int> DataSourceId { get; set; }
        public string SourceTableName { get; set; }
        public string SourceColumnName { get; set; }
        public string ReplaceQuery { get; set; }
        /// <summary>
        /// FindChar, ReplaceTo and IsReplaceActive are independent fields, and nothing here
        /// requires both strings to be set when IsReplaceActive is true.
        /// </summary>
        public string FindChar { get; set; }
        public string ReplaceTo { get; set; }
        public Nullable<bool> IsReplaceActive { get; set; }
        public Nullable<bool> IsDefault { get; set; }
        public string DefaultValue { get; set; }
        public Nullable<bool> IsPartialKeyColumn { get; set; }
        public Nullable<int> Sequence { get; set; }
        public Nullable<bool> IsReported { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    
        public virtual Segmen Segmen { get; set; }
        public virtual DataSource DataSource { get; set; }
        public virtual ICollection<Conditional> Conditional { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
