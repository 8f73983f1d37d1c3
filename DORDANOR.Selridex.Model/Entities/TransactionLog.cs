/*
 * Entity recording one logged action, with its module, action, evidence, any error message and
 * failed query, and who ran it and when.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class TransactionLog : Entity
    {
        public int TransactionLog1 { get; set; }
        public string Module { get; set; }
        public string Action { get; set; }
        public string Evidence { get; set; }
        public string ErrorMessage { get; set; }
        public string FailedQuery { get; set; }
        public Nullable<int> ProcessBy { get; set; }
        /// <summary>
        /// Apart from the integer column above, ProcessDate is the only non-nullable value, so each
        /// log row must carry a date.
        /// </summary>
        public System.DateTime ProcessDate { get; set; }
    }
}
