/*
 * Drives the export and download routes end to end for segments that Fed builds and fills in the
 * test user's company, then checks the resulting files and status rows. Text exports answer
 * synchronously. Excel exports, corrections and error workbooks finish in the background, so the
 * tests poll SegmenFeedingHistory with Until before downloading. Downloads come back as zips
 * unless the route serves a bare workbook, and Text, Zip and Cells turn them into comparable
 * strings. Shared state is the database itself: JobNotification counters, SegmenFeedingHistory
 * statuses and the Report_{company}_{code} tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Export and download: the text export, the Excel work of the Windows-service stand-in (export,
    /// correction by Excel, error workbooks), the downloads, the input template, cancelling an export.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Takes the larger of the latest recorded fed period and last month as yyyymm, so Period
        /// is never before any fed period on record. If MAX(Period) is 209912, Period is 209912; on
        /// an empty table COALESCE gives 0 and last month wins.
        /// </summary>
        static readonly int Period = int.Parse(Scalar("SELECT GREATEST(COALESCE(MAX(Period), 0), DATE_FORMAT(NOW() - INTERVAL 1 MONTH, '%Y%m')) FROM SegmenFeedingHistory"));
        /// <summary>
        /// Splits yyyymm into query values: 209912 gives year=2099&amp;month=12.
        /// </summary>
        static readonly string Date = $"year={Period / 100}&month={Period % 100}";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own new company user
        /// and token.
        /// </summary>
        readonly string token = Token(NewCompanyUser("0|Extended|20991231"), Password, "LOCAL");

        [Fact]
        public void TextExportWritesTheRowsWithTheSegmentsDelimiterAndHeaderThatDownloadTxtServes()
        {
            var id = Fed("D01");
            var company = Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id);
            // Gives the segment's company a ';' delimiter and a file-name header of three
            // references tagged "T"+company. The `Order` of each header part is its
            // OtherReferenceId, so the parts follow their insert order: the asserted header reads
            // 0101;Period;D01.
            Execute("INSERT INTO Delimiter (CompanyId, Code) VALUES (@p0, ';'); UPDATE Segmen SET DelimiterId = LAST_INSERT_ID() WHERE SegmenId = @p1;"
                + "INSERT INTO FileNameHeader (CompanyId) VALUES (@p0);"
                + "INSERT INTO OtherReference (Code, IsUserInput, Formula, IsActive) VALUES (@p2, 1, '0101', 1), (@p2, 0, '@p0', 1), (@p2, 0, '@p1', 1);"
                + "INSERT INTO FileNameHeaderDetail (FileNameHeaderId, OtherReferenceId, `Order`) SELECT h.FileNameHeaderId, r.OtherReferenceId, r.OtherReferenceId "
                + "FROM FileNameHeader h, OtherReference r WHERE h.CompanyId = @p0 AND r.Code = @p2", company, id, "T" + company);
            try
            {
                // typeFile 1 exports every row and typeFile 4 only the partial CIF rows. Both
                // answer 200 before the file is downloaded.
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Segmen/ExportFileByType?segmenIds={id}&{Date}&typeFile=1", token).StatusCode);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Segmen/ExportFileByType?segmenIds={id}&{Date}&typeFile=4", token).StatusCode);

                // The NULL Amount of the C2 row becomes an empty last field, and each line ends
                // with \r\n. The file name and the first line both come from the header set up
                // above.
                Assert.Equal($"0101.{Period}.D01.txt:0101;{Period};D01\r\nC;C1;Ann;100\r\nC;C2;Bob;\r\n", Text(Download($"api/Segmen/DownloadTxt?segmenId={id}&{Date}&typeFile=1")));
                Assert.Equal($"0101.{Period}.D01.txt:0101;{Period};D01\r\nC;C2;Bob;\r\n", Text(Download($"api/Segmen/DownloadTxt?segmenId={id}&{Date}&typeFile=4")));
                // Both text statuses must read Exported, the company's text counter must be back
                // at 0, and each of the two exports must add one SegmenFileHistory row.
                Assert.Equal("Exported Exported 0 2", Scalar("SELECT CONCAT_WS(' ', FileTextStatus, FileTextPartialStatus, JobFileTextCount, (SELECT COUNT(*) FROM SegmenFileHistory WHERE SegmenId = @p0)) "
                    + "FROM SegmenFeedingHistory h JOIN APP.JobNotification j ON j.CompanyId = @p1 WHERE h.SegmenId = @p0", id, company));
            }
            finally
            {
                // Only the tagged references and their header details are removed; the delimiter
                // and header rows stay with this company.
                Execute("DELETE FROM FileNameHeaderDetail WHERE OtherReferenceId IN (SELECT OtherReferenceId FROM OtherReference WHERE Code = @p0); DELETE FROM OtherReference WHERE Code = @p0", "T" + company);
            }
        }

        [Fact]
        public void TextExportOfASegmentWithoutReportTableFailsAndStillLowersTheCounter()
        {
            var id = Fed("D01");
            // Points the segment at a table that does not exist, so the export query fails inside
            // the server.
            Execute("UPDATE Segmen SET TableName = 'Missing' WHERE SegmenId = @p0", id);

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Segmen/ExportFileByType?segmenIds={id}&{Date}&typeFile=1", token).StatusCode);

            // The request still answers 200. The failure shows only in the status Failed, a
            // counter lowered to 0, and a TransactionLog row whose failed query names `Missing`.
            Assert.Equal("Failed 0 JobExportToTxt", Scalar("SELECT CONCAT_WS(' ', FileTextStatus, JobFileTextCount, (SELECT MAX(Action) FROM TransactionLog WHERE FailedQuery LIKE '%`Missing`%')) "
                + "FROM SegmenFeedingHistory h JOIN Segmen s ON s.SegmenId = h.SegmenId JOIN APP.JobNotification j ON j.CompanyId = s.CompanyId WHERE h.SegmenId = @p0", id));
        }

        [Fact]
        public void ExcelExportOfTwoSegmentsIsDownloadedOnceTheServiceMadeItAndTheCounterIsBackToZero()
        {
            int full = Fed("D01"), partial = Fed("F01");
            // Resets the lowest-JobId notification row, the same row the last assertion reads.
            Execute("UPDATE APP.JobNotification SET JobFileExcelCount = 0 ORDER BY JobId LIMIT 1");

            // Nothing has been exported yet, so the Excel download is 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"api/Segmen/DownloadExcel?segmenId={full}&{Date}", token).StatusCode);
            // Each item is segment|year|month|0|0|upload name|type, with the upload name left
            // empty; for 209912 the first reads id|2099|12|0|0||2. Type 2 is the full workbook and
            // 4 the partial one, matching the two downloads below.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/ExportFile", token, $"[\"{full}|{Period / 100}|{Period % 100}|0|0||2\",\"{partial}|{Period / 100}|{Period % 100}|0|0||4\"]").StatusCode);
            // The two statuses are concatenated, so the poll ends only when both read Exported.
            Until("SELECT CONCAT(f.FileExcelStatus, p.FileExcelPartialStatus) FROM SegmenFeedingHistory f, SegmenFeedingHistory p WHERE f.SegmenId = @p0 AND p.SegmenId = @p1", "ExportedExported", full, partial);

            // With the Id column, the rows carry Ids 1 and 2 in insert order. The empty Amount
            // cell leaves a trailing space.
            Assert.Equal("Id OperasiData CIF Name Amount|1 C C1 Ann 100|2 C C2 Bob ", Cells(Download($"api/Segmen/DownloadExcel?segmenId={full}&{Date}"), true));
            Assert.Equal("OperasiData CIF Name Amount|C C2 Bob ", Cells(Download($"api/Segmen/DownloadExcelPartial?segmenId={partial}&{Date}")));
            Assert.Equal("0", Scalar("SELECT JobFileExcelCount FROM APP.JobNotification ORDER BY JobId LIMIT 1"));
        }

        [Fact]
        public void CorrectionWorkbooksOnBothRoutesChangeAddAndRemoveRows()
        {
            var id = Fed("D01");
            // Report_{company}_{code} is the table that Fed fills.
            var table = "Report_" + Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id) + "_D01";

            // Header row CIF, Name, Create\Delete. C1 with flag C changes the name and keeps
            // Amount 100, C3 with C is added, and C9 with an empty flag leaves no row.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/CorrectionDataReportByExcel", token,
                $"[\"{id}|{Period / 100}|{Period % 100}|0|0|{Upload(new[] { "CIF", "Name", "Create\\Delete" }, new[] { "C1", "Annie", "C" }, new[] { "C3", "Cid", "C" }, new[] { "C9", "Nobody", "" })}\"]").StatusCode);
            // CONCAT_WS skips NULLs, so the C2 row with no Amount reads "C2 Bob".
            Until($"SELECT GROUP_CONCAT(CONCAT_WS(' ', CIF, Name, Amount) ORDER BY Id) FROM `{table}`", "C1 Annie 100,C2 Bob,C3 Cid");
            // The same payload on the Validation route with flag D removes C2.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Validation/CorrectionDataReportByExcel", token,
                $"[\"{id}|{Period / 100}|{Period % 100}|0|0|{Upload(new[] { "CIF", "Name", "Create\\Delete" }, new[] { "C2", "", "D" })}\"]").StatusCode);

            Until($"SELECT GROUP_CONCAT(CONCAT_WS(' ', CIF, Name, Amount) ORDER BY Id) FROM `{table}`", "C1 Annie 100,C3 Cid");
            Until("SELECT UploadExcelStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0", "Success", id);
            // Each route writes one log row, so two corrections give two entries.
            Assert.Equal("Correction By Excel,Correction By Excel", Scalar("SELECT GROUP_CONCAT(Action) FROM ValidationCorrectionLog WHERE SegmenId = @p0", id));
        }

        [Fact]
        public void ErrorWorkbookOfTheLatestValidationRunIsDownloaded()
        {
            var id = Fed("D01");
            // Records a failed Full run for Period with one detail. LAST_INSERT_ID links the
            // detail to the result row just added, and MAX(Id) points it at the C2 row, Id 2.
            Execute("INSERT INTO SegmenValidationResult (SegmenId, Period, Type, Result, TotalFailed) VALUES (@p0, @p1, 'Full', 'Failed', 1);"
                + "INSERT INTO SegmenValidationResultDetail (SegmenValidationResultId, ColumnName, DataId, IsWarning, Message) "
                + "SELECT LAST_INSERT_ID(), 'Amount', MAX(Id), 0, 'Amount is mandatory' FROM `Report_" + Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id) + "_D01`", id, Period);
            // Kept so the last assertion shows the error export leaves this counter where it was.
            var before = Scalar("SELECT JobFileExcelErrorCount FROM APP.JobNotification ORDER BY JobId LIMIT 1");

            // Type 3 in the last field asks for the error workbook of the latest validation run.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/ExportFile", token, $"[\"{id}|{Period / 100}|{Period % 100}|0|0||3\"]").StatusCode);
            Until("SELECT FileExcelErrorStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0", "Exported", id);

            // Only the flagged row appears, with its Message in an extra last column; fileType=3
            // picks that workbook.
            Assert.Equal("OperasiData CIF Name Amount Message|C C2 Bob  Amount is mandatory", Cells(Download($"api/Segmen/DownloadExcelErrorValidation?segmenId={id}&{Date}&fileType=3")));
            // The counter must match the value read before the export.
            Assert.Equal(before, Scalar("SELECT JobFileExcelErrorCount FROM APP.JobNotification ORDER BY JobId LIMIT 1"));
        }

        [Fact]
        public void ExcelInputTemplateHoldsTheColumnsAndTheCreateDeleteFlag()
        {
            var id = Fed("D01");

            // The template comes back as a bare workbook, read from column 1. It holds the three
            // added columns and the flag column, but no Id or OperasiData.
            Assert.Equal("CIF Name Amount Create\\Delete", Cells(Send(HttpMethod.Get, $"api/Segmen/DownloadExcelTemplate?segmenId={id}&{Date}&typeFile=2", token).Content.ReadAsByteArrayAsync().Result, true, false));
        }

        [Fact]
        public void ExcelInputTemplateListsTheReferencesUnderTheirColumn()
        {
            var id = Fed("D01");
            var company = Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id);
            // Adds two references under category "G"+company. It moves each non-default column one
            // Sequence earlier and ties only Name to that category; IS NOT TRUE also matches NULL
            // IsDefault.
            Execute("INSERT INTO Reference (Period, Category, Code, Description, CompanyId) VALUES ('2099-12-31', @p1, 'F', 'Female', @p0), ('2099-12-31', @p1, 'M', 'Male', @p0);"
                + "UPDATE SegmenDetail SET Sequence = Sequence - 1, ReferenceCategory = IF(ColumnName = 'Name', @p1, NULL) WHERE SegmenId = @p2 AND IsDefault IS NOT TRUE", company, "G" + company, id);
            try
            {
                var response = Send(HttpMethod.Get, $"api/Segmen/DownloadExcelTemplate?segmenId={id}&{Date}&typeFile=2", token);
                using (var package = new ExcelPackage(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
                    Assert.Equal($"B2:B1000010 ='G{company}'!$A$1:$A$2,D2:D1000000 ='FlagDeleted'!$A$1:$A$2", string.Join(",", package.Workbook.Worksheets.First().DataValidations
                        .Select(o => $"{o.Address} {((OfficeOpenXml.DataValidation.Contracts.IExcelDataValidationList)o).Formula.ExcelFormula}").OrderBy(o => o)));
            }
            finally
            {
                // Only the references are removed; the changed SegmenDetail rows stay on this
                // test's segment.
                Execute("DELETE FROM Reference WHERE Category = @p0", "G" + company);
            }
        }

        [Fact]
        public void SeveralSegmentsAreDownloadedToOneZipOrAFolderForTextAndExcel()
        {
            int first = Fed("D01"), second = Fed("F01");
            var company = Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", first);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Segmen/ExportFileByType?segmenIds={first},{second}&{Date}&typeFile=1", token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/ExportFile", token, $"[\"{first}|{Period / 100}|{Period % 100}|0|0||2\",\"{second}|{Period / 100}|{Period % 100}|0|0||2\"]").StatusCode);
            Until("SELECT GROUP_CONCAT(FileExcelStatus) FROM SegmenFeedingHistory WHERE SegmenId IN (@p0, @p1)", "Exported,Exported", first, second);
            // Doubled braces give literal JSON braces:
            // {"SegmenIds":"a,b","Period":209912,"ExtensionType":1,"FileType":1}.
            string Many(int type, int fileType) => $"{{\"SegmenIds\":\"{first},{second}\",\"Period\":{Period},\"ExtensionType\":{type},\"FileType\":{fileType}}}";

            var text = Zip(Send(HttpMethod.Post, "api/Segmen/MultipleDownloadFileToZip", token, Many(1, 1)));
            var excel = Zip(Send(HttpMethod.Post, "api/Segmen/MultipleDownloadFileToZip", token, Many(2, 1)));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/MultipleDownloadFileToFolder", token, Many(1, 2)).StatusCode);

            // Zip entry names are sorted, so the D01 file comes before F01.
            Assert.Equal($"{Period}.D01.txt,{Period}.F01.txt", text);
            // The expected Excel names are sorted the same way before joining, so the comparison
            // does not depend on which segment id is lower.
            Assert.Equal(string.Join(",", new[] { $"{first}-{Period}-{company}2.xlsx", $"{second}-{Period}-{company}2.xlsx" }.OrderBy(o => o)), excel);
            // The folder route writes into the configured DownloadPath, under a subfolder named
            // Period-company followed by the extension type, which must hold both files.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Scalar("SELECT Value FROM AppConfig WHERE Name = 'DownloadPath'"), $"{Period}-{company}1")).Length);
        }

        [Fact]
        public void FasilitasPendingWorkbookHoldsThePendingRows()
        {
            // "P" plus six hex digits gives a code no other run has used, so its report and
            // validation tables are new.
            var code = "P" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var id = Fed(code);
            // Marks only the row with Id 2 (CIF C2) as pending, with type P.
            Execute($"INSERT INTO `Report_{Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id)}_{code}_Validation` (Id, Period, CIF, FailedTechnical, FailedConditional, Warning, Type) "
                + "VALUES (2, @p0, 'C2', 0, 0, 0, 'P')", Period);

            // The pending workbook is bare and keeps its Id column, so only that one row follows
            // the header.
            Assert.Equal("Id OperasiData CIF Name Amount|2 C C2 Bob ", Cells(Download($"api/Segmen/GenerateFileExcelFasilitasPending?segmenId={id}&period={Period}&type=1"), true, false));
        }

        [Fact]
        public void KillProcessExportResetsTheStatusAndCounterAndRestartsTheService()
        {
            var id = Fed("D01");
            // The service must be running before the kill, so that the later status check shows it
            // running again.
            Assert.Equal("Running", (string)Json(Send(HttpMethod.Get, "api/Configuration/StartWindowsService", token))["Status"]);
            // Makes an Excel export look in progress: the status reads Exporting and the company's
            // counter is 1.
            Execute("UPDATE SegmenFeedingHistory SET FileExcelStatus = 'Exporting' WHERE SegmenId = @p0;"
                + "UPDATE APP.JobNotification SET JobFileExcelCount = 1 WHERE CompanyId = (SELECT CompanyId FROM Segmen WHERE SegmenId = @p0)", id);

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Segmen/KillProcessExport?segmenId={id}&type=FileExcelStatus", token).StatusCode);

            // The kill sets the status back to Export and lowers the counter to 0.
            Assert.Equal("Export 0", Scalar("SELECT CONCAT_WS(' ', FileExcelStatus, JobFileExcelCount) FROM SegmenFeedingHistory h JOIN Segmen s ON s.SegmenId = h.SegmenId "
                + "JOIN APP.JobNotification j ON j.CompanyId = s.CompanyId WHERE h.SegmenId = @p0", id));
            Assert.Equal("Running", (string)Json(Send(HttpMethod.Get, "api/Configuration/StatusWindowsService", token))["Status"]);
        }

        [Fact]
        public void DownloadsOfAnUnknownSegmentAreRefused()
        {
            // Each route carries its own type parameter before segmenId=0, and every one must
            // answer 503.
            foreach (var route in new[] { "DownloadTxt?typeFile=1&", "DownloadExcel?", "DownloadExcelPartial?", "DownloadExcelErrorValidation?fileType=3&", "DownloadExcelTemplate?typeFile=2&" })
                Assert.Equal(HttpStatusCode.ServiceUnavailable, Send(HttpMethod.Get, $"api/Segmen/{route}segmenId=0&{Date}", token).StatusCode);
        }

        /// <summary>
        /// A segment of the user's company with its default column (OperasiData) and the columns CIF
        /// (primary and partial key), Name and Amount, published and fed for Period as feeding leaves
        /// it (rows C C1 Ann 100 and C C2 Bob, the period's SegmenFeedingHistory row, data version 1),
        /// C2 a partial CIF of it; and the company's JobNotification row.
        /// </summary>
        int Fed(string code)
        {
            // The profile gives the UserId and CompanyId that the rest of the setup writes into
            // rows and table names.
            var user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            var segmen = (JObject)Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = code, ["Name"] = code, ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true }.ToString()));
            var id = (int)segmen["SegmenId"];
            // Creating the segment also creates its default columns, which are kept first in the
            // column list saved below.
            var defaults = Json(Send(HttpMethod.Get, $"odata/SegmenDetail?$filter=SegmenId eq {id} and IsDefault eq true", token))["value"];
            // The added columns get Sequence 2, 3 and 4, after the default column. Only CIF (index
            // 0) is the primary and partial key.
            segmen["SegmenDetail"] = new JArray(defaults.Concat(new[] { "CIF", "Name", "Amount" }.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["Length"] = 20, ["Sequence"] = i + 2, ["Version"] = 0, ["CreatedBy"] = user["UserId"], ["SourceTableName"] = "debtor", ["SourceColumnName"] = c,
                ["IsReported"] = true, ["IsPrimaryKey"] = i == 0, ["IsPartialKeyColumn"] = i == 0
            })));
            // The status of the save is not asserted, but Publish must succeed, and it creates the
            // Report table filled next.
            Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, segmen.ToString());
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            // @p0 is Period, @p1 the segment, @p2 the report table, @p3 the user and @p4 the
            // company. LAST_INSERT_ID ties the partial detail to the DataPartial row just added.
            // NOT EXISTS keeps a second Fed in the same test from adding a second notification row
            // for the company.
            Execute($"INSERT INTO `Report_{user["CompanyId"]}_{code}` (Period, OperasiData, CIF, Name, Amount) VALUES (@p0, 'C', 'C1', 'Ann', '100'), (@p0, 'C', 'C2', 'Bob', NULL);"
                + "INSERT INTO SegmenFeedingHistory (SegmenId, Period, FeedingStatus, VersionUsed, TableUsed) VALUES (@p1, @p0, 'Success', 1, @p2);"
                + "INSERT INTO SegmenDataVersion (SegmenId, Period, Version, ModifiedDate) VALUES (@p1, @p0, 1, NOW());"
                + "INSERT INTO DataPartial (CIF, CreatedBy) VALUES ('C2', @p3); INSERT INTO DataPartialDetail (DataPartialId, SegmenId) VALUES (LAST_INSERT_ID(), @p1);"
                + "INSERT INTO APP.JobNotification (JobFeedingCount, JobFileExcelCount, JobFileTextCount, JobFileExcelErrorCount, JobValidationCount, JobGenerateCount, JobUploadExcelCount, JobArchiveCount, CompanyId) "
                + "SELECT 0, 0, 0, 0, 0, 0, 0, 0, @p4 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM APP.JobNotification WHERE CompanyId = @p4)",
                Period, id, $"Report_{user["CompanyId"]}_{code}", (int)user["UserId"], (int)user["CompanyId"]);
            return id;
        }

        /// <summary>
        /// Fails the test on any status other than 200, then blocks on the body and returns its
        /// bytes.
        /// </summary>
        byte[] Download(string url)
        {
            var response = Send(HttpMethod.Get, url, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>The name and text of the one file of a zip, as name:text.</summary>
        static string Text(byte[] zip)
        {
            // Single throws unless the zip holds exactly one entry.
            using (var archive = ZipFile.Read(new MemoryStream(zip)))
            using (var reader = new StreamReader(archive.Single().OpenReader()))
                return archive.Single().FileName + ":" + reader.ReadToEnd();
        }

        /// <summary>The names of the files of a zip answer, by comma.</summary>
        static string Zip(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Sorting the names makes the result independent of the entry order in the zip.
            using (var archive = ZipFile.Read(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
                return string.Join(",", archive.Select(o => o.FileName).OrderBy(o => o));
        }

        /// <summary>
        /// The first sheet of a workbook (zipped alone, unless bare) as text: cells by space, rows by
        /// |; without the Id column unless withId.
        /// </summary>
        static string Cells(byte[] file, bool withId = false, bool zipped = true)
        {
            // A zipped file has its one entry extracted into a new stream; a bare file wraps the
            // bytes directly.
            var stream = new MemoryStream();
            if (zipped)
                ZipFile.Read(new MemoryStream(file)).Single().Extract(stream);
            else
                stream = new MemoryStream(file);
            using (var package = new ExcelPackage(stream))
            {
                var sheet = package.Workbook.Worksheets.First();
                // Dimension.End gives the last used row and column. Without the Id, the read
                // starts at column 2 and takes one column fewer: 5 columns give columns 2 to 5.
                // Empty cells give empty text, hence the double or trailing spaces in the expected
                // strings.
                return string.Join("|", Enumerable.Range(1, sheet.Dimension.End.Row).Select(r =>
                    string.Join(" ", Enumerable.Range(withId ? 1 : 2, sheet.Dimension.End.Column - (withId ? 0 : 1)).Select(c => sheet.Cells[r, c].Text))));
            }
        }

        /// <summary>Uploads a workbook of these rows (the first one its header); returns its name.</summary>
        static string Upload(params string[][] rows)
        {
            // A new GUID in the name keeps uploads of different tests apart; the correction
            // payloads refer to the file by this name.
            var name = "correction-" + Guid.NewGuid().ToString("N") + ".xlsx";
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Sheet1").Cells["A1"].LoadFromArrays(rows.Select(r => r.Cast<object>().ToArray()));
                // The workbook goes in as form field "file", under the generated file name.
                var form = new MultipartFormDataContent { { new ByteArrayContent(package.GetAsByteArray()), "file", name } };
                Assert.Equal(HttpStatusCode.OK, PostFile(name, form).StatusCode);
            }
            return name;
        }

        /// <summary>Waits (up to 30 s) for the Windows-service stand-in: until the query gives expected.</summary>
        static void Until(string sql, string expected, params object[] values)
        {
            // Up to 60 polls 500 ms apart, about 30 seconds.
            for (var i = 0; i < 60 && Scalar(sql, values) != expected; i++)
                Thread.Sleep(500);
            // Queries again, so a timeout fails with the last value seen.
            Assert.Equal(expected, Scalar(sql, values));
        }
    }
}
