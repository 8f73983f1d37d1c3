/*
 * An Entity Framework 6 code-first context that maps the entity classes onto tables of an existing
 * database; the database is reached through the connection string named SelridexEntities. The
 * static constructor turns database initialization off before any instance is made, and the DbSet
 * properties expose one set per entity. OnModelCreating runs when EF first builds the model and
 * fills in what the conventions would get wrong. It sets keys and column names, maps link tables
 * for many-to-many pairs and wires the two foreign keys that many entities hold to User.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Navigation = DORDANOR.Selridex.Model.Entities.Navigation;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// Code-first context over the existing database (tables in dbo, JobNotification in APP); the
    /// schema is not created or migrated by EF. The stored-procedure members live in the partial
    /// files beside this one.
    /// </summary>
    public partial class SelridexEntities : DataContext, IStoredProcedure
    {
        /// <summary>
        /// Runs once, before the first SelridexEntities is created. Passing null leaves no
        /// initializer, so first use neither checks the model against the database nor creates
        /// anything.
        /// </summary>
        static SelridexEntities()
        {
            Database.SetInitializer<SelridexEntities>(null);
        }

        /// <summary>
        /// With the "name=" form, EF looks the string up only in the config file and throws if it
        /// is missing, rather than treating the text as a database name.
        /// </summary>
        public SelridexEntities() : base("name=SelridexEntities")
        {
        }

        /// <summary>
        /// Each set maps to a table named exactly after its type, because pluralizing is switched
        /// off below. The sets are virtual so that a test double can override them.
        /// </summary>
        public virtual DbSet<AppConfig> AppConfig { get; set; }
        public virtual DbSet<Company> Company { get; set; }
        public virtual DbSet<CompanyReportingType> CompanyReportingType { get; set; }
        public virtual DbSet<Conditional> Conditional { get; set; }
        public virtual DbSet<ConditionalDetail> ConditionalDetail { get; set; }
        public virtual DbSet<DataPartial> DataPartial { get; set; }
        public virtual DbSet<DataPartialDetail> DataPartialDetail { get; set; }
        public virtual DbSet<DataSource> DataSource { get; set; }
        public virtual DbSet<DefaultSegmenDetail> DefaultSegmenDetail { get; set; }
        public virtual DbSet<Delimiter> Delimiter { get; set; }
        public virtual DbSet<FileNameHeader> FileNameHeader { get; set; }
        public virtual DbSet<FileNameHeaderDetail> FileNameHeaderDetail { get; set; }
        public virtual DbSet<Group> Group { get; set; }
        public virtual DbSet<InitialConditional> InitialConditional { get; set; }
        public virtual DbSet<InitialConditionalDetail> InitialConditionalDetail { get; set; }
        public virtual DbSet<InitialDelimiter> InitialDelimiter { get; set; }
        public virtual DbSet<InitialFileNameHeader> InitialFileNameHeader { get; set; }
        public virtual DbSet<InitialFileNameHeaderDetail> InitialFileNameHeaderDetail { get; set; }
        public virtual DbSet<InitialReference> InitialReference { get; set; }
        public virtual DbSet<InitialSegmen> InitialSegmen { get; set; }
        public virtual DbSet<InitialSegmenDetail> InitialSegmenDetail { get; set; }
        public virtual DbSet<Job> Job { get; set; }
        public virtual DbSet<JobNotification> JobNotification { get; set; }
        public virtual DbSet<JobStep> JobStep { get; set; }
        public virtual DbSet<Menu> Menu { get; set; }
        public virtual DbSet<Navigation> Navigation { get; set; }
        public virtual DbSet<NavigationDetail> NavigationDetail { get; set; }
        public virtual DbSet<Operation> Operation { get; set; }
        public virtual DbSet<Operation1> Operation1 { get; set; }
        public virtual DbSet<OtherReference> OtherReference { get; set; }
        public virtual DbSet<Permission> Permission { get; set; }
        public virtual DbSet<Reference> Reference { get; set; }
        public virtual DbSet<ReferenceHistory> ReferenceHistory { get; set; }
        public virtual DbSet<RegularExpression> RegularExpression { get; set; }
        public virtual DbSet<Regulator> Regulator { get; set; }
        public virtual DbSet<RegulatorReportingType> RegulatorReportingType { get; set; }
        public virtual DbSet<ReportablePeriod> ReportablePeriod { get; set; }
        public virtual DbSet<ReportingPeriodFile> ReportingPeriodFile { get; set; }
        public virtual DbSet<ReportingType> ReportingType { get; set; }
        public virtual DbSet<Role> Role { get; set; }
        public virtual DbSet<Segmen> Segmen { get; set; }
        public virtual DbSet<SegmenDetail> SegmenDetail { get; set; }
        public virtual DbSet<SegmenFeedingHistory> SegmenFeedingHistory { get; set; }
        public virtual DbSet<SegmenFileHistory> SegmenFileHistory { get; set; }
        public virtual DbSet<SegmenValidationResult> SegmenValidationResult { get; set; }
        public virtual DbSet<SegmenValidationResultDetail> SegmenValidationResultDetail { get; set; }
        public virtual DbSet<SegmenVersionHistory> SegmenVersionHistory { get; set; }
        public virtual DbSet<SegmentRelation> SegmentRelation { get; set; }
        public virtual DbSet<Theme> Theme { get; set; }
        public virtual DbSet<Title> Title { get; set; }
        public virtual DbSet<TransactionLog> TransactionLog { get; set; }
        public virtual DbSet<TransactionLogRepository> TransactionLogRepository { get; set; }
        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<UserActivityLog> UserActivityLog { get; set; }
        public virtual DbSet<ValidationLog> ValidationLog { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Every table without an explicit schema lands in dbo; only JobNotification overrides
            // this.
            modelBuilder.HasDefaultSchema("dbo");
            // Without this convention, Company would map to a table named "Companies" instead of
            // "Company".
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // With both cascade conventions removed, deleting a principal such as a User does not
            // make EF delete its dependents. The database's own foreign-key rules decide what
            // happens to them.
            modelBuilder.Conventions.Remove<OneToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();
            // Result and view models that extend entities are not tables of their own.
            modelBuilder.Ignore<ValidationConditional>();
            modelBuilder.Ignore<DataSourceCustomModel>();
            modelBuilder.Ignore<MasterSegmen>();
            modelBuilder.Ignore<TransactionLogRepositoryCustom>();

            // JobId is the whole key, so the model allows at most one notification row per job id.
            modelBuilder.Entity<JobNotification>().ToTable("JobNotification", "APP").HasKey(o => o.JobId);
            // The key convention looks for Id or <TypeName>Id, here Operation1Id. None of these
            // four key properties matches that pattern, so each key is named explicitly.
            modelBuilder.Entity<Operation1>().HasKey(o => o.OperationId);
            modelBuilder.Entity<RegularExpression>().HasKey(o => o.RegexId);
            modelBuilder.Entity<ReportingPeriodFile>().HasKey(o => o.ReportingFileId);
            // A C# member cannot share its class's name, so the property is TransactionLog1 and is
            // mapped back to the column TransactionLog.
            modelBuilder.Entity<TransactionLog>().HasKey(o => o.TransactionLog1)
                .Property(o => o.TransactionLog1).HasColumnName("TransactionLog");

            // Many-to-many link tables.
            modelBuilder.Entity<User>().HasMany(o => o.Role).WithMany(o => o.User)
                .Map(m => m.ToTable("UserRole").MapLeftKey("UserId").MapRightKey("RoleId"));
            modelBuilder.Entity<User>().HasMany(o => o.Group2).WithMany(o => o.User2)
                .Map(m => m.ToTable("UserGroup").MapLeftKey("UserId").MapRightKey("GroupId"));
            modelBuilder.Entity<Group>().HasMany(o => o.Permission).WithMany(o => o.Group)
                .Map(m => m.ToTable("GroupPermission").MapLeftKey("GroupId").MapRightKey("PermissionId"));
            modelBuilder.Entity<Group>().HasMany(o => o.NavigationDetail).WithMany(o => o.Group)
                .Map(m => m.ToTable("GroupNavigationDetail").MapLeftKey("GroupId").MapRightKey("NavigationDetailId"));
            modelBuilder.Entity<Company>().HasMany(o => o.Regulator).WithMany(o => o.Company)
                .Map(m => m.ToTable("CompanyRegulator").MapLeftKey("CompanyId").MapRightKey("RegulatorId"));
            modelBuilder.Entity<Navigation>().HasMany(o => o.ReportingType).WithMany(o => o.Navigation)
                .Map(m => m.ToTable("NavigationReportingType").MapLeftKey("NavigationId").MapRightKey("ReportingTypeId"));

            // Pairs of navigations to User: User follows the creator, User1 the last modifier.
            modelBuilder.Entity<Group>().HasOptional(o => o.User).WithMany(o => o.Group).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<Group>().HasOptional(o => o.User1).WithMany(o => o.Group1).HasForeignKey(o => o.LastModifiedBy);
            // Each entity with two foreign keys to User needs two distinct collections on User,
            // such as DataSource and DataSource1. Without them EF could not tell which key fills
            // which collection.
            modelBuilder.Entity<DataSource>().HasOptional(o => o.User).WithMany(o => o.DataSource).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<DataSource>().HasOptional(o => o.User1).WithMany(o => o.DataSource1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<Delimiter>().HasOptional(o => o.User).WithMany(o => o.Delimiter).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<Delimiter>().HasOptional(o => o.User1).WithMany(o => o.Delimiter1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<FileNameHeader>().HasOptional(o => o.User).WithMany(o => o.FileNameHeader).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<FileNameHeader>().HasOptional(o => o.User1).WithMany(o => o.FileNameHeader1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<Job>().HasOptional(o => o.User).WithMany(o => o.Job).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<Job>().HasOptional(o => o.User1).WithMany(o => o.Job1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<ReportablePeriod>().HasRequired(o => o.User).WithMany(o => o.ReportablePeriod).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<ReportablePeriod>().HasOptional(o => o.User1).WithMany(o => o.ReportablePeriod1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<ReportingPeriodFile>().HasOptional(o => o.User).WithMany(o => o.ReportingPeriodFile).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<ReportingPeriodFile>().HasOptional(o => o.User1).WithMany(o => o.ReportingPeriodFile1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<Segmen>().HasRequired(o => o.User).WithMany(o => o.Segmen).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<Segmen>().HasOptional(o => o.User1).WithMany(o => o.Segmen1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<SegmenDetail>().HasRequired(o => o.User).WithMany(o => o.SegmenDetail).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<SegmenDetail>().HasOptional(o => o.User1).WithMany(o => o.SegmenDetail1).HasForeignKey(o => o.ModifiedBy);
            modelBuilder.Entity<Title>().HasOptional(o => o.User).WithMany(o => o.Title).HasForeignKey(o => o.CreatedBy);
            modelBuilder.Entity<Title>().HasOptional(o => o.User1).WithMany(o => o.Title1).HasForeignKey(o => o.ModifiedBy);
            // Validation results and version history record the processing user in ProcessBy
            // rather than CreatedBy.
            modelBuilder.Entity<SegmenValidationResult>().HasOptional(o => o.User).WithMany(o => o.SegmenValidationResult).HasForeignKey(o => o.ProcessBy);
            modelBuilder.Entity<SegmenVersionHistory>().HasRequired(o => o.User).WithMany(o => o.SegmenVersionHistory).HasForeignKey(o => o.ProcessBy);
            // DataPartial maps only its creator; no last-modifier relationship to User is set up
            // for it.
            modelBuilder.Entity<DataPartial>().HasOptional(o => o.User).WithMany(o => o.DataPartial).HasForeignKey(o => o.CreatedBy);
        }
    }

    /// <summary>
    /// Marks the context as the stored-procedure provider in the container; it declares no member.
    /// </summary>
    public interface IStoredProcedure
    {
    }
}
