/*
 * EF6 entity for a partial data set keyed by CIF, with a creator id and a set of DataPartialDetail
 * rows that each link it to one Segmen.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class DataPartial : Entity
    {
        public DataPartial()
        {
            this.DataPartialDetail = new HashSet<DataPartialDetail>();
        }

        public int DataPartialId { get; set; }
        public string CIF { get; set; }
        public int? CreatedBy { get; set; }

        public virtual User User { get; set; }
        public virtual ICollection<DataPartialDetail> DataPartialDetail { get; set; }
    }
}
