/*
 * EF6 entity describing one data source: its Type, connection settings (server, database, port,
 * service name or SID, schema, link server, path, credentials), a delimiter id and first row for
 * reading, audit fields and its company. SegmenDetail rows point to it through its SegmenDetail
 * collection.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class DataSource : Entity
    {
        public DataSource()
        {
            // Starts empty rather than null, so SegmenDetail items can be added to a new source
            // before it is saved.
            this.SegmenDetail = new HashSet<SegmenDetail>();
        }

        public int DataSourceId { get; set; }
        public int? DelimiterId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int? FirstRow { get; set; }
        public bool IsDeleted { get; set; }
        public string LinkServer { get; set; }
        public string Path { get; set; }
        public int? Port { get; set; }
        public string ServiceName_SID { get; set; }
        public string SchemaName { get; set; }
        public bool? IsConnected { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CompanyId { get; set; }

        public virtual Company Company { get; set; }
        public virtual ICollection<SegmenDetail> SegmenDetail { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
