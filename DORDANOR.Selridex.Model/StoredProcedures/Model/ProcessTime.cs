/*
 * Carries one segment's processing stats from a stored procedure: code, name, row and column
 * counts, start and end times, duration and status.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ProcessTime
    {
        public int SegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Nullable<int> TotalRows { get; set; }
        public Nullable<int> TotalColums { get; set; }
        public Nullable<DateTime> StartDateTime { get; set; }
        public Nullable<DateTime> EndDateTime { get; set; }
        /// <summary>
        /// Duration is a string kept apart from the two times; this class does not compute it from
        /// them.
        /// </summary>
        public string Duration { get; set; }
        public string Status { get; set; }
    }
}
