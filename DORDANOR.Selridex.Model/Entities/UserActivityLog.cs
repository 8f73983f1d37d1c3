/*
 * Holds one user activity log row: time, thread, level, logger, calling method, user, action,
 * message and exception text, with an optional company id.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class UserActivityLog : Entity
    {
        public int Id { get; set; }
        /// <summary>
        /// Date is not nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime Date { get; set; }
        public string Thread { get; set; }
        public string Level { get; set; }
        public string Method { get; set; }
        public string User { get; set; }
        public string Logger { get; set; }
        public string Action { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public Nullable<int> CompanyId { get; set; }
    }
}
