// Stand-in for the Windows service named by the WindowsServiceName setting, which took the watcher
// files that SegmenService writes into {APP_ECSREPORT}/Watcher (FileWatcher.Create: one line a
// request, segmenId|year|month|userId|companyId|fileName|type). Every second, while the
// service-control stand-in (stubs/ServiceController) says that service is Running, it takes the
// files, oldest first, and deletes them:
// - a line of an ".export" file (type 2 when the line has none) becomes a workbook (EPPlus), zipped
//   into PATHFOLDER_FILE_EXPORT under the name that the download routes read: type 2 the period's
//   rows ({segmenId}-{period}-{companyId}2.zip), 4 its partial rows (...4-Partial.zip), 3/9 (all or
//   partial) the rows failing the latest validation run with their messages, 15/16 the same rows
//   without them, 11 the rows with warnings, 7 the run's messages, 8 the period's runs (names of
//   FileWatcher.GetFileName). For the types that NotifyExportExcel counts (2, 4; 3, 6, 7, 8, 9) it
//   then sets the final FileExcel(Partial/Error)Status ("Exported", or "Failed" with the error in
//   TransactionLog) and lowers the counter of the first JobNotification row that it raised;
// - a line of an ".import" file applies the uploaded workbook fileName through
//   CorrectionDataByExcel, which sets its own status and counter.
// scripts/start.sh starts it beside the API (and again when its process is killed, as
// KillProcessExport does) and scripts/stop.sh stops it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Service;
using Ionic.Zip;
using Repository.Pattern.Infrastructure;

namespace WindowsService
{
    public static class Program
    {
        public static void Main()
        {
            var serviceName = ConfigurationManager.AppSettings["WindowsServiceName"];
            // The service's process, as the service-control stand-in finds it (ServiceHandle).
            File.WriteAllText(Path.Combine(ConfigurationManager.AppSettings["ServiceControlStatePath"], serviceName + ".pid"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            while (true)
            {
                try
                {
                    if (new ServiceController(serviceName).Status == ServiceControllerStatus.Running)
                        foreach (var file in new DirectoryInfo(Path.Combine(Setting("APP_ECSREPORT"), "Watcher")).GetFiles().OrderBy(o => o.LastWriteTimeUtc))
                        {
                            var lines = File.ReadAllText(file.FullName).Split('\n').Select(o => o.Trim()).Where(o => o != "").ToList();
                            file.Delete();
                            foreach (var line in lines)
                                try
                                {
                                    using (var context = new SelridexEntities())
                                    {
                                        var fields = line.Split('|');
                                        if (file.Extension == ".import")
                                            context.CorrectionDataByExcel(int.Parse(fields[0]), int.Parse(fields[1]) * 100 + int.Parse(fields[2]), int.Parse(fields[3]), fields[5]);
                                        else if (file.Extension == ".export")
                                            Export(context, fields);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.Error.WriteLine(DateTime.Now + " " + file.Name + ": " + line + ": " + e);
                                }
                        }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(DateTime.Now + " " + e);
                }
                Thread.Sleep(1000);
            }
        }

        private static void Export(SelridexEntities context, string[] fields)
        {
            int segmenId = int.Parse(fields[0]), year = int.Parse(fields[1]), month = int.Parse(fields[2]), period = year * 100 + month;
            var type = fields.Length > 6 && fields[6] != "" ? int.Parse(fields[6]) : 2;
            var segmen = context.Segmen.Single(o => o.SegmenId == segmenId);
            var folder = Setting("PATHFOLDER_FILE_EXPORT");
            var name = type == 2 || type == 4 ? $"{segmenId}-{period}-{segmen.CompanyId}{(type == 4 ? "4-Partial" : "2")}" : FileWatcher.GetFileName(segmen, type, period, "xlsx");
            var status = "Exported";
            try
            {
                var workbook = Path.Combine(folder, Path.ChangeExtension(name, "xlsx"));
                if (name == "" || !Workbook(context, segmen, type, year, month).ToExcel(workbook))
                    throw new InvalidOperationException("No workbook of export type " + type);
                using (var zip = new ZipFile())
                {
                    zip.AddFile(workbook, "");
                    zip.Save(Path.Combine(folder, Path.ChangeExtension(name, "zip")));
                }
                File.Delete(workbook);
            }
            catch (Exception e)
            {
                status = "Failed";
                context.TransactionLog.Add(new TransactionLog { Module = "Export", Action = "ExportExcel", ErrorMessage = e.Message, FailedQuery = string.Join("|", fields), ProcessBy = int.Parse(fields[3]), ProcessDate = DateTime.Now, ObjectState = ObjectState.Added });
            }
            if (!new[] { 2, 3, 4, 6, 7, 8, 9 }.Contains(type))
                return;
            foreach (var history in context.SegmenFeedingHistory.Where(o => o.SegmenId == segmenId && o.Period == period).ToList())
            {
                if (type == 2)
                    history.FileExcelStatus = status;
                else if (type == 4)
                    history.FileExcelPartialStatus = status;
                else
                    history.FileExcelErrorStatus = status;
                history.ObjectState = ObjectState.Modified;
            }
            context.SaveChanges();
            var counter = type == 2 || type == 4 ? "`JobFileExcelCount`" : "`JobFileExcelErrorCount`";
            context.Database.ExecuteSqlCommand("UPDATE `APP`.`JobNotification` SET " + counter + " = GREATEST(" + counter + " - 1, 0) ORDER BY `JobId` LIMIT 1");
        }

        /// <summary>
        /// The rows of the workbook of an export type, with their column names as its header.
        /// </summary>
        private static DataTable Workbook(SelridexEntities context, Segmen segmen, int type, int year, int month)
        {
            var period = year * 100 + month;
            var runs = context.SegmenValidationResult.Where(o => o.SegmenId == segmen.SegmenId && o.Period == period).OrderBy(o => o.SegmenValidationResultId).ToList();
            var latest = runs.Select(o => o.SegmenValidationResultId).LastOrDefault();
            var details = context.SegmenValidationResultDetail.Where(o => o.SegmenValidationResultId == latest).OrderBy(o => o.SegmenValidationResultDetailId).ToList();
            if (type == 8)
                return Table(new[] { "Type", "Result", "Start", "End", "TotalFailed", "TotalWarning" }, runs.Select(o => new object[] { o.Type, o.Result, o.Start, o.End, o.TotalFailed, o.TotalWarning }));
            if (type == 7)
                return Table(new[] { "DataId", "ColumnName", "IsWarning", "Message" }, details.Select(o => new object[] { o.DataId, o.ColumnName, o.IsWarning, o.Message }));
            var report = context.GetDataReport(segmen.SegmenId, year, month, type == 4 || type == 9 || type == 16, 1, int.MaxValue, 0).Content;
            var rows = ((IEnumerable<object>)report.Data).Cast<List<object>>();
            if (type == 2 || type == 4)
                return Table(report.Column, rows);
            var messages = details.Where(o => o.DataId != null && (o.IsWarning == true) == (type == 11)).ToLookup(o => (long)o.DataId.Value, o => o.Message);
            var withMessage = type == 3 || type == 9 || type == 11;
            return Table(((IEnumerable<object>)report.Column).Concat(withMessage ? new[] { "Message" } : new string[0]),
                rows.Where(o => messages.Contains(Convert.ToInt64(o[0]))).Select(o => withMessage ? o.Concat(new[] { string.Join("; ", messages[Convert.ToInt64(o[0])]) }) : (IEnumerable<object>)o));
        }

        private static DataTable Table(IEnumerable<object> names, IEnumerable<IEnumerable<object>> rows)
        {
            var table = new DataTable();
            foreach (var name in names)
                table.Columns.Add(name.ToString());
            foreach (var row in rows)
                table.Rows.Add(row.Select(o => o is DBNull ? null : o).ToArray());
            return table;
        }

        private static string Setting(string name)
        {
            using (var context = new SelridexEntities())
                return context.AppConfig.Single(o => o.Name == name).Value;
        }
    }
}
