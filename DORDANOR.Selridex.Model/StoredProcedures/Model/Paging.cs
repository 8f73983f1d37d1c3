/*
 * Stores page position and totals; the other four properties are computed from CurrentPage on
 * every read.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Paging
    {
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalCount { get; set; }
        public bool HasPreviousPage
        {
            get
            {
                return (this.CurrentPage > 1);
            }
        }
        /// <summary>
        /// Not clamped: on page 1 this yields 0, so read HasPreviousPage first.
        /// </summary>
        public int PreviousPage
        {
            get
            {
                return (this.CurrentPage - 1);
            }
        }
        public bool HasNextPage
        {
            get
            {
                return (this.CurrentPage < this.TotalPages);
            }
        }
        /// <summary>
        /// With CurrentPage 5 and TotalPages 5 this yields 6 while HasNextPage is false.
        /// </summary>
        public int NextPage
        {
            get
            {
                return (this.CurrentPage + 1);
            }
        }
    }
}
