/*
 * A company row holds its application title, a logo stored as bytes and a Version byte array. It
 * also owns the collections of its data sources, delimiters, groups, segments, themes, users and
 * other per-company records. The constructor fills every collection, so a new Company can take
 * children before it is saved.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Company : Entity
    {
        /// <summary>
        /// Starting each collection as an empty HashSet avoids a null reference when children are
        /// added to an entity that EF did not load.
        /// </summary>
        public Company()
        {
            this.CompanyReportingType = new HashSet<CompanyReportingType>();
            this.DataSource = new HashSet<DataSource>();
            this.Delimiter = new HashSet<Delimiter>();
            this.FileNameHeader = new HashSet<FileNameHeader>();
            this.Group = new HashSet<Group>();
            this.Reference = new HashSet<Reference>();
            this.ReferenceHistory = new HashSet<ReferenceHistory>();
            this.Regulator = new HashSet<Regulator>();
            this.Segmen = new HashSet<Segmen>();
            this.Theme = new HashSet<Theme>();
            this.User = new HashSet<User>();
        }

        public int CompanyId { get; set; }
        public string AppTitle { get; set; }
        /// <summary>
        /// The logo is kept as raw bytes, and its file extension is stored separately in
        /// AppLogoExtension.
        /// </summary>
        public byte[] AppLogo { get; set; }
        public string AppLogoExtension { get; set; }
        public byte[] Version { get; set; }

        public virtual ICollection<CompanyReportingType> CompanyReportingType { get; set; }
        public virtual ICollection<DataSource> DataSource { get; set; }
        public virtual ICollection<Delimiter> Delimiter { get; set; }
        public virtual ICollection<FileNameHeader> FileNameHeader { get; set; }
        public virtual ICollection<Group> Group { get; set; }
        public virtual ICollection<Reference> Reference { get; set; }
        public virtual ICollection<ReferenceHistory> ReferenceHistory { get; set; }
        /// <summary>
        /// Regulator is the many-to-many side mapped through the CompanyRegulator table in the
        /// context.
        /// </summary>
        public virtual ICollection<Regulator> Regulator { get; set; }
        public virtual ICollection<Segmen> Segmen { get; set; }
        public virtual ICollection<Theme> Theme { get; set; }
        public virtual ICollection<User> User { get; set; }
    }
}
