/*
 * Extension methods on the generic repositories for segments, their column rows (SegmenDetail),
 * the conditionals tied to those columns and the relations between segments, plus helpers that
 * write Excel files and unpack or repack zip downloads under configured folders. The save methods
 * look up stored rows, copy posted values onto them and mark each entity Added, Modified or
 * Deleted through both the EF entry state and ObjectState; none of them calls SaveChanges itself.
 * A column set is chosen by Version: 0 holds the draft columns and a published segment uses the
 * segment's own Version. SaveColumns is the entry point for column edits and hands off to one of
 * three private updaters, which share the per-thread context field with
 * InsertConditionalValidation.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Repository.Utilities;
using Repository.Pattern.DataContext;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;

using DORDANOR.Selridex.Model.StoredProcedures.Model;


namespace DORDANOR.Selridex.Repository.Repositories
{
    /// <summary>
    /// Extension methods for segment repositories. Every method stores its context in a static
    /// field of its own thread, and later methods read that field. InsertConditionalValidation uses
    /// _context without setting it, so it depends on an earlier call on the same thread having set it.
    /// </summary>
    public static class SegmenRepository
    {
        /// <summary>
        /// One copy per thread, set from repository.GetContext() at the start of most methods. Code
        /// that continues on another thread sees that thread's copy, which may be null.
        /// </summary>
        [ThreadStatic] private static IDataContextAsync _context;
        [ThreadStatic] static DbSet<Segmen> _dbSetSegmen = null;
        /// <summary>
        /// Cached SegmenDetail set. It is assigned by SaveNewSegmen, SaveMapping and both
        /// ChangeStatus updaters, and read by SaveNewSegmen and the published updater.
        /// </summary>
        [ThreadStatic] static DbSet<SegmenDetail> _dbSet = null;
        [ThreadStatic] static DbSet<Conditional> _dbSetConditional = null;
        [ThreadStatic] static DbSet<ConditionalDetail> _dbSetConditionalDetail = null;
        [ThreadStatic] static DbSet<Reference> _dbSetReference = null;

        #region CRUD

        /// <summary>
        /// Registers a new segment and gives it one column for each DefaultSegmenDetail row. The
        /// columns are linked only through SegmenId, copied from the entity as it stands when this
        /// runs. With three default rows, the new columns get Sequence 1, 2 and 3, IsDefault true,
        /// Version 0 and the segment's CreatedBy.
        /// </summary>
        public static void SaveNewSegmen(this IRepository<Segmen> repository, Segmen entity)
        {
            _context = repository.GetContext();
            _dbSetSegmen = _context.Set<Segmen>();
            _dbSet = _context.Set<SegmenDetail>();

            // Setting the entry state to Added already makes EF track the entity, so the Attach
            // below runs only if the entry still reports Detached.
            _context.Entry(entity).State = EntityState.Added;
            entity.ObjectState = ObjectState.Added;

            if (_context.Entry(entity).State == EntityState.Detached)
                _dbSetSegmen.Attach(entity);

            // SyncObjectState carries the ObjectState set just above into the context, keeping
            // both state flags in agreement.
            _context.SyncObjectState(entity);

            // No OrderBy is applied, so the Sequence numbers follow whatever order the database
            // returns the default rows in.
            var segmenDefaults = repository.GetRepository<DefaultSegmenDetail>().Queryable().ToList();

            var details = new List<SegmenDetail>();

            // The counter is captured by the lambda and goes up once per default row, so the
            // numbers are consecutive and start at 1.
            int i = 1;
            segmenDefaults.ForEach(segmenDefault =>
            {
                // The mapping, replacement and key fields start empty or false. Only the shape of
                // the column (name, type, length, format, MCO, regex, reference category) is taken
                // from the default row.
                var detail = new SegmenDetail
                {
                    SegmenDetailId = 0
                    ,SegmenId = entity.SegmenId
                    ,ColumnFormat = segmenDefault.ColumnFormat
                    ,ColumnName = segmenDefault.ColumnName
                    ,ColumnType = segmenDefault.ColumnType
                    ,DataSourceId = null
                    ,DefaultValue = null
                    ,Description = segmenDefault.Description
                    ,FindChar = null
                    ,IsDefault = true
                    ,IsPartialKeyColumn = false
                    ,IsPrimaryKey = false
                    ,IsReplaceActive = false
                    ,IsReported = true
                    ,Length = segmenDefault.Length
                    ,MCO = segmenDefault.MCO
                    ,ReferenceCategory = segmenDefault.ReferenceCategory
                    ,Regex = segmenDefault.Regex
                    ,Sequence = i
                    ,SourceColumnName = null
                    ,SourceTableName = null
                    ,Version = 0
                    ,CreatedBy = entity.CreatedBy
                };

                _context.Entry(detail).State = EntityState.Added;
                detail.ObjectState = ObjectState.Added;
                if (_context.Entry(detail).State == EntityState.Detached)
                    _dbSet.Attach(detail);
                _context.SyncObjectState(detail);

                i++;
            });
        }

        /// <summary>
        /// Picks one of three update paths for the posted columns. For example, a published segment
        /// with Version 3 and ten stored Version 3 columns goes to the in-place update when ten
        /// columns are posted and all carry ids. If any posted column has id 0, it goes to the
        /// published rebuild instead.
        /// </summary>
        public static void SaveColumns(this IRepository<Segmen> repository, Segmen entity)
        {
            // A draft segment is always compared against the Version 0 rows, whatever Version it
            // carries.
            var versionSegmen = 0;
            if (entity.IsPublished) versionSegmen = entity.Version;
            var countingDB = repository.GetRepository<SegmenDetail>().Queryable().Count(o => o.SegmenId == entity.SegmenId && o.Version == versionSegmen);

            // When the posted column count equals the stored count for that version and no posted
            // column is new (id 0), rows are updated in place. Otherwise the columns are rebuilt: as
            // a new draft set when published, or as an add/delete diff when in draft.
            if (countingDB == entity.SegmenDetail.Count() && entity.SegmenDetail.All(o => o.SegmenDetailId != 0))
            {
                UpdateColumnWithoutChangeStatus(repository, entity);
            }
            else
            {
                if (entity.IsPublished)
                {
                    UpdateColumnWithChangeStatusWhenPublished(repository, entity);
                }
                else
                {
                    UpdateColumnWithChangeStatusWhenDraft(repository, entity);
                }
            }
        }

        /// <summary>
        /// Saves the data-source mapping of each column. Default columns missing from the post are
        /// first appended, matched by name without regard to case. Stored rows present in the post
        /// take the posted DataSourceId, SourceTableName and SourceColumnName. Stored rows absent
        /// from the post have those three cleared. Last, the stored segment takes the posted
        /// segment's scalar values.
        /// </summary>
        public static void SaveMapping(this IRepository<Segmen> repository, Segmen entity)
        {
            _context = repository.GetContext();

            _dbSet = _context.Set<SegmenDetail>();

            // The stored segment is matched on both SegmenId and the posted Version, and it is
            // loaded with its columns.
            var entityDB = repository.Queryable()
                                     .Include("SegmenDetail")
                                     .FirstOrDefault(o => o.SegmenId == entity.SegmenId && o.Version == entity.Version);

            if (_context == null) return;

            var segmenDefaults = repository.GetRepository<DefaultSegmenDetail>().Queryable().ToList();

            segmenDefaults.ForEach(dsd =>
            {
                // A default column the post already carries is left as posted.
                if (entity.SegmenDetail.Any(o => o.ColumnName.ToLower() == dsd.ColumnName.ToLower())) return;

                // The lookup ignores Version and takes the first matching row. If none exists, nothing
                // is added.
                var existingDefaultColumn = repository.GetRepository<SegmenDetail>().Queryable().FirstOrDefault(o => o.SegmenId == entity.SegmenId && o.ColumnName.ToLower() == dsd.ColumnName.ToLower());
                if (existingDefaultColumn != null) entity.SegmenDetail.Add(existingDefaultColumn);
            });

            if (entity.IsPublished)
            {
                // For a published segment, only the rows of the segment's own Version are
                // remapped. The draft branch below works on the Version 0 rows instead.
                var storedDetails = repository.GetRepository<SegmenDetail>().Queryable().Include("Conditional.ConditionalDetail").Where(o => o.SegmenId == entity.SegmenId && o.Version == entity.Version).ToList();

                // This computes the non-default rows (a null IsDefault counts as non-default) that
                // were removed from the posted set. The result is not used afterwards.
                var result = storedDetails.Where(o => o.IsDefault != true).ToList().Except(entity.SegmenDetail.Where(o => o.IsDefault != true), add => add.SegmenDetailId).ToList();

                storedDetails.ForEach(o =>
                {
                    // Rows are matched by SegmenDetailId. A default column appended above that is
                    // one of these stored rows finds itself, so it keeps its stored mapping rather
                    // than having it cleared.
                    var data = entity.SegmenDetail.FirstOrDefault(o1 => o1.SegmenDetailId == o.SegmenDetailId);
                    if (data != null)
                    {
                        o.DataSourceId = data.DataSourceId;
                        o.SourceTableName = data.SourceTableName;
                        o.SourceColumnName = data.SourceColumnName;
                        // Only columns found in the post get IsReplaceActive reset to false. Rows
                        // whose mapping is cleared keep their current flag.
                        o.IsReplaceActive = false;
                    }
                    else
                    {
                        o.DataSourceId = null;
                        o.SourceTableName = null;
                        o.SourceColumnName = null;
                    }

                    o.ModifiedDate = DateTime.Now;
                    o.ModifiedBy = entity.ModifiedBy;
                    o.Version = o.Version;
                    repository.GetRepository<SegmenDetail>().Update(o);
                });
            }
            else
            {
                var storedDetails = repository.GetRepository<SegmenDetail>().Queryable().Include("Conditional.ConditionalDetail").Where(o => o.SegmenId == entity.SegmenId && o.Version == 0).ToList();

                foreach (var o in storedDetails)
                {
                    var data = entity.SegmenDetail.FirstOrDefault(o1 => o1.SegmenDetailId == o.SegmenDetailId);
                    if (data != null)
                    {
                        o.DataSourceId = data.DataSourceId;
                        o.SourceTableName = data.SourceTableName;
                        o.SourceColumnName = data.SourceColumnName;
                        o.IsReplaceActive = false;
                    }
                    else
                    {
                        o.DataSourceId = null;
                        o.SourceTableName = null;
                        o.SourceColumnName = null;
                    }

                    o.ModifiedDate = DateTime.Now;
                    o.ModifiedBy = entity.ModifiedBy;
                    o.Version = 0;
                    repository.GetRepository<SegmenDetail>().Update(o);
                }
            }

            // CurrentValues.SetValues copies scalar properties only. The segment's SegmenDetail
            // collection is not touched by this copy, and the column changes travel through the
            // Update calls above.
            _context.Entry(entityDB).State = EntityState.Modified;
            entityDB.ObjectState = ObjectState.Modified;

            var entry = _context.Entry(entityDB);
            entry.CurrentValues.SetValues(entity);
        }

        /// <summary>
        /// Saves a column's replacement settings by copying every scalar value of the posted column
        /// onto the stored row with the same SegmenDetailId. IsReplaceActive is forced to true on
        /// the posted object before the copy, so the stored row ends up active.
        /// </summary>
        public static void SaveDataMapper(this IRepository<SegmenDetail> repository, SegmenDetail entity)
        {
            _context = repository.GetContext();

            if (_context == null) return;

            entity.IsReplaceActive = true;

            var entityDB = repository.Queryable().FirstOrDefault(o => o.SegmenDetailId == entity.SegmenDetailId);

            entity.IsReplaceActive = true;

            _context.Entry(entityDB).State = System.Data.Entity.EntityState.Modified;
            entityDB.ObjectState = ObjectState.Modified;
            var result = _context.Entry(entityDB);
            result.CurrentValues.SetValues(entity);
        }

        /// <summary>
        /// Has the same effect as SaveDataMapper: the posted column, flagged IsReplaceActive true,
        /// overwrites the stored row with its id.
        /// </summary>
        public static void UpdateDataMapper(this IRepository<SegmenDetail> repository, SegmenDetail entity)
        {
            _context = repository.GetContext();

            if (_context == null) return;

            var entityDB = repository.Queryable().FirstOrDefault(o => o.SegmenDetailId == entity.SegmenDetailId);

            entity.IsReplaceActive = true;

            _context.Entry(entityDB).State = System.Data.Entity.EntityState.Modified;
            entityDB.ObjectState = ObjectState.Modified;
            var result = _context.Entry(entityDB);
            result.CurrentValues.SetValues(entity);
        }

        /// <summary>
        /// Turns off a column's replacement. It clears ReplaceTo, ReplaceQuery, FindChar and
        /// DefaultValue and sets IsReplaceActive to false on the stored row.
        /// </summary>
        public static void DeleteDataMapper(this IRepository<SegmenDetail> repository, int segmenDetailId)
        {
            _context = repository.GetContext();

            if (_context == null) return;

            var entityDB = repository.Queryable().FirstOrDefault(o => o.SegmenDetailId == segmenDetailId);

            // input and entityDB are the same object, so the cleared fields are changed directly
            // on the row the context tracks. The SetValues below copies that row onto itself.
            var input = entityDB;
            input.ReplaceTo = null;
            input.ReplaceQuery = null;
            input.FindChar = null;
            input.IsReplaceActive = false;
            input.DefaultValue = null;

            _context.Entry(entityDB).State = System.Data.Entity.EntityState.Modified;
            entityDB.ObjectState = ObjectState.Modified;
            var result = _context.Entry(entityDB);
            result.CurrentValues.SetValues(input);
        }

        /// <summary>
        /// For each posted column, clears ReplaceTo and FindChar and sets IsReplaceActive to the
        /// opposite of the stored flag, then copies all posted values onto the stored row. A stored
        /// true therefore becomes false, and a stored false becomes true.
        /// </summary>
        public static void SetNoActiveReplacement(this IRepository<SegmenDetail> repository, IEnumerable<SegmenDetail> entities)
        {
            _context = repository.GetContext();

            if (_context == null) return;

            // With an empty input the method returns before any row is queried.
            if(!entities.Any()) return;

            entities.ToList().ForEach(itemDetail =>
            {
                var entityDB = repository.Queryable().FirstOrDefault(o => o.SegmenDetailId == itemDetail.SegmenDetailId);

                itemDetail.ReplaceTo = null;
                itemDetail.FindChar = null;
                itemDetail.IsReplaceActive = !entityDB.IsReplaceActive;

                _context.Entry(entityDB).State = System.Data.Entity.EntityState.Modified;
                entityDB.ObjectState = ObjectState.Modified;
                var result = _context.Entry(entityDB);
                result.CurrentValues.SetValues(itemDetail);
            });
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Writes the current-version, non-default columns of one segment to an Excel file in the
        /// configured file folder. The name is the company identifier, year, month and segment code
        /// joined by dots.
        /// </summary>
        public static void GenerateFileExcel(this IRepository<Segmen> repository, int segmenId, int year, int month)
        {
            // The month is padded to two digits for the period, so a year of 1234 and month 7 give
            // 123407. The file name below uses the unpadded month, so the same call produces
            // ".1234.7." in the name.
            var period = int.Parse($"{year}{month.ToString().PadLeft(2, '0')}");

            var selridexFilePath = AppConfigRepository.FindByName(repository.GetRepository<AppConfig>(), AppConfigs.PathFile);
            var segmen = repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            var identityCompany = AppConfigRepository.FindCompanyIdentifier(repository.GetRepository<AppConfig>(), segmen.CompanyId);

            // Rows whose IsDefault is null count as non-default and are exported. The query is
            // still unexecuted when it is handed to ToExcel.
            var segmenDetails = repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.SegmenId == segmenId && o.Version == segmen.Version && o.IsDefault != true);

            var fileHeader = string.Format("{0}.{1}.{2}.{3}",
                                        identityCompany,
                                        year,
                                        month,
                                        segmen.Code);
            var fileName = Path.Combine(selridexFilePath, $"{fileHeader}.xlsx");
            // The history record passed along carries the header, the period and a fixed row range
            // of 1 to 1000000.
            segmenDetails.ToExcel(repository, new SegmenFileHistory
            {
                SegmenId = segmenId,
                FileName = fileHeader,
                Header = fileHeader,
                Period = period,
                StartRow = 1,
                EndRow = 1000000
            }, fileName);
        }

        /// <summary>
        /// Saves the given table as an Excel file named after the company identifier and segment
        /// code. On success it returns only the file name with its extension, without the folder.
        /// It returns null when ToExcel reports false.
        /// </summary>
        public static string GenerateFileExcelDataPartialFeedbackMessage(this IRepository<Segmen> repository, int segmenId, DataTable data)
        {
            var selridexFilePath = AppConfigRepository.FindByName(repository.GetRepository<AppConfig>(), AppConfigs.PathFile);

            var segmen = repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            var identityCompany = AppConfigRepository.FindCompanyIdentifier(repository.GetRepository<AppConfig>(), segmen.CompanyId);

            var fileHeader = string.Format("{0}.{1}.DataPartial_Feedback_Message", identityCompany, segmen.Code);
            var fileName = Path.Combine(selridexFilePath, $"{fileHeader}.xlsx");

            var result = data.ToExcel(fileName);

            if (result)
            {
                return $"{fileHeader}.xlsx";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same path as the feedback-message export. Only the fixed suffix of the file
        /// name differs.
        /// </summary>
        public static string GenerateFileExcelExcelDataInformation(this IRepository<Segmen> repository, int segmenId, DataTable data)
        {
            var selridexFilePath = AppConfigRepository.FindByName(repository.GetRepository<AppConfig>(), AppConfigs.PathFile);

            var segmen = repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            var identityCompany = AppConfigRepository.FindCompanyIdentifier(repository.GetRepository<AppConfig>(), segmen.CompanyId);

            var fileHeader = string.Format("{0}.{1}.Fasilitas_Pending", identityCompany, segmen.Code);
            var fileName = Path.Combine(selridexFilePath, $"{fileHeader}.xlsx");

            var result = data.ToExcel(fileName);

            if (result)
            {
                return $"{fileHeader}.xlsx";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Queues each posted relation as an insert, in input order. A relation with id 0 is a
        /// plain insert. An empty input changes nothing.
        /// </summary>
        public static void InsertSegmentRelation(this IRepository<SegmentRelation> repository, IEnumerable<SegmentRelation> entities)
        {
            _context = repository.GetContext();
            DbSet<SegmentRelation> dbSetSegmentRelation = _context.Set<SegmentRelation>();

            if (_context == null) return;

            if (entities.Any()) entities.ToList().ForEach(entity =>
            {
                // A relation that carries an id has its stored row deleted. The incoming one is
                // added as a new row, so a new id is generated.
                if (entity.SegmentRelationId != 0)
                {
                    var data = repository.Queryable().FirstOrDefault(o => o.SegmentRelationId == entity.SegmentRelationId);

                    if (data != null)
                    {
                        _context.Entry(data).State = System.Data.Entity.EntityState.Deleted;
                        data.ObjectState = ObjectState.Deleted;
                        dbSetSegmentRelation.Attach(data);
                        _context.SyncObjectState(data);
                    }
                }

                _context.Entry(entity).State = System.Data.Entity.EntityState.Added;
                entity.ObjectState = ObjectState.Added;
                if (_context.Entry(entity).State == EntityState.Detached)
                    dbSetSegmentRelation.Attach(entity);
                _context.SyncObjectState(entity);
            });
        }

        /// <summary>
        /// Builds one CustomSegmenRelation per distinct SourceSegmenCode, in order of first
        /// appearance. Every stored relation with that source code becomes one entry in Relations.
        /// For example, rows with sources A, A and D give two results: A with two entries and D
        /// with one.
        /// </summary>
        public static IEnumerable<CustomSegmenRelation> GetSegmenRelation(this IRepository<SegmentRelation> repository)
        {
            var segmenRelations = repository.Queryable().ToList();

            var results = new List<CustomSegmenRelation>();
            // An empty table returns an empty list, not null.
            if (!segmenRelations.Any()) return results;

            IEnumerable<SegmentRelation> queryDetails = from x in segmenRelations
                                                         group x by x.SourceSegmenCode into g
                                                         select g.First();
            queryDetails.ToList().ForEach(item =>
            {
                var result = new CustomSegmenRelation();
                result.PrimaryTableName = item.SourceSegmenCode;
                result.primaryKey = item.SourceColumnName;
                result.Relations = new List<CustomSegmenRelationDetail>();

                var resultDetails = new List<CustomSegmenRelationDetail>();

                var lstDetails = segmenRelations.Where(o => o.SourceSegmenCode == item.SourceSegmenCode).ToList();

                lstDetails.ForEach(itemDest =>
                {
                    // ForignKey takes DestSegmenCode and ForignTableName takes DestColumnName,
                    // each copied as they stand.
                    var detail = new CustomSegmenRelationDetail();
                    detail.ForignKey = itemDest.DestSegmenCode;
                    detail.ForignTableName = itemDest.DestColumnName;
                    resultDetails.Add(detail);
                });

                result.Relations = resultDetails;
                results.Add(result);
            });

            return results;
        }

        /// <summary>
        /// Lists the columns of a segment's current Version and adds a synthetic "Id" column of
        /// type int with Sequence 0. Columns created by this file are numbered from 1, so sorting
        /// puts Id first.
        /// </summary>
        public static List<Column> GetColumnSegmenDetail(this IRepository<Segmen> repository, int segmenId)
        {

            var segmen = repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            var queryDetails = repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.SegmenId == segmenId && o.Version == segmen.Version);
                var results = queryDetails.Select(
                    x => new Column
                    {
                        Name = x.ColumnName,
                        Type = x.ColumnType,
                        Length = x.Length,
                        IsPrimaryKey = x.IsPrimaryKey,
                        Mco = x.MCO,
                        Description = x.Description,
                        IsDefault = x.IsDefault,
                        ReferenceCategory = x.ReferenceCategory,
                        Sequence = x.Sequence,
                    }).ToList();

                results.Add(new Column
                {
                    Name = "Id",
                    Type = "int",
                    IsDefault = true,
                    Sequence = 0
                });

            // OrderBy is stable, so a stored column with Sequence 0 would sort before Id, which
            // was appended last.
            return results.OrderBy(x => x.Sequence).ToList();
        }

        /// <summary>
        /// Gathers the zipped output of several segments for one period and company. FileType 1
        /// extracts into a per-user temporary folder under DirTxtFiles, then repacks it as a single
        /// zip. FileType 2 extracts into a folder under the configured download path and leaves the
        /// files there.
        /// </summary>
        public static void MultipleDownload(this IRepository<Segmen> repository, FileDownload fileDownload)
        {
            try
            {
                var selridexFilePath = AppConfigRepository.FindByName(repository.GetRepository<AppConfig>(), AppConfigs.PathFile);

                // An ExtensionType above 3 gets a "-Partial" suffix, so 5 becomes "5-Partial"
                // while 2 stays "2". This value is part of every folder and zip name below.
                var ext = fileDownload.ExtensionType > 3 ? 
                            $"{fileDownload.ExtensionType}-Partial" : 
                            fileDownload.ExtensionType.ToString();

                var destinationPathFile = "";
                switch (fileDownload.FileType)
                {
                    case 1:
                        destinationPathFile = Path.Combine(selridexFilePath, "DirTxtFiles", $"Temp{fileDownload.Period}-{fileDownload.CompanyId}{ext}-{fileDownload.UserId}");
                        break;
                    case 2:
                        var downloadFolderName = $"{fileDownload.Period}-{fileDownload.CompanyId}{ext}";
                        destinationPathFile = Path.Combine(AppConfigRepository.FindByName(repository.GetRepository<AppConfig>(), AppConfigs.DownloadPath), downloadFolderName);
                        break;
                }

                // The destination folder is created empty before any archive is extracted into it.
                ExtensionFile.CreateEmptyDirectory(destinationPathFile);
                // SegmenIds is a comma-separated list. For each id, the file
                // "{id}-{Period}-{CompanyId}{ext}.zip" is read from the configured file folder and
                // extracted into the destination.
                var arraySegmenIds = fileDownload.SegmenIds.Split(',');
                for (int i = 0; i < arraySegmenIds.Length; i++)
                {
                    var segmenId = arraySegmenIds[i];
                    var sourceFileName = $"{segmenId}-{fileDownload.Period}-{fileDownload.CompanyId}{ext}.zip";
                    var sourcePathFileZip = Path.Combine(selridexFilePath, sourceFileName);
                    ExtensionFile.ExtractToDirectory(sourcePathFileZip, destinationPathFile);
                }

                // The repacked zip is named "{Period}-{CompanyId}-{ext}{FileType}.zip" and written
                // to the file folder. The temporary folder is removed afterwards.
                if (fileDownload.FileType == 1)
                {
                    var fileNameTxtZip = $"{fileDownload.Period}-{fileDownload.CompanyId}-{ext}{fileDownload.FileType}.zip";
                    var destinationFileNameTxtZip = Path.Combine(selridexFilePath, fileNameTxtZip);
                    ExtensionFile.CompressToZip(destinationPathFile, destinationFileNameTxtZip);
                    ExtensionFile.DeleteFolderAndFile(destinationPathFile);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Marks the segment as unpublished and queues every posted column for deletion, then marks
        /// the segment Modified.
        /// </summary>
        public static void DeleteColumns(this IRepository<Segmen> repository, Segmen entity)
        {
            entity.IsPublished = false;
            _context = repository.GetContext();

            // The columns are taken off the segment and kept in a separate list, so they are
            // handled one by one as deletions rather than through the segment's entry.
            var tempDetails = entity.SegmenDetail.ToList();
            entity.SegmenDetail = null;
            tempDetails.ForEach(o =>
            {
                _context.Entry(o).State = System.Data.Entity.EntityState.Deleted;
                o.ObjectState = ObjectState.Deleted;
                _context.Set<SegmenDetail>().Attach(o);
                _context.SyncObjectState(o);
            });

            _context.Entry(entity).State = EntityState.Modified;
            entity.ObjectState = ObjectState.Modified;
            var entry = _context.Entry(entity);
            entry.CurrentValues.SetValues(entity);
        }

        /// <summary>
        /// Adds each posted conditional and its details as new rows under the given new column. The
        /// details are read before the collection is cleared, then attached separately. Each detail
        /// is pointed at its conditional by ConditionalId, and its Conditional and Operation1 links
        /// are dropped first.
        /// </summary>
        private static void InsertConditionalValidation(this IRepository<Segmen> repository, SegmenDetail segmenDetail, IEnumerable<Conditional> conditionals)
        {
            var conditionalDetails = new List<ConditionalDetail>();
            foreach (var conditional in conditionals)
            {
                conditionalDetails = conditional.ConditionalDetail.ToList();

                conditional.ConditionalDetail = null;
                conditional.Operation1 = null;

                // The new column has no key before saving, so the conditional refers to it.
                conditional.SegmenDetail = segmenDetail;

                conditional.ObjectState = ObjectState.Added;
                _context.Set<Conditional>().Attach(conditional);
                _context.SyncObjectState(conditional);

                foreach (var conditionalDetail in conditionalDetails)
                {
                    conditionalDetail.Conditional = null;
                    conditionalDetail.Operation1 = null;

                    conditionalDetail.ConditionalId = conditional.ConditionalId;
                    conditionalDetail.ObjectState = ObjectState.Added;
                    _context.Set<ConditionalDetail>().Attach(conditionalDetail);
                    _context.SyncObjectState(conditionalDetail);
                }
            }
        }

        /// <summary>
        /// Copies each posted column onto the stored row with the same SegmenDetailId. The segment
        /// is loaded by SegmenId alone, so its columns of every Version are searched. Posted
        /// columns with no stored match are skipped. The segment row itself is not changed here.
        /// </summary>
        private static void UpdateColumnWithoutChangeStatus(this IRepository<Segmen> repository, Segmen entity)
        {
            _context = repository.GetContext();

            if (_context == null) return;

            var entityDB = repository.Queryable()
                                     .Include("SegmenDetail")
                                     .FirstOrDefault(o => o.SegmenId == entity.SegmenId);

            // The default-column query is not materialized, so the Any below queries it once per
            // posted column.
            var defaultColumns = repository.GetRepository<DefaultSegmenDetail>().Queryable();

            foreach (var currentDetail in entity.SegmenDetail)
            {
                var existingDetail = entityDB.SegmenDetail.FirstOrDefault(o => o.SegmenDetailId == currentDetail.SegmenDetailId);
                if (existingDetail != null)
                {
                    _context.Entry(existingDetail).State = System.Data.Entity.EntityState.Modified;
                    existingDetail.ObjectState = ObjectState.Modified;
                    var result = _context.Entry(existingDetail);
                    result.CurrentValues.SetValues(currentDetail);

                    // IsDefault is recomputed from the default-column table by an exact ColumnName
                    // match after the posted values are copied, whatever the client sent.
                    existingDetail.IsDefault = defaultColumns.Any(o=>o.ColumnName == existingDetail.ColumnName);
                }
            };
        }

        /// <summary>
        /// Turns a published segment's posted columns into a new draft set. Each posted column
        /// becomes a new Version 0 row, numbered from 1 in posted order. For example, posted ids
        /// 11, 12 and 13 become new rows with Sequence 1, 2 and 3. The stored published rows are
        /// not touched, and the stored segment takes the posted values with IsPublished false.
        /// </summary>
        private static void UpdateColumnWithChangeStatusWhenPublished(this IRepository<Segmen> repository, Segmen entity)
        {
            _context = repository.GetContext();

            _dbSet = _context.Set<SegmenDetail>();
            _dbSetConditional = _context.Set<Conditional>();
            _dbSetConditionalDetail = _context.Set<ConditionalDetail>();

            if (_context == null) return;

            var versionSegmen = 0;
            if (entity.IsPublished) versionSegmen = entity.Version;

            var entityDB = repository.Queryable()
                                     .Include("SegmenDetail")
                                     .FirstOrDefault(o => o.SegmenId == entity.SegmenId && o.Version == versionSegmen);

            var contextSegmenDetailRepo = repository.GetRepository<SegmenDetail>().GetContext();

            // This must happen before the SetValues at the end, since it is what carries the draft
            // status onto the stored segment.
            entity.IsPublished = false;

            var no = 1;
            foreach (var item in entity.SegmenDetail)
            {
                // The posted conditionals are read, then cleared so that attaching the column does
                // not attach them; InsertConditionalValidation adds them to the new column.
                var conditionals = item.Conditional;
                // The navigation links are cleared so that attaching the column does not also
                // attach the related segment, data source or user objects.
                item.Conditional = null;
                item.Segmen = null;
                item.DataSource = null;
                item.User = null;
                item.User1 = null;

                item.SegmenDetailId = 0;
                item.SegmenId = entity.SegmenId;
                item.Sequence = no;
                item.CreatedDate = DateTime.Now;
                item.ModifiedDate = DateTime.Now;
                item.ModifiedBy = entity.ModifiedBy;
                item.CreatedBy = entity.CreatedBy;
                item.Version = 0;

                // A null IsDefault is stored as false.
                item.IsDefault = item.IsDefault == null ? false : item.IsDefault;

                item.ObjectState = ObjectState.Added;
                _dbSet.Attach(item);
                _context.SyncObjectState(item);

                if (conditionals != null) InsertConditionalValidation(repository, item, conditionals);
                no++;
            }

            _context.Entry(entityDB).State = EntityState.Modified;
            entityDB.ObjectState = ObjectState.Modified;
            var result = _context.Entry(entityDB);
            result.CurrentValues.SetValues(entity);
        }

        /// <summary>
        /// Applies the posted columns to the Version 0 draft set as a diff keyed by SegmenDetailId.
        /// For example, with stored ids 1, 2 and 3 and posted ids 2, 3 and 0, row 1 is deleted,
        /// rows 2 and 3 take the posted values, and the id 0 column is added.
        /// </summary>
        private static void UpdateColumnWithChangeStatusWhenDraft(this IRepository<Segmen> repository, Segmen entity)
        {
            _context = repository.GetContext();

            _dbSet = _context.Set<SegmenDetail>();
            _dbSetConditional = _context.Set<Conditional>();
            _dbSetConditionalDetail = _context.Set<ConditionalDetail>();

            if (_context == null) return;

            var entityDB = repository.Queryable().FirstOrDefault(o => o.SegmenId == entity.SegmenId);
            // The segment is loaded without its columns. Its collection is then filled with the
            // draft rows only, so the diff below never sees published rows.
            entityDB.SegmenDetail = repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.Version == 0 && o.SegmenId == entity.SegmenId).ToList();

            var addData = entity.SegmenDetail.Except(entityDB.SegmenDetail, add => add.SegmenDetailId).ToList();
            // Stored draft rows whose id is absent from the post are queued for deletion.
            var deleteData = entityDB.SegmenDetail.Except(entity.SegmenDetail, del => del.SegmenDetailId).ToList();
            deleteData.ForEach(c =>
            {
                _context.Entry(c).State = System.Data.Entity.EntityState.Deleted;
                c.ObjectState = ObjectState.Deleted;
                _context.Set<SegmenDetail>().Attach(c);
                _context.SyncObjectState(c);
            });

            foreach (var item in entity.SegmenDetail)
            {
                // An id of 0 marks a column added on the client. A row with an existing id takes
                // its posted values, and the segment takes the posted segment's values.
                if (item.SegmenDetailId == 0)
                {
                    item.SegmenId = entity.SegmenId;
                    item.ObjectState = ObjectState.Added;
                    if (_context.Entry(item).State == EntityState.Detached) _context.Set<SegmenDetail>().Attach(item);
                    _context.SyncObjectState(item);
                }
                else
                {
                    var existingDetail = entityDB.SegmenDetail.FirstOrDefault(o => o.SegmenDetailId == item.SegmenDetailId);
                    if (existingDetail != null)
                    {
                        existingDetail.ObjectState = ObjectState.Modified;
                        _context.Entry(existingDetail).CurrentValues.SetValues(item);
                    }

                    entityDB.ObjectState = ObjectState.Modified;
                    var result = _context.Entry(entityDB);
                    result.CurrentValues.SetValues(entity);
                }
            }
        }

        /// <summary>
        /// Returns the conditionals of one column together with their details. A column with no
        /// conditionals gives an empty list.
        /// </summary>
        private static List<Conditional> GetConditionalBySegmenDetailId(this IRepository<Segmen> repository, int segmenDetailId)
        {
            IQueryable<Conditional> conditionals = repository.GetRepository<Conditional>()
                      .Queryable()
                      .Include("ConditionalDetail")
                      .Where(x => x.SegmenDetailId == segmenDetailId);

            return conditionals.ToList();
        }
        #endregion
    }
}
