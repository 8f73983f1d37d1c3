/*
 * Holds one segment validation run record: its id, segment, period, type, result text, start and
 * end times, and the processing user's id and name, as simple properties over private fields.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ValidationInformationProcess
    {
        private int segmenValidationResultId;
        private int? segmenId;
        private int? period;
        private string type;
        private string result;
        private DateTime? start;
        private DateTime? end;
        private int? processBy;
        private string processByName;

        /// <summary>
        /// The id is the one non-nullable value and reads 0 until set; the other numeric and date
        /// members are nullable and start as null.
        /// </summary>
        public int SegmenValidationResultId { get => segmenValidationResultId; set => segmenValidationResultId = value; }
        public int? SegmenId { get => segmenId; set => segmenId = value; }
        public int? Period { get => period; set => period = value; }
        public string Type { get => type; set => type = value; }
        public string Result { get => result; set => result = value; }
        public DateTime? Start { get => start; set => start = value; }
        public DateTime? End { get => end; set => end = value; }
        public int? ProcessBy { get => processBy; set => processBy = value; }
        public string ProcessByName { get => processByName; set => processByName = value; }
    }
}
