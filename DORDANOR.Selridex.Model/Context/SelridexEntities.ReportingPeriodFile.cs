using DORDANOR.Selridex.Model.StoredProcedures.Context;
using Repository.Pattern.Infrastructure;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Linq;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IReportingPeriodFile
    {
        /// <summary>
        /// With isFile, fileName is one list file in the UploadPath folder: a header line, then one
        /// segment a line, "Period|SegmenCode|LJKType|LJKCode|CountFile|TotalRowSegmen" (Period
        /// yyyyMM). Otherwise fileName names the regulator's text files in that folder, separated
        /// by commas, each named "LJKType.LJKCode.yyyyMM.SegmenCode[.part].txt": a header line,
        /// then one row a line; the files of a period and segment are counted and their rows
        /// summed. Rows are upserted by Period and SegmenCode; returns their number.
        /// </summary>
        public Task<int> ImportReportTablePeriodFile(string fileName, int processBy,bool isFile)
        {
            var folder = AppConfig.Single(o => o.Name == "UploadPath").Value;
            var files = isFile
                ? File.ReadAllLines(Path.Combine(folder, fileName)).Skip(1).Where(o => o.Trim().Length > 0).Select(o => o.Split('|'))
                    .Select(f => new Entities.ReportingPeriodFile
                    {
                        Period = int.Parse(f[0]), SegmenCode = f[1], LJKType = f[2], LJKCode = f[3],
                        CountFile = int.Parse(f[4]), TotalRowSegmen = int.Parse(f[5])
                    }).ToList()
                : fileName.Split(',').Select(o => o.Trim())
                    .Select(o => new { Name = o.Split('.'), Rows = File.ReadLines(Path.Combine(folder, o)).Skip(1).Count(l => l.Trim().Length > 0) })
                    .GroupBy(o => new { Period = int.Parse(o.Name[2]), SegmenCode = o.Name[3] })
                    .Select(g => new Entities.ReportingPeriodFile
                    {
                        Period = g.Key.Period, SegmenCode = g.Key.SegmenCode, LJKType = g.First().Name[0], LJKCode = g.First().Name[1],
                        CountFile = g.Count(), TotalRowSegmen = g.Sum(o => o.Rows)
                    }).ToList();
            var now = DateTime.Now;
            foreach (var file in files)
            {
                var row = ReportingPeriodFile.FirstOrDefault(o => o.Period == file.Period && o.SegmenCode == file.SegmenCode);
                if (row == null)
                {
                    row = ReportingPeriodFile.Add(file);
                    row.CreatedBy = processBy;
                    row.CreatedDate = now;
                    row.ObjectState = ObjectState.Added;
                }
                else
                {
                    row.LJKType = file.LJKType;
                    row.LJKCode = file.LJKCode;
                    row.CountFile = file.CountFile;
                    row.TotalRowSegmen = file.TotalRowSegmen;
                    row.ObjectState = ObjectState.Modified;
                }
                row.ImportStatus = "Imported";
                row.ModifiedBy = processBy;
                row.ModifiedDate = now;
            }
            SaveChanges();
            return Task.FromResult(files.Count);
        }
    }
}
