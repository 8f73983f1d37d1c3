/*
 * Describes one step of a job: its position by Seq, the segment it works on, flags for feeding,
 * validation, text export and housekeeping, and an enable switch. It links to Job through JobId
 * and Job, and to Segmen through SegmenId and Segmen.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class JobStep : Entity
    {
        public int JobStepId { get; set; }
        public Nullable<System.Guid> JobStepGuid { get; set; }
        public Nullable<int> JobId { get; set; }
        public Nullable<int> SegmenId { get; set; }
        public Nullable<int> Seq { get; set; }
        public Nullable<bool> IsFeeding { get; set; }
        public string LengthSegmenDetailId { get; set; }
        public string RegexSegmenDetailId { get; set; }
        public string TitleSegmenDetailId { get; set; }
        public Nullable<bool> IsValidate { get; set; }
        public Nullable<bool> IsExportToTxt { get; set; }
        public Nullable<bool> IsHouseKeeping { get; set; }
        public Nullable<bool> IsEnabled { get; set; }
    
        public virtual Job Job { get; set; }
        public virtual Segmen Segmen { get; set; }
    }
}
