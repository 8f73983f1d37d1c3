/*
 * Holds three flat shapes for file work: where an export is written and which page it covers, the
 * parameters of a download request, and one line of a report listing produced files.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class FileExport
    {
        private string _fullPath;
        private string _fileName;
        private string _extension;
        /// <summary>
        /// Both paging values are int and default to 0 when left unset.
        /// </summary>
        private int _pageSize;
        private int _pageNumber;

        public string FullPath { get => _fullPath; set => _fullPath = value; }
        public string FileName { get => _fileName; set => _fileName = value; }
        public string Extension { get => _extension; set => _extension = value; }
        public int PageSize { get => _pageSize; set => _pageSize = value; }
        public int PageNumber { get => _pageNumber; set => _pageNumber = value; }
    }

    public class FileDownload
    {
        /// <summary>
        /// Segmen ids travel as one string rather than a list, so the code building it and the code
        /// reading it must agree on its format.
        /// </summary>
        private string _segmenIds;
        private int _period;
        private int _extensionType;  
        private int _fileType;
        private int _userId;
        private int _companyId;

        public string SegmenIds { get => _segmenIds; set => _segmenIds = value; }
        public int Period { get => _period; set => _period = value; }
        public int ExtensionType { get => _extensionType; set => _extensionType = value; }
        public int FileType { get => _fileType; set => _fileType = value; }
        public int UserId { get => _userId; set => _userId = value; }
        public int CompanyId { get => _companyId; set => _companyId = value; }
    }

    public class OJKFileReport
    {
        private int _segmenId;
        private string _fileName;
        /// <summary>
        /// The file size is kept as text, so any numeric use requires parsing.
        /// </summary>
        private string _fileSize;
        private string _status;

        public int SegmenId { get => _segmenId; set => _segmenId = value; }
        public string FileName { get => _fileName; set => _fileName = value; }
        public string FIleSize { get => _fileSize; set => _fileSize = value; }
        public string Status { get => _status; set => _status = value; }
    }
}
