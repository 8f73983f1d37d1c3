/*
 * Creates watcher trigger files and builds file names and period strings for segment processing.
 * FileWatcherModel joins its parameters into one newline-separated text and keeps the target
 * folder. Create writes that text to a new file under that folder's "Watcher" subfolder.
 * GetFileName turns a segment, a period and a numeric file type into a name, and ToSegmenPeriod
 * produces the yyyyMM period of the previous month.
 */
using System;
using System.IO;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Service
{
    public class FileWatcher
    {
        public static void Create(FileWatcherModel watcher, WatcherTypeEnum watcherType)
        {
            // The "Watcher" subfolder is not created here, so it must already exist or
            // File.WriteAllText throws DirectoryNotFoundException.
            var watcherPath = Path.Combine(watcher.FilePath, "Watcher");
            // A fresh GUID keeps each trigger file unique, and the lowercased enum name becomes
            // the file extension, so the file type can be told from the name alone.
            var fileWatcher = Path.Combine(watcherPath, string.Format("{0}.{1}", Guid.NewGuid(), watcherType.ToString().ToLower()));

            File.WriteAllText(fileWatcher, watcher.FileWatcher);
        }

        /// <summary>
        /// The company id and file type are joined with no separator. For example, segment 5,
        /// period 202401, company 12, type 7 and extension "xlsx" give
        /// "5-202401-127-ReportValidation.xlsx". Types 1, 2, 4, 5 and 6, and any value without a
        /// case, return an empty string.
        /// </summary>
        public static string GetFileName(Segmen segmen, int fileType, int period, string extension, string companyIdentifier = null)
        {
            var filename = "";

            switch (fileType)
            {
                //Login
                case 1: 
                    break;

                //Upload
                case 2:
                    break;

                //File different type (delimiter and fixed length)
                case 3:
                    filename = string.Format("{0}-{1}-{2}{3}.{4}{5}.{6}", segmen.SegmenId, period, segmen.CompanyId, fileType, "WM", "-ErrorValidation", extension);
                    break;

                //Report
                case 4:
                    break;

                //Summary
                case 5:
                    break;

                //HUB System
                case 6:
                    break;

                //Report Download
                case 7:
                    filename = string.Format("{0}-{1}-{2}{3}{4}.{5}", segmen.SegmenId, period, segmen.CompanyId, fileType, "-ReportValidation", extension);
                    break;

                //Summary Download
                case 8: 
                    filename = string.Format("{0}-{1}-{2}{3}{4}.{5}", segmen.SegmenId, period, segmen.CompanyId, fileType, "-SummaryValidation", extension);
                    break;

                //Error validation Download Windows Machine
                case 9:
                    filename = string.Format("{0}-{1}-{2}{3}.{4}{5}.{6}", segmen.SegmenId, period, segmen.CompanyId, fileType, "WM", "-ErrorValidation", extension);
                    break;

                //Warning validation Windows Machine
                case 11:
                    filename = string.Format("{0}-{1}-{2}{3}{4}.{5}", segmen.SegmenId, period, segmen.CompanyId, fileType, "-WarningValidation", extension);

                    break;

                //Error validation delimiter Windows Machine In Loop
                case 15:
                    // This case writes the fixed type 3 with "WOM" in place of the fileType
                    // argument. Segment 5, period 202401, company 12 and extension "txt" give
                    // "5-202401-123.WOM-ErrorValidation.txt".
                    filename = string.Format("{0}-{1}-{2}{3}.{4}{5}.{6}", segmen.SegmenId, period, segmen.CompanyId, 3, "WOM", "-ErrorValidation", extension);
                    break;

                case 16:
                    // This case mirrors case 15 but writes the fixed type 9.
                    filename = string.Format("{0}-{1}-{2}{3}.{4}{5}.{6}", segmen.SegmenId, period, segmen.CompanyId, 9, "WOM", "-ErrorValidation", extension);
                    break;

                default:
                    break;
            }

            return filename;
        }
    }

    public struct FileWatcherModel
    {
        private string _filePath;
        private string _fileWatcher;

        public string FileWatcher { get { return _fileWatcher; } }
        public string FilePath { get { return _filePath; } }

        public FileWatcherModel(string[] parameters, string path)
        {
            // Each parameter ends up on its own line in the text that Create writes.
            _fileWatcher = string.Join("\n", parameters);
            _filePath = path;
        }
    }

    public static class LoggerDateTime
    {
        /// <summary>
        /// Returns the month before the given date. January rolls back to December of the previous
        /// year, so 2024-01-15 gives "202312" and 2024-05-03 gives "202404". The month is padded to
        /// two digits.
        /// </summary>
        public static string ToSegmenPeriod(this DateTime date)
        {
            var month = 0;
            var year = 0;

            if (date.Month == 1)
            {
                year = date.Year - 1;
                month = 12;
            }
            else
            {
                month = date.Month - 1;
                year = date.Year;
            }

            return year.ToString() + month.ToString().PadLeft(2, '0');
        }
    }
}
