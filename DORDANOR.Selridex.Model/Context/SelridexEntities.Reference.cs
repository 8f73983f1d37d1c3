using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Repository.Pattern.Infrastructure;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IReference
    {
        /// <summary>
        /// fileUrl is a text file in the UploadPath folder: a header line, then one reference a line,
        /// "Period|Category|Code|Description|LJKCode|Description2" (Period a date, e.g. 2024-01-31).
        /// The company's rows of the file's period and older move to ReferenceHistory (expiring
        /// now), and the file's rows are added for the company.
        /// </summary>
        public void ImportReference(string fileUrl, int companyId)
        {
            var now = DateTime.Now;
            var rows = File.ReadAllLines(Path.Combine(AppConfig.Single(o => o.Name == "UploadPath").Value, fileUrl))
                .Skip(1).Where(o => o.Trim().Length > 0).Select(o => o.Split('|'))
                .Select(f => new Entities.Reference
                {
                    Period = DateTime.Parse(f[0], CultureInfo.InvariantCulture), Category = f[1], Code = f[2], Description = f[3],
                    LJKCode = f.ElementAtOrDefault(4), Description2 = f.ElementAtOrDefault(5),
                    CompanyId = companyId, CreatedDate = now, ObjectState = ObjectState.Added
                }).ToList();
            var period = rows.Max(o => o.Period);
            using (var transaction = Database.BeginTransaction())
            {
                Database.ExecuteSqlCommand("INSERT INTO dbo.ReferenceHistory (Period, Category, Code, Description, LJKCode, Description2, CompanyId, CreatedDate, ExpiredDate) "
                    + "SELECT Period, Category, Code, Description, LJKCode, Description2, CompanyId, CreatedDate, @p0 FROM dbo.Reference WHERE CompanyId = @p1 AND Period <= @p2",
                    now, companyId, period);
                Database.ExecuteSqlCommand("DELETE FROM dbo.Reference WHERE CompanyId = @p0 AND Period <= @p1", companyId, period);
                Reference.AddRange(rows);
                SaveChanges();
                transaction.Commit();
            }
        }
    }
}
