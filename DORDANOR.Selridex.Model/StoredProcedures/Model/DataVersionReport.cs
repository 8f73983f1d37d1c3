/*
 * Holds one version entry with who modified it and when; Version and ModifiedDate are nullable.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class DataVersionReport
    {
        public int? Version { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }
}
