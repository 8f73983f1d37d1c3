/*
 * Groups the inputs for a segment data query: segment id, optional data id, a search string, and
 * optional paging.
 */
using System;

 
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{   
    public class SelridexRepositoryParamModel
    {    
        public int SegmenId { get; set; }
        public Nullable<int> DataId { get; set; }
        public string ParameterSearch { get; set; }
        /// <summary>
        /// Both paging values are nullable, so a caller can leave paging unset.
        /// </summary>
        public Nullable<int> PageNumber { get; set; }
        public Nullable<int> PageSize { get; set; }
     }
}
