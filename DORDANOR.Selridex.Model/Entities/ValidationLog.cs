/*
 * Holds one validation log row for a segment: time, thread, level, logger, segment id and code,
 * period, message, exception and run time, with an optional company id.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class ValidationLog : Entity
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public string Thread { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        /// <summary>
        /// SegmenId and Period are nullable, so a row can have no segment or period.
        /// </summary>
        public Nullable<int> SegmenId { get; set; }
        public string SegmenCode { get; set; }
        public Nullable<int> Period { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public string Runtime { get; set; }
        public Nullable<int> CompanyId { get; set; }
    }
}
