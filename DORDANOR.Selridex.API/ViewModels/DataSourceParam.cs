namespace DORDANOR.Selridex.API.ViewModels
{
    /// <summary>
    /// Connection details of a data source to test: a CSV file path, an Oracle host or a SQL
    /// Server.
    /// </summary>
    public class DataSourceParam
    {
        public string FilePath { get; set; }
        public string HostName { get; set; }
        public string ServerName { get; set; }
        public int? Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServiceName { get; set; }
    }
}
