namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Data<T> where T : class
    {
        private Paging _paging;
        private dynamic _content;

        public Paging Paging { get => _paging; set => _paging = value; }
        /// <summary>
        /// Content is dynamic, so readers use it as the shape they expect.
        /// </summary>
        public dynamic Content { get => _content; set => _content = value; }
    }
}
