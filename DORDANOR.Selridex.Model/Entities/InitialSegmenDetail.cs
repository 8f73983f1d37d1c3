/*
 * EF6 entity for one column of an InitialSegmen: name, type, optional Length, MCO and an optional
 * Sequence, plus the InitialConditional rows set on it, which the constructor creates empty.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialSegmenDetail : Entity
    {
        public InitialSegmenDetail()
        {
            this.InitialConditional = new HashSet<InitialConditional>();
        }

        public int InitialSegmenDetailId { get; set; }
        public int InitialSegmenId { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public int? Length { get; set; }
        public string MCO { get; set; }
        /// <summary>
        /// Nullable, so a column may have no position.
        /// </summary>
        public int? Sequence { get; set; }

        public virtual InitialSegmen InitialSegmen { get; set; }
        public virtual ICollection<InitialConditional> InitialConditional { get; set; }
    }
}
