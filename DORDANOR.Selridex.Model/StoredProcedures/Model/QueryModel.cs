/*
 * Holds a segmen detail id, a query text to substitute and its result string.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ReplacementQuery
    {
        private int _segmenDetailId;
        private string _replaceQuery;
        private string _result;

        public int SegmenDetailId { get => _segmenDetailId; set => _segmenDetailId = value; }
        public string ReplaceQuery { get => _replaceQuery; set => _replaceQuery = value; }
        public string Result { get => _result; set => _result = value; }
    }

    /// <summary>
    /// Adds nothing, so it behaves exactly like ReplacementQuery and can be passed wherever one is
    /// expected.
    /// </summary>
    public class ConditionalQuery : ReplacementQuery
    {

    }
}
