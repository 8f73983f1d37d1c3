/*
 * Carries the same identifying values as Operation (id, code, name and label) and adds four
 * navigation collections to the conditional entities. The constructor fills each collection with
 * an empty HashSet, so code working on a new instance can add items at once without a null check.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System.Collections.Generic;
    
    public class Operation1 : Repository.Pattern.Ef6.Entity
    {
        private int _operationId;
        private string _code;
        private string _name;
        private string _label;
        private ICollection<InitialConditional> _initialConditional;
        private ICollection<InitialConditionalDetail> _initialConditionalDetail;
        private ICollection<Conditional> _conditional;
        private ICollection<ConditionalDetail> _conditionalDetail;

        /// <summary>
        /// The setters are public, so any collection can still be replaced or set to null after
        /// construction; the empty sets only cover fresh instances.
        /// </summary>
        public Operation1()
        {
            this.InitialConditional = new HashSet<InitialConditional>();
            this.InitialConditionalDetail = new HashSet<InitialConditionalDetail>();
            this.Conditional = new HashSet<Conditional>();
            this.ConditionalDetail = new HashSet<ConditionalDetail>();
        }

        public int OperationId { get => _operationId; set => _operationId = value; }
        public string Code { get => _code; set => _code = value; }
        public string Name { get => _name; set => _name = value; }
        public string Label { get => _label; set => _label = value; }
        /// <summary>
        /// Declared virtual so Entity Framework 6 can override these members in proxies and load
        /// the collections lazily.
        /// </summary>
        public virtual ICollection<InitialConditional> InitialConditional { get => _initialConditional; set => _initialConditional = value; }
        public virtual ICollection<InitialConditionalDetail> InitialConditionalDetail { get => _initialConditionalDetail; set => _initialConditionalDetail = value; }
        public virtual ICollection<Conditional> Conditional { get => _conditional; set => _conditional = value; }
        public virtual ICollection<ConditionalDetail> ConditionalDetail { get => _conditionalDetail; set => _conditionalDetail = value; }
    }
}
