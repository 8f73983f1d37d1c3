/*
 * EF6 entity with only an id and its InitialFileNameHeaderDetail parts. The constructor creates
 * that set empty, so parts can be added at once.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialFileNameHeader : Entity
    {
        public InitialFileNameHeader()
        {
            this.InitialFileNameHeaderDetail = new HashSet<InitialFileNameHeaderDetail>();
        }

        public int InitialFileNameHeaderId { get; set; }

        public virtual ICollection<InitialFileNameHeaderDetail> InitialFileNameHeaderDetail { get; set; }
    }
}
