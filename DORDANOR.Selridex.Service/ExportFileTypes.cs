namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Export file types as the export routes pass them: 1 text, 2 Excel, 3 Excel with the
    /// validation errors, 4 partial text, 6 Excel of the regulator's partial feedback.
    /// </summary>
    public enum ExportFileTypes
    {
        EXPORTTEXT = 1, EXPORTEXCEL = 2, EXPORTEXCELERROR = 3, EXPORTTEXTPARTIAL = 4, EXPORTEXCELPARTIALFEEDBACK = 6
    }
}
