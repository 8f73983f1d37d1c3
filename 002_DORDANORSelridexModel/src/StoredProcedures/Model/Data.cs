namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Data<T> where T : class
    {
        private Paging _paging;
        private object _content;

        public Paging Paging { get => _paging; set => _paging = value; }
        /// <summary>
        /// Content is typed object, so readers cast it to the shape they expect.
        /// </summary>
        public object Content { get => _content; set => _content = value; }
    }
}
