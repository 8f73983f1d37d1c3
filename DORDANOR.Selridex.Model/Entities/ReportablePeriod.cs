/*
 * Holds one reportable period by name, with an IsDeleted flag, audit fields for creation and
 * modification, navigations to its Segmen and SegmenVersionHistory rows, and two User references.
 * The constructor starts both collections as empty HashSets.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class ReportablePeriod : Repository.Pattern.Ef6.Entity
    {
        private int _reportablePeriodId;
        private string _name;
        /// <summary>
        /// Not nullable, so a new instance starts as not deleted.
        /// </summary>
        private bool _isDeleted;
        /// <summary>
        /// CreatedDate and CreatedBy are required values, while ModifiedDate and ModifiedBy are
        /// nullable, so an instance that was never modified can leave them null.
        /// </summary>
        private System.DateTime _createdDate;
        private int _createdBy;
        private Nullable<System.DateTime> _modifiedDate;
        private Nullable<int> _modifiedBy;
        private ICollection<SegmenVersionHistory> _segmenVersionHistory;
        private ICollection<Segmen> _segmen;
        private User _user;
        private User _user1;

        public ReportablePeriod()
        {
            this.SegmenVersionHistory = new HashSet<SegmenVersionHistory>();
            this.Segmen = new HashSet<Segmen>();
        }

        public int ReportablePeriodId { get => _reportablePeriodId; set => _reportablePeriodId = value; }
        public string Name { get => _name; set => _name = value; }
        public bool IsDeleted { get => _isDeleted; set => _isDeleted = value; }
        public System.DateTime CreatedDate { get => _createdDate; set => _createdDate = value; }
        public int CreatedBy { get => _createdBy; set => _createdBy = value; }
        public Nullable<System.DateTime> ModifiedDate { get => _modifiedDate; set => _modifiedDate = value; }
        public Nullable<int> ModifiedBy { get => _modifiedBy; set => _modifiedBy = value; }

        public virtual ICollection<SegmenVersionHistory> SegmenVersionHistory { get => _segmenVersionHistory; set => _segmenVersionHistory = value; }
        public virtual ICollection<Segmen> Segmen { get => _segmen; set => _segmen = value; }
        /// <summary>
        /// Two navigations of the same type User; the names alone do not tie either one to
        /// CreatedBy or ModifiedBy.
        /// </summary>
        public virtual User User { get => _user; set => _user = value; }
        public virtual User User1 { get => _user1; set => _user1 = value; }
    }
}
