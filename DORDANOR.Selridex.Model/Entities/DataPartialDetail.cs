/*
 * EF6 link entity joining a DataPartial to a Segmen. Both keys are nullable, so either side may be
 * unset.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class DataPartialDetail : Entity
    {
        public int DataPartialDetailId { get; set; }
        public int? DataPartialId { get; set; }
        public int? SegmenId { get; set; }

        public virtual DataPartial DataPartial { get; set; }
        public virtual Segmen Segmen { get; set; }
    }
}
