/*
 * EF6 entity for an initial segment: code, name, an optional reportable period id, and its
 * InitialSegmenDetail columns in a set the constructor creates empty.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialSegmen : Entity
    {
        public InitialSegmen()
        {
            this.InitialSegmenDetail = new HashSet<InitialSegmenDetail>();
        }

        public int InitialSegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? ReportablePeriodId { get; set; }

        public virtual ICollection<InitialSegmenDetail> InitialSegmenDetail { get; set; }
    }
}
