using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using Repository.Pattern.Infrastructure;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ICustomStoredProcedure
    {
        /// <summary>
        /// Makes the report table of the segment's published version and its companions (layout at
        /// the top of SelridexEntities.Segmen.cs), or adds to the existing ones the data columns they
        /// lack, each after its predecessor by Sequence; rows stay. An empty TableName is set first,
        /// from the company id and the code. Returns the number of columns added.
        /// </summary>
        public Task<int> GenerateTable(int? segmenId)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (string.IsNullOrEmpty(segmen.TableName))
            {
                segmen.TableName = "Report_" + segmen.CompanyId + "_" + segmen.Code;
                segmen.ObjectState = ObjectState.Modified;
                SaveChanges();
            }
            var columns = this.PeriodColumns(segmen.SegmenId, 0).Select(o => o.ColumnName).ToList();
            var tables = new[]
            {
                // suffix, own columns and keys, the column the data columns follow (null: none)
                new[] { "", "`Id` BIGINT NOT NULL AUTO_INCREMENT, `Period` INT NOT NULL, PRIMARY KEY (`Id`), KEY (`Period`)", "Period" },
                new[] { ReportTable.Version, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, `Version` INT NOT NULL, PRIMARY KEY (`Id`, `Version`), KEY (`Period`, `Version`)", "Version" },
                new[] { ReportTable.Archive, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, PRIMARY KEY (`Id`), KEY (`Period`)", "Period" },
                new[] { ReportTable.Repository, "`Id` BIGINT NOT NULL AUTO_INCREMENT, PRIMARY KEY (`Id`)", "Id" },
                new[] { ReportTable.RepositoryPrevious, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, PRIMARY KEY (`Id`)", "Period" },
                new[] { ReportTable.Validation, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, `CIF` TEXT NULL, `FailedTechnical` INT NOT NULL DEFAULT 0, "
                    + "`FailedConditional` INT NOT NULL DEFAULT 0, `Warning` INT NOT NULL DEFAULT 0, `Type` CHAR(1) NOT NULL DEFAULT 'N', PRIMARY KEY (`Id`), KEY (`Period`)", null },
            };
            var added = 0;
            foreach (var table in tables)
            {
                var name = ReportTable.Name(segmen, table[0]);
                this.Execute("CREATE TABLE IF NOT EXISTS " + name + " (" + table[1] + ")");
                if (table[2] == null)
                    continue;
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var command = this.Command("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0", segmen.TableName + table[0]))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        existing.Add(reader.GetString(0));
                var after = table[2];
                var adds = new List<string>();
                foreach (var column in columns)
                {
                    if (existing.Add(column))
                        adds.Add("ADD COLUMN " + ReportTable.Quote(column) + " TEXT NULL AFTER " + ReportTable.Quote(after));
                    after = column;
                }
                if (adds.Any())
                    this.Execute("ALTER TABLE " + name + " " + string.Join(", ", adds));
                added += adds.Count;
            }
            return Task.FromResult(added);
        }

        public Task<int> GenerateInitialData(int? companyId)
        {
            throw new NotImplementedException("GenerateInitialData");
        }

        public Task<int> DeleteCompany(int? companyId)
        {
            throw new NotImplementedException("DeleteCompany");
        }

        /// <summary>
        /// True when an active group of the user holds a navigation detail of one of the
        /// navigation ids with one of the access names (both comma lists).
        /// </summary>
        public bool IsPermitted(int userId, string navigationId, string accessName)
        {
            var navigationIds = (navigationId ?? string.Empty).Split(',').Select(o => int.Parse(o.Trim())).ToList();
            var accessNames = (accessName ?? string.Empty).Split(',').Select(o => o.Trim()).ToList();
            return Group.Any(g => g.IsActive && g.User2.Any(u => u.UserId == userId)
                && g.NavigationDetail.Any(d => navigationIds.Contains(d.NavigationId) && accessNames.Contains(d.Name)));
        }

        public void ClearUserActivityLog(int companyId)
        {
            throw new NotImplementedException("ClearUserActivityLog");
        }

        public void ClearValidationActivityLog(int companyId)
        {
            throw new NotImplementedException("ClearValidationActivityLog");
        }

        public void ClearTransactionActivityLog(int companyId)
        {
            throw new NotImplementedException("ClearTransactionActivityLog");
        }

        /// <summary>
        /// Copies the period's rows of the segment's report table, all or the partial ones, to its
        /// archive companion keeping Id (layout at the top of SelridexEntities.Segmen.cs), records it
        /// on the period's SegmenFeedingHistory row with the final ArchiveStatus or
        /// ArchivePartialStatus ("Archived", "Failed" with the error in TransactionLog), and lowers
        /// the JobArchiveCount that NotifyBackupDataReport raised on the first JobNotification row.
        /// </summary>
        public void BackupDataReport(int segmenId, int year, int month, int userId, bool isPartial = false)
        {
            var period = year * 100 + month;
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var archive = ReportTable.Name(segmen, ReportTable.Archive);
            var columns = this.PeriodColumns(segmenId, period).Select(o => ReportTable.Quote(o.ColumnName)).ToList();
            var rows = " FROM " + ReportTable.Name(segmen) + " t WHERE t.`Period` = @p0" + (isPartial ? " AND " + PartialRows(segmen, period, 1) : "");
            var sql = "DELETE FROM " + archive + (isPartial ? " WHERE `Id` IN (SELECT t.`Id`" + rows + ")" : " WHERE `Period` = @p0");
            var status = "Archived";
            try
            {
                using (var transaction = Database.BeginTransaction())
                {
                    this.Execute(sql, period, segmenId);
                    sql = "INSERT INTO " + archive + " (`Id`, `Period`" + string.Concat(columns.Select(o => ", " + o)) + ") SELECT t.`Id`, t.`Period`" + string.Concat(columns.Select(o => ", t." + o)) + rows;
                    this.Execute(sql, period, segmenId);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                status = "Failed";
                TransactionLog.Add(new Entities.TransactionLog { Module = "Archive", Action = "BackupDataReport", ErrorMessage = e.Message, FailedQuery = sql, ProcessBy = userId, ProcessDate = DateTime.Now, ObjectState = ObjectState.Added });
            }
            var history = SegmenFeedingHistory.First(o => o.SegmenId == segmenId && o.Period == period);
            if (isPartial)
                history.ArchivePartialStatus = status;
            else
                history.ArchiveStatus = status;
            history.ArchiveBy = userId;
            history.ArchiveDate = DateTime.Now;
            if (status == "Archived")
            {
                history.ArchiveDB = "dbo";
                history.ArchiveTable = segmen.TableName + ReportTable.Archive;
            }
            history.ObjectState = ObjectState.Modified;
            SaveChanges();
            this.Execute("UPDATE `APP`.`JobNotification` SET `JobArchiveCount` = GREATEST(`JobArchiveCount` - 1, 0) ORDER BY `JobId` LIMIT 1");
        }

        public void GenerateFileInformation(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GenerateFileInformation");
        }

        public int GetCountDataTable(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GetCountDataTable");
        }

        public void CorrectionDataByExcel(int segmenId, int period, int processBy, string fileName)
        {
            throw new NotImplementedException("CorrectionDataByExcel");
        }

        public IEnumerable<ViewTransactionLog> GetViewTransactionLog()
        {
            throw new NotImplementedException("GetViewTransactionLog");
        }

        public byte[] BuildCompanyVersion(int companyId)
        {
            throw new NotImplementedException("BuildCompanyVersion");
        }

        public IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type)
        {
            throw new NotImplementedException("GetListProcessTime");
        }

        public void DeleteTempValidationLog(string tableName)
        {
            throw new NotImplementedException("DeleteTempValidationLog");
        }

        public ConditionalQuery TestConditionalQuery(ConditionalQuery entity)
        {
            throw new NotImplementedException("TestConditionalQuery");
        }

        public void DeleteGroup(int groupId)
        {
            throw new NotImplementedException("DeleteGroup");
        }

        /// <summary>
        /// The database server's date as yyyyMMdd.
        /// </summary>
        public string GetDateDBServer()
        {
            return Database.SqlQuery<string>("SELECT DATE_FORMAT(NOW(), '%Y%m%d')").Single();
        }

        public Data<PartialDataSegmen> GetListDataPartialSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataPartialSegmen");
        }

        public Data<DynamicDto> GetListDataPartialFeedback(int segmenId, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataPartialFeedback");
        }

        public void DeleteDetailDataPartial(int segmenId, string partialCode)
        {
            throw new NotImplementedException("DeleteDetailDataPartial");
        }

        public DataTable GetListExcelDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListExcelDataInformation");
        }
    }
}
