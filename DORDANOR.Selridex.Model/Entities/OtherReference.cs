/*
 * Describes one other-reference record: a code, an optional formula, flags for user input and
 * active state, a creation date, and two navigation collections of file-name header details. The
 * constructor seeds both collections with empty HashSets, so they are non-null on a new instance.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class OtherReference : Repository.Pattern.Ef6.Entity
    {
        private int _otherReferenceId;
        private string _code;
        /// <summary>
        /// Nullable, so "not set" stays distinct from false.
        /// </summary>
        private Nullable<bool> _isUserInput;
        private string _formula;
        /// <summary>
        /// Not nullable, so a newly created instance starts as false until it is set.
        /// </summary>
        private bool _isActive;
        private Nullable<System.DateTime> _createdDate;
        private ICollection<FileNameHeaderDetail> _fileNameHeaderDetail;
        private ICollection<InitialFileNameHeaderDetail> _initialFileNameHeaderDetail;

        public OtherReference()
        {
            this.FileNameHeaderDetail = new HashSet<FileNameHeaderDetail>();
            this.InitialFileNameHeaderDetail = new HashSet<InitialFileNameHeaderDetail>();
        }

        public int OtherReferenceId { get => _otherReferenceId; set => _otherReferenceId = value; }
        public string Code { get => _code; set => _code = value; }
        public Nullable<bool> IsUserInput { get => _isUserInput; set => _isUserInput = value; }
        public string Formula { get => _formula; set => _formula = value; }
        public bool IsActive { get => _isActive; set => _isActive = value; }
        public Nullable<System.DateTime> CreatedDate { get => _createdDate; set => _createdDate = value; }

        /// <summary>
        /// Virtual, which lets Entity Framework 6 proxies load these collections lazily.
        /// </summary>
        public virtual ICollection<FileNameHeaderDetail> FileNameHeaderDetail { get => _fileNameHeaderDetail; set => _fileNameHeaderDetail = value; }
        public virtual ICollection<InitialFileNameHeaderDetail> InitialFileNameHeaderDetail { get => _initialFileNameHeaderDetail; set => _initialFileNameHeaderDetail = value; }
    }
}
