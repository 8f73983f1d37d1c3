/*
 * Bundles the inputs for generating one segmen for one period: which checks are switched on, the
 * detail ids they apply to, and who runs it.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class GenerateParam
    {
        private int _segmenId;
        private int _period;
        /// <summary>
        /// Data type, regex and title checks each pair a flag with a string of detail ids; the PK
        /// and mandatory checks have only a flag.
        /// </summary>
        private bool _isEnableDataType;
        /// <summary>
        /// These ids are strings, while ReplacementQuery.SegmenDetailId is an int, so any
        /// conversion is up to the caller.
        /// </summary>
        private string _dataTypeSegmenDetailId;
        private bool _isEnableRegex;
        private string _regexSegmenDetailId;
        private bool _isEnablePK;
        private bool _isEnableMandatory;
        private bool _isEnableTitle;
        private string _titleSegmenDetailId;
        private int _processBy;

        public int SegmenId { get => _segmenId; set => _segmenId = value; }
        public int Period { get => _period; set => _period = value; }
        public bool IsEnableDataType { get => _isEnableDataType; set => _isEnableDataType = value; }
        public string DataTypeSegmenDetailId { get => _dataTypeSegmenDetailId; set => _dataTypeSegmenDetailId = value; }
        public bool IsEnableRegex { get => _isEnableRegex; set => _isEnableRegex = value; }
        public string RegexSegmenDetailId { get => _regexSegmenDetailId; set => _regexSegmenDetailId = value; }
        public bool IsEnablePK { get => _isEnablePK; set => _isEnablePK = value; }
        public bool IsEnableMandatory { get => _isEnableMandatory; set => _isEnableMandatory = value; }
        public bool IsEnableTitle { get => _isEnableTitle; set => _isEnableTitle = value; }
        public string TitleSegmenDetailId { get => _titleSegmenDetailId; set => _titleSegmenDetailId = value; }
        public int ProcessBy { get => _processBy; set => _processBy = value; }
    }
}
