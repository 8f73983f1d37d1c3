/*
 * Constant module ids and access names in the comma-list string form that
 * SelridexWebApiAuthorizeAttribute takes as its Menu and Action arguments. Each class has a
 * ModuleId and a nested ModuleName class of access names. Every member is a const string, so all
 * of them, including joined ones, can be used as attribute arguments. The attribute passes these
 * values on to IsPermitted, so editing a value changes what the permission check receives.
 */
namespace DORDANOR.Selridex.API
{
    public class UserManagementModule
    {
        /// <summary>
        /// The ModuleId is a string rather than a number so it can sit in Menu directly and be
        /// joined into lists such as CorrectionModule.ModuleId.
        /// </summary>
        public const string ModuleId = "4";
        public class ModuleName
        {
            public const string Edit = "Edit";
            public const string Delete = "Delete";
            public const string SetAdmin = "Set Admin";
            public const string RemoveAdmin = "Remove Admin";
            public const string ChangePassword = "Change Password";
            public const string Add = "Add";
            /// <summary>
            /// Save holds two access names in one comma-separated value, the form the Action
            /// argument takes.
            /// </summary>
            public const string Save = "Add,Edit";
        }
    }
    public class GroupManagementModule
    {
        public const string ModuleId = "5";

        public class ModuleName
        {
            public const string Add = "Add";
            public const string Edit = "Edit";
            public const string SetGroupMember = "Set Group Member";
            public const string SetGroupPermission = "Set Group Permission";
            /// <summary>
            /// Like UserManagementModule, Save here names both Add and Edit in one value.
            /// </summary>
            public const string Save = "Add,Edit";
        }
    }

    public class MasterSegmentModule
    {
        public const string ModuleId = "7";

        public class ModuleName
        {
            public const string Add = "Add";
            public const string Edit = "Edit";
            public const string Save = "Add,Edit";
            public const string ManageColumns = "Manage Columns";
            public const string SetDataOperation = "Set Data Operation";
            public const string MapToSource = "Map To Source";
            public const string ViewVersion = "View Version";
            public const string SetHeader = "Set Header";
            public const string SetFileName = "Set File Name";
            public const string MaapingDataSourceByExcel = "Maaping Data Source By Excel";
            public const string Publish = "Publish";
            /// <summary>
            /// This joins the SetHeader and SetFileName values into one comma list.
            /// </summary>
            public const string SetHeaderOrFileName = "Set Header,Set File Name";
        }
    }

    public class DataFeedingModule
    {
        /// <summary>
        /// DataFeedingModule has two access names, one for running a feeding and one for running a
        /// process.
        /// </summary>
        public const string ModuleId = "13";
        public class ModuleName
        {
            public const string RunFeeding = "Run Feeding";
            public const string RunProcess = "Run Process";
        }
    }


    public class SegmentRoutineModule
    {
        public const string ModuleId = "14";
        public class ModuleName
        {
            public const string Validation = "Validation";
            public const string ExportTxt = "Export Txt";
            public const string ExportExcel = "Export Excel";
            public const string DownloadTxt = "Download Txt";
            public const string DownloadExcel = "Download Excel";
            public const string Archive = "Archive";
            /// <summary>
            /// SegmentSummaryModule and PartialReportModule repeat these access names under their
            /// own module ids.
            /// </summary>
            public const string ViewReport = "View Report";
        }
    }

    public class ReportManagementModule
    {
        public const string ModuleId = "15";
        public class ModuleName
        {
            public const string CorrectionByInline = "Correction By Form";
            public const string CorrectionByExcel = "Correction By Excel";
            public const string AddByInline = "Add By Inline";
            public const string AddByExcel = "Add By Excel";
            /// <summary>
            /// SegmentSummaryModule and PartialReportModule also repeat these correction, add and
            /// delete names.
            /// </summary>
            public const string Delete = "Delete";
        }
    }

    public class ValidationResultModule
    {
        public const string ModuleId = "6027";
        public class ModuleName
        {
            public const string ExportWithMessage = "Export With Message";
            public const string ExportWithoutMessage = "Export Without Message";
            public const string ExportReportValidation = "Export Report Validation";
            public const string ExportSummaryValidation = "Export Summary Validation";
            public const string CorrectionByForm = "Correction By Form";
            /// <summary>
            /// These two values are the same strings as CorrectionModule.ModuleName.ByForm and
            /// ByExcel.
            /// </summary>
            public const string CorrectionByExcel = "Correction By Excel";
        }
    }

    public class UserActivityLogModule
    {
        public const string ModuleId = "6032";
        public class ModuleName
        {
            public const string Clear = "Clear";
            /// <summary>
            /// UserActivityLogModule has two access names, Clear and View.
            /// </summary>
            public const string View = "View";
        }
    }

    public class SegmentSummaryModule
    {
        public const string ModuleId = "7034";
        public class ModuleName
        {
            public const string Validation = "Validation";
            public const string ExportTxt = "Export Txt";
            public const string ExportExcel = "Export Excel";
            public const string DownloadTxt = "Download Txt";
            public const string DownloadExcel = "Download Excel";
            public const string Archive = "Archive";
            public const string ViewReport = "View Report";
            public const string CorrectionByInline = "Correction By Form";
            public const string CorrectionByExcel = "Correction By Excel";
            public const string AddByInline = "Add By Inline";
            public const string AddByExcel = "Add By Excel";
            public const string Delete = "Delete";
        }
    }

    public class PartialReportModule
    {
        public const string ModuleId = "7035";
        public class ModuleName
        {
            public const string Validation = "Validation";
            public const string ExportTxt = "Export Txt";
            public const string ExportExcel = "Export Excel";
            public const string DownloadTxt = "Download Txt";
            public const string DownloadExcel = "Download Excel";
            public const string Archive = "Archive";
            public const string ViewReport = "View Report";
            public const string CorrectionByInline = "Correction By Form";
            public const string CorrectionByExcel = "Correction By Excel";
            public const string AddByInline = "Add By Inline";
            public const string AddByExcel = "Add By Excel";
            public const string Delete = "Delete";
            /// <summary>
            /// PartialReportModule adds Upload, Clear and DeleteCIF to the names shared with
            /// SegmentSummaryModule.
            /// </summary>
            public const string Upload = "Upload";
            public const string Clear = "Clear";
            public const string DeleteCIF = "Delete CIF";
        }
    }
    public class CorrectionModule
    {
        /// <summary>
        /// Joining constants with "," is itself a compile-time constant, "15,6027,7034,7035", so it
        /// works as an attribute argument. This one Menu value names all four modules that define
        /// correction access.
        /// </summary>
        public const string ModuleId = ReportManagementModule.ModuleId + "," + ValidationResultModule.ModuleId + "," + SegmentSummaryModule.ModuleId + "," + PartialReportModule.ModuleId;
        public class ModuleName
        {
            /// <summary>
            /// ByForm and ByExcel have the same values as the correction names in
            /// ReportManagementModule, ValidationResultModule, SegmentSummaryModule and
            /// PartialReportModule.
            /// </summary>
            public const string ByForm = "Correction By Form";
            public const string ByExcel = "Correction By Excel";
        }
    }

    public class ReportablePeriodFileModule
    {
        /// <summary>
        /// ReportablePeriodFileModule has a single access name, for uploading a file.
        /// </summary>
        public const string ModuleId = "7047";
        public class ModuleName
        {
            public const string UploadFile = "Upload File";
        }
    }

}
