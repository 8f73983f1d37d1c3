/*
 * EF6 entity for a company's file name header, with audit fields. Its parts are
 * FileNameHeaderDetail rows, each pointing to an OtherReference and carrying an Order.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class FileNameHeader : Entity
    {
        public FileNameHeader()
        {
            // Starts empty so details can be added to a new header before saving.
            this.FileNameHeaderDetail = new HashSet<FileNameHeaderDetail>();
        }

        public int FileNameHeaderId { get; set; }
        public int? CompanyId { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }

        public virtual Company Company { get; set; }
        public virtual ICollection<FileNameHeaderDetail> FileNameHeaderDetail { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
