/*
 * Entity linking a column of one segment to a column of another by segment code strings rather
 * than ids, so it has no navigation properties.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class SegmentRelation : Entity
    {
        public int SegmentRelationId { get; set; }
        public string SourceSegmenCode { get; set; }
        public string SourceColumnName { get; set; }
        public string DestSegmenCode { get; set; }
        public string DestColumnName { get; set; }
    }
}
