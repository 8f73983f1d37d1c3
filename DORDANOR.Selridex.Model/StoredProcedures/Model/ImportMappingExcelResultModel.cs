/*
 * Records the outcome of importing one code: its status, any error message, and who processed it
 * and when.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ImportMappingExcelResultModel
    {
        private string _code;
        private string _status;
        private string _errorMessage;
        private int _processBy;
        /// <summary>
        /// ProcessDate is not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        private DateTime _processDate;

        public string Code { get => _code; set => _code = value; }
        public string Status { get => _status; set => _status = value; }
        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
        public int ProcessBy { get => _processBy; set => _processBy = value; }
        public DateTime ProcessDate { get => _processDate; set => _processDate = value; }
    }
}
