/*
 * Holds one user account row as an Entity from Repository.Pattern.Ef6, with login data (user name,
 * password hash, security key, provider key), profile fields, a photo, an optional company link
 * and audit fields. The constructor fills every collection property with an empty HashSet, so
 * callers can add related items at once without a null check. Some related types have two or three
 * separate collections, such as Group, Group1 and Group2; each is its own set, and adding to one
 * leaves the others unchanged.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class User : Entity
    {
        /// <summary>
        /// All 25 collection properties get a new empty set here; Company is a single reference,
        /// not a collection, so it stays null until it is assigned or loaded.
        /// </summary>
        public User()
        {
            this.Group = new HashSet<Group>();
            this.Group1 = new HashSet<Group>();
            this.DataPartial = new HashSet<DataPartial>();
            this.DataSource = new HashSet<DataSource>();
            this.DataSource1 = new HashSet<DataSource>();
            this.Delimiter = new HashSet<Delimiter>();
            this.Delimiter1 = new HashSet<Delimiter>();
            this.FileNameHeader = new HashSet<FileNameHeader>();
            this.FileNameHeader1 = new HashSet<FileNameHeader>();
            this.Job = new HashSet<Job>();
            this.Job1 = new HashSet<Job>();
            this.ReportablePeriod = new HashSet<ReportablePeriod>();
            this.ReportablePeriod1 = new HashSet<ReportablePeriod>();
            this.ReportingPeriodFile = new HashSet<ReportingPeriodFile>();
            this.ReportingPeriodFile1 = new HashSet<ReportingPeriodFile>();
            this.Segmen = new HashSet<Segmen>();
            this.Segmen1 = new HashSet<Segmen>();
            this.SegmenDetail = new HashSet<SegmenDetail>();
            this.SegmenDetail1 = new HashSet<SegmenDetail>();
            this.SegmenValidationResult = new HashSet<SegmenValidationResult>();
            this.SegmenVersionHistory = new HashSet<SegmenVersionHistory>();
            this.Title = new HashSet<Title>();
            this.Title1 = new HashSet<Title>();
            this.Group2 = new HashSet<Group>();
            this.Role = new HashSet<Role>();
        }

        public int UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Only the stored strings live here; nothing in this class hashes, checks or changes them.
        /// </summary>
        public string PasswordHash { get; set; }
        public string SecurityKey { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The raw image bytes are kept apart from PhotoExtension, so code that builds a file or
        /// content type from the photo has to read both.
        /// </summary>
        public byte[] ThumbnailPhoto { get; set; }
        public string ProviderKey { get; set; }
        public string PhotoExtension { get; set; }
        /// <summary>
        /// IsActive and IsDeleted are nullable, so each has three states; a null value is neither
        /// true nor false, and a test such as `IsActive == true` treats null as not active.
        /// </summary>
        public bool? IsActive { get; set; }
        public bool? IsDeleted { get; set; }
        /// <summary>
        /// CompanyId can be null, which matches a user with no Company reference.
        /// </summary>
        public int? CompanyId { get; set; }
        /// <summary>
        /// The audit fields are nullable and are not set by this class, so a new User has no
        /// created or modified values until other code fills them.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
    
        /// <summary>
        /// The navigation properties are virtual, which lets Entity Framework 6 use proxy types
        /// that load related rows lazily on first access.
        /// </summary>
        public virtual Company Company { get; set; }
        public virtual ICollection<Group> Group { get; set; }
        public virtual ICollection<Group> Group1 { get; set; }
        public virtual ICollection<DataPartial> DataPartial { get; set; }
        public virtual ICollection<DataSource> DataSource { get; set; }
        public virtual ICollection<DataSource> DataSource1 { get; set; }
        public virtual ICollection<Delimiter> Delimiter { get; set; }
        public virtual ICollection<Delimiter> Delimiter1 { get; set; }
        public virtual ICollection<FileNameHeader> FileNameHeader { get; set; }
        public virtual ICollection<FileNameHeader> FileNameHeader1 { get; set; }
        public virtual ICollection<Job> Job { get; set; }
        public virtual ICollection<Job> Job1 { get; set; }
        public virtual ICollection<ReportablePeriod> ReportablePeriod { get; set; }
        public virtual ICollection<ReportablePeriod> ReportablePeriod1 { get; set; }
        public virtual ICollection<ReportingPeriodFile> ReportingPeriodFile { get; set; }
        public virtual ICollection<ReportingPeriodFile> ReportingPeriodFile1 { get; set; }
        public virtual ICollection<Segmen> Segmen { get; set; }
        public virtual ICollection<Segmen> Segmen1 { get; set; }
        public virtual ICollection<SegmenDetail> SegmenDetail { get; set; }
        public virtual ICollection<SegmenDetail> SegmenDetail1 { get; set; }
        public virtual ICollection<SegmenValidationResult> SegmenValidationResult { get; set; }
        public virtual ICollection<SegmenVersionHistory> SegmenVersionHistory { get; set; }
        public virtual ICollection<Title> Title { get; set; }
        public virtual ICollection<Title> Title1 { get; set; }
        public virtual ICollection<Group> Group2 { get; set; }
        public virtual ICollection<Role> Role { get; set; }
    }
}
