/*
 * EF6 entity for a condition on one InitialSegmenDetail: a required detail key, an optional
 * operation reached as Operation1, and InitialConditionalDetail rows in a set the constructor
 * creates empty.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialConditional : Entity
    {
        public InitialConditional()
        {
            this.InitialConditionalDetail = new HashSet<InitialConditionalDetail>();
        }

        public int InitialConditionalId { get; set; }
        public int InitialSegmenDetailId { get; set; }
        public int? OperationId { get; set; }

        public virtual InitialSegmenDetail InitialSegmenDetail { get; set; }
        public virtual Operation1 Operation1 { get; set; }
        public virtual ICollection<InitialConditionalDetail> InitialConditionalDetail { get; set; }
    }
}
