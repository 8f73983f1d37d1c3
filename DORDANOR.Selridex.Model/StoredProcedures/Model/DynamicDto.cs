/*
 * Carries two untyped dynamic sequences, Column and Data, so result shapes need no fixed class.
 */
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class DynamicDto
    {
        public IEnumerable<dynamic> Column { get; set; }
        public IEnumerable<dynamic> Data { get; set; }
    }
}
