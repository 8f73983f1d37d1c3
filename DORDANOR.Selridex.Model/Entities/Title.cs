/*
 * Entity for a title code, optionally scoped to a company, with creation and modification audit
 * fields.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class Title : Entity
    {
        public int TitleId { get; set; }
        public string Code { get; set; }
        public Nullable<int> CompanyId { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    
        public virtual Company Company { get; set; }
        /// <summary>
        /// Neither User nor User1 matches CreatedBy or ModifiedBy by naming convention, so confirm
        /// which column each one uses before relying on it.
        /// </summary>
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
