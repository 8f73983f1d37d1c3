/*
 * Builds Excel workbooks with EPPlus, packs and unpacks zip archives with DotNetZip, clears
 * directories, and trims navigation data for a lite version. The segment `ToExcel` overload writes
 * one header column per detail, ordered by `Sequence`. It then calls `AddSheetReference`, which
 * puts dropdown lists from hidden lookup sheets on the columns that have a reference category.
 * Next `AddFlag` adds a Create/Delete dropdown in the column after the last detail, and only then
 * is the package saved. `CreateEmptyDirectory` relies on the recursive `DeleteFolderAndFile`, and
 * the two navigation methods remove routes and detail entries whose names match fixed lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DORDANOR.Selridex.Model.Entities;
using OfficeOpenXml.DataValidation;
using OfficeOpenXml;
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Data;
using Ionic.Zip;
using DORDANOR.Selridex.Repository.Enum;
using Navigation = DORDANOR.Selridex.Model.Entities.Navigation;

namespace DORDANOR.Selridex.Repository.Utilities
{
    public static class ExtensionFile
    {
        /// <summary>
        /// Produces an empty input template at `sourceName`, with a header row and validations only
        /// and no data rows. Any existing file at that path is deleted first.
        /// </summary>
        public static void ToExcel(this IEnumerable<SegmenDetail> segmenDetail, IRepository<Segmen> repository, SegmenFileHistory segmenFileInfo, string sourceName)
        {
            try
            {
                if (File.Exists(sourceName))
                {
                    File.Delete(sourceName);
                    // Pauses 10 ms after the delete, before a new file with the same name is
                    // written.
                    Thread.Sleep(10);
                }

                // When there are no details, the old file is already gone and no new one is
                // written, so the caller ends up with no file at that path.
                if (!segmenDetail.Any())
                    return;

                using (var excelPackage = new ExcelPackage())
                {
                    var sheet = excelPackage.Workbook.Worksheets.Add("Sheet1");
                    // Row insertion is allowed unless the target file name contains
                    // "-ErrorValidation". Row and column deletion and column insertion are always
                    // disallowed.
                    sheet.Protection.AllowInsertRows = sourceName.Contains("-ErrorValidation") ? false : true;
                    sheet.Protection.AllowDeleteRows = false;
                    sheet.Protection.AllowInsertColumns = false;
                    sheet.Protection.AllowDeleteColumns = false;
                    // The sort fixes the column layout: the detail at index i in the sorted list
                    // goes to column i+1.
                    var segmenDetailData = segmenDetail.OrderBy(o => o.Sequence).ToList();

                    int columnCount = segmenDetailData.Count;
                    // The flag column sits right after the data columns. For example, 3 details
                    // fill headers in columns 1 to 3, and the Create/Delete column is 4 (D).
                    int flagColumn = columnCount + 1;
                    var referenceCategoryList = new List<CustomReferenceModel>();
                    int column = 1;
                    segmenDetailData.ForEach(c =>
                    {
                        sheet.Cells[1, column].Value = c.ColumnName;

                        // Columns with a reference category are remembered by column number so
                        // they can get a dropdown. The other header cells get the text format "@".
                        if (!string.IsNullOrEmpty(c.ReferenceCategory))
                            referenceCategoryList.Add(new CustomReferenceModel { Category = c.ReferenceCategory, Id = column });
                        else
                            sheet.Cells[1, column].Style.Numberformat.Format = "@"; //Set to text

                        column++;
                    });

                    sheet.Cells[1, flagColumn].Value = "Create\\Delete";

                    // Sets the row bound for the validations. Reference lists cover rows 2 to
                    // dataCount+10 and the flag list covers rows 2 to dataCount.
                    int dataCount = 1000000;
                    if (referenceCategoryList.Any())
                    {
                        sheet.AddSheetReference(excelPackage, columnCount, dataCount, referenceCategoryList, repository);
                    }

                    sheet.AddFlag(excelPackage, flagColumn, dataCount);

                    var excelFile = new FileInfo(sourceName);
                    excelPackage.SaveAs(excelFile);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Dumps a DataTable to Sheet1, using its column names as the header row because the second
        /// argument is true. Returns true on success and false on any exception, including a failed
        /// delete, so the caller never sees the error itself.
        /// </summary>
        public static bool ToExcel(this System.Data.DataTable data, string sourceName)
        {
            try
            {
                if (File.Exists(sourceName))
                {
                    File.Delete(sourceName);
                    Thread.Sleep(10);
                }
                FileInfo objFile = new FileInfo(sourceName);
                using (ExcelPackage objExcelPackage = new ExcelPackage(objFile))
                {
                    ExcelWorksheet objWorksheet = objExcelPackage.Workbook.Worksheets.Add("Sheet1");

                    objWorksheet.Cells["A1"].LoadFromDataTable(data, true);
                    objExcelPackage.Save();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the latest `Period` once. For each referenced category it fills a lookup sheet
        /// with Code in column A and Description in column B. It then attaches a list validation to
        /// that category's column in the main sheet, pointing at the codes.
        /// </summary>
        private static void AddSheetReference(this ExcelWorksheet sheet, ExcelPackage excelPackage, int columnCount, int dataCount, List<CustomReferenceModel> referenceCategoryList,
            IRepository<Segmen> repository)
        {
            try
            {
                if (referenceCategoryList.Any())
                {
                    // This is the highest `Period` across all references, not per category. If the
                    // table is empty it is the default value, and the filter below matches only
                    // rows with that default period.
                    var periodReference = repository.GetRepository<Reference>().Queryable().OrderByDescending(o => o.Period).Select(o => o.Period).FirstOrDefault();

                    foreach (var refDetail in referenceCategoryList)
                    {
                        // When two columns share a category, the existing sheet is reused and
                        // reloaded with the same rows. Each column still gets its own validation.
                        var currentSheet = excelPackage.Workbook.Worksheets.FirstOrDefault(o => o.Name == refDetail.Category);
                        if (currentSheet == null)
                        {
                            currentSheet = excelPackage.Workbook.Worksheets.Add(refDetail.Category);
                        }
                        // The lookup sheet is very hidden and password-protected, so users see its
                        // values only through the dropdown.
                        currentSheet.Hidden = eWorkSheetHidden.VeryHidden;
                        currentSheet.Protection.SetPassword("pass@word1");

                        var dataReference = repository.GetRepository<Reference>().Queryable()
                            .Where(r => r.Period == periodReference && r.Category.Equals(refDetail.Category))
                            .Select(rc => new { rc.Code, rc.Description })
                            .ToList();
                        // A category with no rows for that period leaves an empty hidden sheet,
                        // and its column gets no dropdown.
                        if (dataReference.Any())
                        {
                            //Range Code & decription
                            currentSheet.Cells["A1"].LoadFromCollection(dataReference, false);

                            // This is the address of A1:A{n}. With a single row EPPlus gives just
                            // "A1", so the branch widens it to "A1:A2" and the split yields two
                            // parts. With 5 rows it stays "A1:A5".
                            string address = currentSheet.Cells[1, 1, dataReference.Count, 1].Address.ToString();
                            if (address.Split(':').Length <= 1)
                            {
                                address = $"{address.Split(':')[0]}:A2";
                            }
                            var refs = address.Split(':');

                            //start column number ex: A=1 / B=2 / C=3
                            int startCol = refDetail.Id;

                            // The validation starts at row 2, so the header row is never
                            // restricted.
                            var validation = sheet.Cells[2, startCol, dataCount + 10, startCol].DataValidation.AddListDataValidation();
                            // With the error message off, Excel accepts values that are not in the
                            // list.
                            validation.ShowErrorMessage = false;

                            // Splits each endpoint into a column letter and a row number by
                            // trimming that letter. "A1:A5" gives A,1 and A,5, which builds
                            // ='Category'!$A$1:$A$5. Only a single-letter column parses this way,
                            // which holds because the data always starts in column A.
                            char startColumnReference = refs[0][0];
                            string startRowReference = refs[0].Trim(startColumnReference);
                            char endColumnReference = refs.Length > 1 ? refs[1][0] : refs[0][0];
                            string endRowReference = refs.Length > 1 ? refs[1].Trim(endColumnReference) : refs[0].Trim(endColumnReference);
                            validation.Formula.ExcelFormula = $"='{refDetail.Category}'!${startColumnReference}${startRowReference}:${endColumnReference}${endRowReference}";
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the segment id, period, file name, header and file extension into row 1 of a very
        /// hidden, protected "HiddenDict" sheet. The extension is the text after the last dot, for
        /// example "data.xlsx" gives "xlsx", and a name with no dot yields the whole name.
        /// </summary>
        private static void AddHiddenDict(this ExcelPackage excelPackage, SegmenFileHistory segmenFileInfo)
        {
            var sheet = excelPackage.Workbook.Worksheets.Add("HiddenDict");
            sheet.Hidden = eWorkSheetHidden.VeryHidden;
            sheet.Protection.SetPassword("pass@word1");
            sheet.Cells[1, 1].Value = segmenFileInfo.SegmenId.ToString();
            sheet.Cells[1, 2].Value = segmenFileInfo.Period.ToString();
            sheet.Cells[1, 3].Value = segmenFileInfo.FileName;
            sheet.Cells[1, 4].Value = segmenFileInfo.Header ?? null;
            sheet.Cells[1, 5].Value = segmenFileInfo.FileName.Split('.').LastOrDefault();
        }

        /// <summary>
        /// Creates the "FlagDeleted" sheet with codes C and D in column A and their labels in
        /// column B. The flag column then gets a list validation limited to those two codes.
        /// </summary>
        private static void AddFlag(this ExcelWorksheet sheet, ExcelPackage excelPackage, int flagColumn, int dataCount)
        {
            try
            {
                var flagSheet = excelPackage.Workbook.Worksheets.Add("FlagDeleted");
                flagSheet.Hidden = eWorkSheetHidden.VeryHidden;
                flagSheet.Protection.SetPassword("pass@word1");
                flagSheet.Cells[1, 1].Value = "C";
                flagSheet.Cells[1, 2].Value = "Create";
                flagSheet.Cells[2, 1].Value = "D";
                flagSheet.Cells[2, 2].Value = "Delete";

                // The range A1:A2 always splits into "A1" and "A2", so the formula built below is
                // ='FlagDeleted'!$A$1:$A$2.
                var refDeleted = flagSheet.Cells[1, 1, 2, 1].Address.ToString().Split(':');
                var validation = sheet.Cells[2, flagColumn, dataCount, flagColumn].DataValidation.AddListDataValidation();
                // Unlike the reference lists, this one uses a stop error, so Excel blocks any
                // value other than C or D.
                validation.ShowErrorMessage = true;
                validation.ErrorStyle = ExcelDataValidationWarningStyle.stop;
                validation.ErrorTitle = "An invalid value was entered";
                validation.Error = "Select a value from the list";
                char startColumnReference = refDeleted[0][0];
                string startRowReference = refDeleted[0].Trim(startColumnReference);
                char endColumnReference = refDeleted.Length > 1 ? refDeleted[1][0] : refDeleted[0][0];
                string endRowReference = refDeleted.Length > 1 ? refDeleted[1].Trim(endColumnReference) : refDeleted[0].Trim(endColumnReference);
                validation.Formula.ExcelFormula = $"='FlagDeleted'!${startColumnReference}${startRowReference}:${endColumnReference}${endRowReference}";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the zip file does not exist. Existing files at the target are
        /// overwritten without warning.
        /// </summary>
        public static void ExtractToDirectory(this string sourceZip, string destination)
        {
            if (File.Exists(sourceZip))
            {
                // Builds an absolute base path with a trailing separator, so the prefix test below
                // cannot match a sibling folder. For example, "/out2/x" does not start with
                // "/out/".
                var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(destination) ? "." : destination);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDirectory += Path.DirectorySeparatorChar;

                using (ZipFile zip = ZipFile.Read(sourceZip))
                {
                    foreach (var entry in zip)
                    {
                        var entryPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FileName));
                        // Skips any entry whose resolved path lands outside the base directory,
                        // comparing case-insensitively.
                        if (!entryPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            continue;

                        entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every file under `sourcePath`, recursively. The folder stored in the archive is the
        /// file's folder with the `sourcePath` text removed: for `sourcePath` "C:\out",
        /// "C:\out\a\b.txt" is stored under "\a", and a file directly in the root goes to the
        /// archive root. When there are no files, no zip is written.
        /// </summary>
        public static void CompressToZip(this string sourcePath, string destinationZip)
        {
            using (var zip = new ZipFile())
            {
                var files = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories);
                if (files.Length > 0)
                {
                    foreach (var file in files)
                    {
                        zip.AddFile(file, Path.GetDirectoryName(file).Replace(sourcePath, string.Empty));
                    }
                    zip.Save(destinationZip);
                }
            }
        }

        /// <summary>
        /// Always leaves an empty directory at `target_dir`: an existing one is removed with all
        /// its content and then recreated.
        /// </summary>
        public static void CreateEmptyDirectory(this string target_dir)
        {
            if (Directory.Exists(target_dir))
            {
                // delete all files
                DeleteFolderAndFile(target_dir);

                Directory.CreateDirectory(target_dir);
            }
            else
            {
                Directory.CreateDirectory(target_dir);
            }
        }

        /// <summary>
        /// Deletes depth-first: files first, then each subdirectory recursively, then the folder
        /// itself. The final non-recursive `Directory.Delete` needs the folder to be empty by then.
        /// A missing directory is a no-op.
        /// </summary>
        public static void DeleteFolderAndFile(this string target_dir)
        {
            if (Directory.Exists(target_dir))
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteFolderAndFile(dir);
                }

                Thread.Sleep(1);

                Directory.Delete(target_dir);
            }
        }

        /// <summary>
        /// Deletes the file if it exists and does nothing otherwise.
        /// </summary>
        public static void DeleteFile(this string target_file)
        {
            if (File.Exists(target_file))
            {
                File.Delete(target_file);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Returns a new list without the navigations whose `Url` exactly equals a listed route. It
        /// also strips detail entries with listed names. The list is new, but the `Navigation`
        /// objects are the caller's, so the detail removals change the input too.
        /// </summary>
        public static IEnumerable<Navigation> GetNavigationLiteVersion(this IEnumerable<Navigation> navigations)
        {
            List<Navigation> liteVersionNavigation = new List<Navigation>();

            List<string> navigationUrls = new List<string>()
            {
                "/Validation/:eRequestId",
                "/ValidationForm/:eRequestId/:erRequestId",
                "/ValidationResult/:eRequestId/:erRequestId/:vRequestId",
                "/ValidationResult/:eRequestId/:erRequestId/:vRequestId/:tRequestId",
                "/Validation/:eRequestId",
                "/ValidationForm/:eRequestId/:erRequestId",
                "/Conditional/", 
                "/JobQueue/",
                "/SegmentSummary/"
            };

            //copy to another variable
            liteVersionNavigation = navigations.ToList();

            // Matching is exact and case-sensitive, so a route with a different case or trailing
            // slash is kept.
            var exceptNavigation = navigations.Where(o => navigationUrls.Any(a => a == o.Url)).ToList();

            //Remove only navigation result
            exceptNavigation.ForEach(o => liteVersionNavigation.Remove(o));

            //Remove only child detail
            string[] excludeForLiteVersions = { "Validation", "Export Excel", "Download Excel", "Correction By Excel", "Add By Excel", "Correction By Excel','Validation','Export Excel", "Download Excel", "Correction By Excel", "Add By Excel", "Export Excel", "Download Excel", "Correction By Excel", "Add By Excel", "Add By Inline", "Correction By Form" };
            // Join pairs each detail with every equal name in the array, so a detail can appear
            // more than once in the removal list.
            liteVersionNavigation.ForEach(nav =>
            {
                // The matches are materialized with `ToList` before removing, because changing
                // `NavigationDetail` while the Join still enumerates it would fail.
                var exceptNavigationDetail = nav.NavigationDetail.Join(excludeForLiteVersions, a => a.Name, b => b, (a, b) => a).ToList();

                exceptNavigationDetail.ForEach(o => nav.NavigationDetail.Remove(o));
            });


            return liteVersionNavigation;
        }

        /// <summary>
        /// Removes the listed detail names from each group's own `NavigationDetail` in place, then
        /// flattens what is left into one list in group order. Groups with no details contribute
        /// nothing.
        /// </summary>
        public static List<NavigationDetail> ToLiteVersion(this List<Group> groupNavigation)
        {
            List<NavigationDetail> results = new List<NavigationDetail>();

            string[] excludeForLiteVersions =
            {
                "Validation",
                "Export Excel",
                "Download Excel",
                "Correction By Excel",
                "Add By Excel",          
                "Correction By Excel','Validation','Export Excel",
                "Download Excel",
                "Correction By Excel",
                "Add By Excel",                
                "Export Excel",
                "Download Excel",
                "Correction By Excel",
                "Add By Excel",
                "Add By Inline",
                "Correction By Form"
            };

            groupNavigation.ForEach(x =>
            {
                if (x.NavigationDetail.Any())
                {
                    excludeForLiteVersions.ToList().ForEach(o =>
                    {
                        // Collects the matches into a list before removing, so `NavigationDetail`
                        // is not changed while it is being enumerated.
                        var list = x.NavigationDetail.Where(y => o == y.Name).ToList();
                        list.ForEach(b => x.NavigationDetail.Remove(b));
                    });

                    results.AddRange(x.NavigationDetail);
                }
            });

            return results;
        }
    }
}
