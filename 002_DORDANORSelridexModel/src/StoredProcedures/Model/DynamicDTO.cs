using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    /// <summary>
    /// Column and Data are untyped sequences, so their shape depends entirely on whatever fills
    /// them.
    /// </summary>
    public class DynamicDto
    {
        public IEnumerable<object> Column { get; set; }
        public IEnumerable<object> Data { get; set; }
    }
}
