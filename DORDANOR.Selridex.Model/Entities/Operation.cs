/*
 * Holds one operation row as a flat set of values read and written through public properties over
 * private backing fields, with no navigation collections and no logic of its own.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    
    public class Operation : Repository.Pattern.Ef6.Entity
    {
        private int _operationId;
        private string _code;
        private string _name;
        private string _label;
        private string _negationCode;
        private string _type;
        /// <summary>
        /// Nullable, so three states stay apart: true, false, and null when no value has been
        /// stored.
        /// </summary>
        private Nullable<bool> _isEnableValue;
        private string _typeDetail;

        public int OperationId { get => _operationId; set => _operationId = value; }
        public string Code { get => _code; set => _code = value; }
        public string Name { get => _name; set => _name = value; }
        public string Label { get => _label; set => _label = value; }
        public string NegationCode { get => _negationCode; set => _negationCode = value; }
        public string Type { get => _type; set => _type = value; }
        public Nullable<bool> IsEnableValue { get => _isEnableValue; set => _isEnableValue = value; }
        public string TypeDetail { get => _typeDetail; set => _typeDetail = value; }
    }
}
